using re = System.Web.Routing;
using System.Web;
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
                    var httpContextBase = new HttpContextWrapper(context) as HttpContextBase;
                    var requestContext = new System.Web.Routing.RequestContext(httpContextBase, routeData);
                    IHttpHandler handler = null;
                    handler = routeData.RouteHandler.GetHttpHandler(requestContext);
                    if (handler != null)
                    {
                        handler.ProcessRequest(context);
                        // Response.End throws ThreadAbortException; the empty catch below swallows
                        // it along with any other error.
                        context.Response.End();
                    }
                }
            }
            catch(System.Exception)
            {
            }
        }
    }
}
