using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Web.Routing;
using SimpleRest.Core.Routing;

namespace SimpleRest.Core
{
    /// <summary>
    /// The incoming request of a routed context: its body, headers, full uri with the query
    /// string, verb, cookies, client address and the route that matched it.
    /// </summary>
    public class HttpRequestMessage : IHttpRequestMessage
    {
        public HttpRequestMessage(RequestContext requestContext)
        {
            var request = requestContext.HttpContext.Request;
            Content = request.InputStream;
            // The path and query as the client sent them, escapes kept.
            Uri = request.Url.GetLeftPart(System.UriPartial.Authority) + request.RawUrl;
            Verb = request.HttpMethod;
            UserHostAddress = request.UserHostAddress;

            Headers = new List<Header>();
            foreach (string key in request.Headers.AllKeys)
                Headers.Add(new Header(key, request.Headers[key]));

            Cookies = new List<Cookie>();
            foreach (string key in request.Cookies.AllKeys)
                Cookies.Add(new Cookie(key, request.Cookies[key].Value));

            var route = requestContext.RouteData == null ? null : requestContext.RouteData.Route as Route;
            if (route != null)
                RouteInformation = new RouteInformation(route.Url) { RouteData = requestContext.RouteData.Values };
        }

        public Stream Content { get; private set; }

        public List<Header> Headers { get; set; }

        public string Uri { get; private set; }

        public string Verb { get; set; }

        public List<Cookie> Cookies { get; set; }

        public string UserHostAddress { get; private set; }

        public RouteInformation RouteInformation { get; private set; }
    }
}
