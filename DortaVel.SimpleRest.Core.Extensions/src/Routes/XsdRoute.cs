/*
 * Routes "<service prefix>/test/xsd" to the XSD handler for one service type; a prefix of
 * "api/orders" gives "api/orders/test/xsd".
 */
using System;
using System.Web.Routing;

using DortaVel.SimpleRest.Core.Routing;

namespace DortaVel.SimpleRest.Core.Extensions.Routes
{
    public class XsdRoute : Route
    {
        public readonly Type ServiceType;
        internal readonly Type XsdType;

        internal readonly Configuration Configuration;
        internal readonly string RouteUri;
        internal readonly string HttpMethod;

        /// <summary>
        /// The URL and the route handler are both built from RouteUtility.GetRoutePrefix; RouteUri
        /// holds the same string, and HttpMethod is set to "GET".
        /// </summary>
        public XsdRoute(Type serviceType, Configuration configuration)
            : base(RouteUtility.GetRoutePrefix(serviceType) + "/test/xsd", new XsdRouteHandler(RouteUtility.GetRoutePrefix(serviceType) + "/test/xsd", serviceType))
        {
            if (serviceType == null)
                throw new Exception("Unable to register service operation for null service type.");
            RouteUri = RouteUtility.GetRoutePrefix(serviceType) + "/test/xsd";
            ServiceType = serviceType;
            Configuration = configuration;
            HttpMethod = "GET";
        }
    }
}
