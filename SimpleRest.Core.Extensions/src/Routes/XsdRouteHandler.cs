/*
 * Chooses the handler for each request. A verb equal to TargetHttpMethod, ignoring case, gets a
 * new XsdHttpHandler describing TargetType; any other verb goes to the associated route's handler.
 */
using System;
using System.Web;
using System.Web.Routing;

namespace SimpleRest.Core.Extensions.Routes
{
    public class XsdRouteHandler : IRouteHandler
    {
        public readonly Type TargetType;
        public readonly string TargetHttpMethod;

        private readonly Route AssociatedRoute;

        public Configuration Configuration;

        public Pipeline RoutePipeline { get; private set; }

        protected XsdRouteHandler()
        {

        }

        public XsdRouteHandler(Pipeline routePipeline, string targetHttpVerb, Type targetType, Route associatedRoute, Configuration configuration)
        {
            TargetType = targetType;

            AssociatedRoute = associatedRoute;
            TargetHttpMethod = targetHttpVerb;

            Configuration = configuration;
            RoutePipeline = routePipeline;
        }

        public IHttpHandler GetHttpHandler(System.Web.Routing.RequestContext requestContext)
        {
            if (requestContext.HttpContext.Request.HttpMethod.ToLower().Equals(TargetHttpMethod.ToLower()))
            {
                // The service type is not passed here; XsdHttpHandler reads it from the pipeline's
                // ServiceType.
                return new XsdHttpHandler(RoutePipeline,TargetType, Configuration, requestContext);
            }
            return AssociatedRoute.RouteHandler.GetHttpHandler(requestContext);
        }
    }
}
