/*
 * Picks the HTTP handler for each request. OPTIONS, compared case-insensitively, gets a new
 * DescriptionHttpHandler; any other verb is handed to the associated route's own handler, so the
 * shared URL keeps serving normal calls.
 */
using System;
using System.Web;
using System.Web.Routing;

namespace SimpleRest.Core.Extensions.Routes
{
    public class DescriptionRouteHandler : IRouteHandler
    {
        public readonly Type ServiceType;
        public readonly Route AssociatedRoute;
        public readonly Configuration Configuration;

        public Pipeline RoutePipeline { get; private set; }

        public DescriptionRouteHandler(Pipeline routePipeline, Route associatedRoute, Configuration configuration)
        {
            RoutePipeline = routePipeline;
            AssociatedRoute = associatedRoute;
            Configuration = configuration;
        }

        public IHttpHandler GetHttpHandler(System.Web.Routing.RequestContext requestContext)
        {
            if (requestContext.HttpContext.Request.HttpMethod.ToLower().Equals("options"))
            {
                // A new handler is made for each request and carries that request's
                // RequestContext.
                return new DescriptionHttpHandler(RoutePipeline, Configuration, requestContext);
            }
            return AssociatedRoute.RouteHandler.GetHttpHandler(requestContext);
        }
    }
}
