/*
 * Registers "<service URL>.SAMPLE" as its own route, trimming trailing slashes before adding the
 * suffix, so "api/orders/" becomes "api/orders.SAMPLE". Its handler serves GET there with a sample
 * of xsdType and passes other verbs to the associated route's handler.
 */
using System;
using System.Web;
using System.Web.Routing;

namespace SimpleRest.Core.Extensions.Routes
{
    public class SampleResponseRoute : Route
    {
        public const string TargetHttpMethod = "GET";
        public readonly Type ServiceType;
        public readonly Type XsdType;
        public readonly Configuration Configuration;

        internal readonly Route AssociatedRoute;


        public readonly string RouteUri;
        public readonly string HttpMethod;
        public Pipeline RoutePipeline { get; private set; }


        public SampleResponseRoute(Pipeline routePipeline, Configuration configuration, string routeUri, Route associatedRoute, Type xsdType)
            : base(routeUri.TrimEnd(new[] { '/' }) + ".SAMPLE", new SampleResponseRouteHandler(routePipeline, TargetHttpMethod, routePipeline.ServiceType, xsdType, associatedRoute, configuration))
        {
            RoutePipeline = routePipeline;

            ServiceType = routePipeline.ServiceType;
            
            AssociatedRoute = associatedRoute;

            // Built the same way as the URL given to the base constructor, so the two values stay
            // equal.
            RouteUri = routeUri.TrimEnd(new[] { '/' }) + ".SAMPLE";
            XsdType = xsdType;
            Configuration = configuration;
        }
    }
}
