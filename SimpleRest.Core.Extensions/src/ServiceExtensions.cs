using System;
using SimpleRest.Core.Extensions.Routes;

namespace SimpleRest.Core.Extensions
{
    public delegate void AutoRegistrationEventHandler(ref Configuration configuration);

    /// <summary>
    /// Allows for the overriding of default generated Options information
    /// </summary>
    public delegate SimpleRest.Core.Extensions.Documentation.Options DocumentationHandler(Type serviceType, Configuration configuration);
}
