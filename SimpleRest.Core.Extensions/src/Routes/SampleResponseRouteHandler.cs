/*
 * Chooses the handler for each request. A verb equal to TargetHttpMethod, ignoring case, gets a
 * new SampleResponseHttpHandler that samples TargetType; any other verb goes to the associated
 * route's handler.
 */
using System;
using System.Web;
using System.Web.Routing;
using SimpleRest.Serialization;

namespace SimpleRest.Core.Extensions.Routes
{
    public class SampleResponseRouteHandler : IRouteHandler
    {
        public readonly Type TargetType;
        public readonly string TargetHttpMethod;

        private readonly Route AssociatedRoute;

        public Configuration Configuration;
        private readonly Type ServiceType;

        public Pipeline RoutePipeline { get; private set; }

        protected SampleResponseRouteHandler()
        {

        }

        public SampleResponseRouteHandler(Pipeline routePipeline, string targetHttpVerb, Type serviceType, Type targetType, Route associatedRoute, Configuration configuration)
        {
            TargetType = targetType;
            ServiceType = serviceType;

            AssociatedRoute = associatedRoute;
            TargetHttpMethod = targetHttpVerb;

            Configuration = configuration;
            RoutePipeline = routePipeline;
        }

        public IHttpHandler GetHttpHandler(System.Web.Routing.RequestContext requestContext)
        {
            if (requestContext.HttpContext.Request.HttpMethod.ToLower().Equals(TargetHttpMethod.ToLower()))
            {
                // TargetType becomes the handler's return type, which the handler unwraps and
                // samples.
                return new SampleResponseHttpHandler(RoutePipeline, ServiceType, TargetType, Configuration, requestContext);
            }
            // Other verbs reach the handler that the associated route would have used.
            return AssociatedRoute.RouteHandler.GetHttpHandler(requestContext);
        }
    }
}
