/*
 * Registers "<service URL>.XSD" as its own route, trimming trailing slashes before adding the
 * suffix, so "api/orders/" becomes "api/orders.XSD". Its XsdRouteHandler serves GET there with the
 * schema of xsdType and passes other verbs to the associated route's handler.
 */
using System;
using System.Web;
using System.Web.Routing;

namespace SimpleRest.Core.Extensions.Routes
{
    public class XsdRoute : Route
    {
        public const string TargetHttpMethod = "GET";
        public readonly Type ServiceType;
        public readonly Type XsdType;
        public readonly Configuration Configuration;

        internal readonly Route AssociatedRoute;


        public readonly string RouteUri;
        public readonly string HttpMethod;
        public Pipeline RoutePipeline { get; private set; }


        public XsdRoute(Pipeline routePipeline, Configuration configuration, string routeUri, Route associatedRoute, Type xsdType)
            : base(routeUri.TrimEnd(new[] { '/' }) + ".XSD", new XsdRouteHandler(routePipeline, TargetHttpMethod, xsdType, associatedRoute, configuration))
        {
            RoutePipeline = routePipeline;

            ServiceType = routePipeline.ServiceType;
            AssociatedRoute = associatedRoute;

            // Matches the URL passed to the base constructor.
            RouteUri = routeUri.TrimEnd(new[] { '/' }) + ".XSD";
            XsdType = xsdType;
            Configuration = configuration;

        }
    }
}
