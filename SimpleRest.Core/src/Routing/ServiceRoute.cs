using System;
using System.Web.Routing;

namespace SimpleRest.Core.Routing
{
    /// <summary>
    /// A service registered at its versioned root (from its ServiceAttribute), with one route for
    /// the root and one for each of its operations.
    /// </summary>
    public class ServiceRoute
    {
        public readonly Type ServiceType;
        public readonly Configuration Configuration;
        public readonly string RouteUri;

        public ServiceRoute(Type serviceType, Configuration configuration)
        {
            ServiceType = serviceType;
            Configuration = configuration;
            RouteUri = RouteUtility.GetRoutePrefix(serviceType);
            Route = new Route(RouteUri, new Handlers.RouteHandler(RouteUri));
        }

        public Route Route { get; private set; }

        /// <summary>
        /// Adds the route of every operation of the service and raises OperationRouteRegistered
        /// for each.
        /// </summary>
        public void RegisterOperations(RouteCollection collection)
        {
            foreach (var operation in RouteUtility.GetOperations(ServiceType))
            {
                var operationRoute = new OperationRoute(operation.TargetMethod, Configuration);
                collection.Add(operationRoute.Route);
                RouteUtility.raiseOperationRouteRegistration(operationRoute, operationRoute.Route);
            }
        }
    }
}
