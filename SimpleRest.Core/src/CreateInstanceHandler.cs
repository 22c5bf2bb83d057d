/*
 * Declares a callback signature that takes a Type and returns an object.
 */
namespace SimpleRest.Core
{
    using System;

    public delegate object CreateInstanceHandler(Type type);
}
