using re = System.Web.Routing;
using System.Web;
using SimpleRest.Core.Exceptions;
using SimpleRest.Core.Routing;
using SimpleRest.Core.Extensions.Routes;

namespace SimpleRest.Core.Extensions.Handlers
{
    /// <summary>
    /// Routes the request through the route table and ends the response once a handler has run.
    /// </summary>
    public class RouteHandler : IHttpHandler
    {
        public bool IsReusable
        {
            get { return true; }
        }

        public void ProcessRequest(HttpContext context)
        {
            try
            {
                var url = context.Request.Url.AbsolutePath;
                if (url != "/")
                {
                    // Strips the application path prefix so route URLs match; a site at the root
                    // ("/") keeps its whole path.
                    url = url.Substring(context.Request.ApplicationPath.TrimEnd('/').Length).Replace('\\', '/').Trim('/');
                }
                var routeData = RouteUtility.GetRouteData(url, context.Request.HttpMethod);
                if(routeData != null)
                {
                    var httpContextBase = new HttpContextWrapper(context);
                    var requestContext = new System.Web.Routing.RequestContext(httpContextBase, routeData);
                    IHttpHandler handler = null;
                    handler = routeData.RouteHandler.GetHttpHandler(requestContext);
                    if (handler != null)
                    {
                        handler.ProcessRequest(context);
                        // Response.End may throw ThreadAbortException, which the first catch below
                        // lets end the request.
                        context.Response.End();
                    }
                }
                else
                {
                    // No route takes this URL and verb.
                    context.Response.StatusCode = (int)System.Net.HttpStatusCode.NotFound;
                }
            }
            catch(System.Threading.ThreadAbortException)
            {
            }
            catch(System.Exception x)
            {
                // Any other error answers as an operation's would: a web exception's own status,
                // else 500, with no partly written body.
                context.Response.Clear();
                context.Response.StatusCode = x is WebExceptionBase ? (int)(x as WebExceptionBase).StatusCode : (int)System.Net.HttpStatusCode.InternalServerError;
            }
        }
    }
}
