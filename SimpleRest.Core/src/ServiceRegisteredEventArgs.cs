/*
 * Carries details of a registered service: root path, full root path, version, route and type, all
 * in readonly fields fixed by the constructor.
 */
namespace SimpleRest.Core
{
    using System;

    public class ServiceRegisteredEventArgs : EventArgs
    {
        public readonly string RootPath;
        public readonly Version Version;
        public readonly Routing.ServiceRoute Route;
        /// <summary>
        /// The constructor stores FullRootPath exactly as given, without deriving it from RootPath.
        /// </summary>
        public readonly string FullRootPath;
        public readonly Type Type;

        /// <summary>
        /// The parameter order is rootPath, fullRootPath, version, route, type, which differs from
        /// the order in which the fields are declared.
        /// </summary>
        public ServiceRegisteredEventArgs(string rootPath, string fullRootPath, Version version, Routing.ServiceRoute route, Type type)
        {
            this.RootPath = rootPath;
            this.Version = version;
            this.Route = route;
            this.FullRootPath = fullRootPath;
            this.Type = type;
        }
    }
}
