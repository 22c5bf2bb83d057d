/*
 * Delegate that produces an object for a given Type.
 */
using System;

namespace SimpleRest.Core.Routing
{
    public delegate object CreateInstanceHandler(Type type);
}
