/*
 * Serves as a Global.asax base class that lets a request whose last URL segment carries a dot
 * suffix, such as ".json", be served by a route declared with that suffix. At the start of each
 * request it removes the suffix and matches the remaining path against the route table through a
 * minimal stand-alone context. It then rebuilds the matched route's virtual path with the suffix
 * added and looks for a route whose URL template equals it. When that route yields a handler, the
 * handler writes the response and the request ends; otherwise ordinary routing proceeds.
 * PreInitialize, Initialize and PostInitialize are empty hooks for subclasses.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Routing;

namespace SimpleRest.Core
{
    /// <summary>
    /// HttpApplicationBase (IHttpApplication implementation)
    /// </summary>
    public abstract class HttpApplicationBase : System.Web.HttpApplication, IHttpApplication
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public HttpApplicationBase()
        {
            // Suffix handling is on by default; a subclass can turn it off in its constructor, so
            // that Application_BeginRequest skips the whole check.
            IsUriDotSuffixValid = true;
        }
        /// <summary>
        /// IsUriDotSuffixValid
        /// </summary>
        protected bool IsUriDotSuffixValid { get; set; }
        /// <summary>
        /// Application_Start (Global.asax event)
        /// </summary>
        protected void Application_Start()
        {
            HttpApplicationUtility.InitializeAllHttpApplications(new IHttpApplication[0]);
        }
        /// <summary>
        /// Application_BeginRequest (Global.asax event)
        /// </summary>
        protected void Application_BeginRequest()
        {
            if (IsUriDotSuffixValid)
            {
                // The query string is dropped before splitting on '/', so for
                // ".../orders/5.json?x=1" the last element is "5.json".
                var currentUrlDotSuffix = System.Web.HttpContext.Current.Request.Url.AbsoluteUri.Split('?')[0].Split('/');
                if (currentUrlDotSuffix[currentUrlDotSuffix.Length - 1].Contains('.'))
                {
                    // Only the text between the first and second dot is taken: "5.json" gives
                    // "json", and "5.tar.gz" gives "tar".
                    var dotSuffix = currentUrlDotSuffix[currentUrlDotSuffix.Length - 1].Split('.')[1];

                    // Any exception while resolving or running the suffixed route is swallowed,
                    // and the request then continues through ordinary routing.
                    try
                    {
                        // Every occurrence of "." plus the suffix is removed from the URI before
                        // matching. The application path is normalized to end in exactly one
                        // slash, so "/api" becomes "/api/" and "/" stays "/".
                        var routeInfo = new RouteInfo(new Uri(System.Web.HttpContext.Current.Request.Url.AbsoluteUri.Replace("." + dotSuffix, "")),
                            System.Web.HttpContext.Current.Request.ApplicationPath.TrimEnd('/') + "/");
                        if (routeInfo.RouteData != null)
                        {
                            var currentHttpContext = new HttpContextWrapper(System.Web.HttpContext.Current);
                            var requestContext = new RequestContext(currentHttpContext, routeInfo.RouteData);
                            // The matched route's virtual path is rebuilt from its values, given
                            // the suffix and lowercased, then compared with each Route's
                            // lowercased URL template with its trailing slash trimmed. For
                            // example, path "orders/5" with "json" finds a route declared as
                            // "orders/5.json".
                            var route = RouteTable.Routes.FirstOrDefault(d => d is Route && (d as Route).Url.ToLower().TrimEnd('/')
                                == (routeInfo.RouteData.Route.GetVirtualPath(requestContext, routeInfo.RouteData.Values)
                                        .VirtualPath + "." + dotSuffix).ToLower()) as Route;
                            IHttpHandler handler = null;
                            if (route != null)
                            {
                                var data = route.GetRouteData(currentHttpContext);
                                requestContext = new RequestContext(currentHttpContext, data);
                                // Route data is recomputed from the real context, so the handler
                                // sees the values of the suffixed route and not those of the route
                                // matched without the suffix.
                                handler = route.RouteHandler.GetHttpHandler(requestContext);
                                if (handler != null)
                                {
                                    handler.ProcessRequest(System.Web.HttpContext.Current);
                                    // Ending the response stops the pipeline, so the request is
                                    // not routed again after the handler has written its output.
                                    System.Web.HttpContext.Current.Response.End();
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Holds the RouteData produced by running the global route table against a given URI, or
        /// null when no route matches.
        /// </summary>
        class RouteInfo
        {
            public RouteInfo(RouteData data)
            {
                RouteData = data;
            }
            public RouteInfo(Uri uri, string applicationPath)
            {
                var tmpContext = new InternalHttpContext(uri, applicationPath);
                RouteData = RouteTable.Routes.GetRouteData(tmpContext);
            }
            public RouteData RouteData { get; private set; }

            /// <summary>
            /// Overrides only Request, which is the part of the context that route matching reads
            /// here.
            /// </summary>
            class InternalHttpContext : HttpContextBase
            {
                private readonly HttpRequestBase _request;

                public InternalHttpContext(Uri uri, string applicationPath)
                {
                    _request = new InternalRequestContext(uri, applicationPath);
                }

                public override HttpRequestBase Request
                {
                    get
                    {
                        return _request;
                    }
                }
            }
            class InternalRequestContext : HttpRequestBase
            {
                private readonly string _appRelativePath;
                private readonly string _pathInfo;

                public InternalRequestContext(Uri uri, string applicationPath)
                {

                    _pathInfo = "";
                    // Strips the application path but keeps its last slash: path "/api/orders/5"
                    // with application path "/api/" gives "/orders/5", and an application path of
                    // "/" keeps the whole path. Case is ignored, and a path that does not start
                    // with the application path is used whole.
                    if (string.IsNullOrEmpty(applicationPath) || !uri.AbsolutePath.StartsWith(applicationPath, StringComparison.OrdinalIgnoreCase))
                        _appRelativePath = uri.AbsolutePath;
                    else _appRelativePath = uri.AbsolutePath.Substring(applicationPath.Length - 1);
                }

                public override string AppRelativeCurrentExecutionFilePath
                {
                    get
                    {
                        // Routes match against app-relative paths that begin with "~", so
                        // "/orders/5" becomes "~/orders/5".
                        return "~" + _appRelativePath;
                    }
                }

                public override string PathInfo
                {
                    get
                    {
                        // Path info is always empty, so the route URL is matched against the whole
                        // path.
                        return _pathInfo;
                    }
                }
            }
        }
        /// <summary>
        /// PreInitialize
        /// </summary>
        public virtual void PreInitialize()
        {
        }
        /// <summary>
        /// Initialize
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="e"></param>
        public virtual void Initialize(Object obj, SimpleRest.Core.ApplicationExecutionEventArgs e)
        {
        }
        /// <summary>
        /// PostInitialize
        /// </summary>
        public virtual void PostInitialize()
        {

        }
    }
}
