/*
 * Route handler that gives each matched request a new XsdHttpHandler for the service type passed
 * in; the stored route URI has no part in building it.
 */
using System;
using System.Web.Routing;
using System.Web;
using System.Web.UI;
using System.Xml.Serialization;

namespace DortaVel.SimpleRest.Core.Extensions.Routes
{
    public class XsdRouteHandler : IRouteHandler
    {
        private readonly string RouteUri;
        private readonly Type ServiceType;

        protected XsdRouteHandler() { }
        public XsdRouteHandler(string routeUri, Type serviceType)
        {
            RouteUri = routeUri;
            ServiceType = serviceType;
        }

        public IHttpHandler GetHttpHandler(RequestContext requestContext)
        {
            return new XsdHttpHandler(ServiceType);
        }
    }
}
