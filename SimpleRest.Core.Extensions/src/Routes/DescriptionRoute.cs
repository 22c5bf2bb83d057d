/*
 * Registers the service URL, with trailing slashes trimmed, as a route whose
 * DescriptionRouteHandler sends OPTIONS requests to the description handler and every other verb
 * to the associated route's handler. For example, "api/orders/" is registered as "api/orders".
 */
using System;
using System.Web;
using System.Web.Routing;

namespace SimpleRest.Core.Extensions.Routes
{
    public class DescriptionRoute : Route
    {
        public readonly Type ServiceType;
        public readonly Configuration Configuration;

        internal readonly Route AssociatedRoute;


        public readonly string RouteUri;
        public readonly string HttpMethod;
        public Pipeline RoutePipeline { get; private set; }


        public DescriptionRoute(Pipeline routePipeline, Configuration configuration, string routeUri, Route associatedRoute)
            : base(routeUri.TrimEnd(new[] { '/' }), new DescriptionRouteHandler(routePipeline, associatedRoute, configuration))
        {
            RoutePipeline = routePipeline;

            ServiceType = routePipeline.ServiceType;
            Configuration = configuration;

            RouteUri = routeUri;
            AssociatedRoute = associatedRoute;

            // The route matches every verb; the handler is what separates OPTIONS from the rest.
            HttpMethod = "OPTIONS";
        }
    }
}
