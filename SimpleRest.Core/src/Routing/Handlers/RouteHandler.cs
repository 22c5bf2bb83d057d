using System.Linq;
using System.Web;
using System.Web.Routing;

namespace SimpleRest.Core.Routing.Handlers
{
    /// <summary>
    /// Serves a route URL: the registered operation at that URL for the request's verb, from
    /// whichever service class declares it, else 404.
    /// </summary>
    public class RouteHandler : IRouteHandler
    {
        private readonly string RouteUri;

        public RouteHandler(string routeUri)
        {
            RouteUri = routeUri;
        }

        public IHttpHandler GetHttpHandler(RequestContext requestContext)
        {
            var verb = requestContext.HttpContext.Request.HttpMethod;
            foreach (var service in RouteUtility.GetRegisteredServices().ToList())
            {
                var method = RouteUtility.GetOperationMethod(service.ServiceType, RouteUri, RouteUri, verb);
                if (method != null)
                    return new OperationHttpHandler(service.ServiceType, requestContext, method, service.Configuration);
            }
            return new UriNotFoundHttpHandler(RouteUri);
        }
    }
}
