using System;
using System.Web;
using System.Web.Routing;

namespace SimpleRest.Core.Routing
{
    public class RouteInfo
    {
        public RouteInfo(RouteData data)
        {
            RouteData = data;
        }

        public RouteInfo(HttpContext httpContext)
        {
            var uri = httpContext.Request.Url;
            // Produces the application path with a single trailing slash, e.g. "/api" becomes
            // "/api/" and "/" stays "/".
            var appPath = httpContext.Request.ApplicationPath.TrimEnd('/') + "/";

            var capturedContext = new InternalHttpContext(uri, appPath);

            // Null when no registered route matches the request.
            RouteData = RouteTable.Routes.GetRouteData(capturedContext);
        }

        public RouteData RouteData { get; private set; }

        /// <summary>
        /// Exposes only Request; other HttpContextBase members keep their base behaviour, which is
        /// enough for route matching.
        /// </summary>
        private class InternalHttpContext : HttpContextBase
        {
            private readonly HttpRequestBase _request;

            public InternalHttpContext(Uri uri, string applicationPath) {
                _request = new InternalRequestContext(uri, applicationPath);
            }

            public override HttpRequestBase Request {
                get { return _request; }
            }
        }

        /// <summary>
        /// Supplies the two request members route matching reads: the app-relative path and
        /// PathInfo.
        /// </summary>
        internal class InternalRequestContext : HttpRequestBase
        {
            private readonly string _appRelativePath;
            private readonly string _pathInfo;

            public InternalRequestContext(Uri uri, string applicationPath)
            {
                _pathInfo = "";
                // The whole absolute path is kept when the application path is empty or the path
                // does not start with it; otherwise the application path is taken off, keeping its
                // last "/", e.g. "/api/products/1" under "/api/" gives "/products/1".
                if (string.IsNullOrEmpty(applicationPath) || !uri.AbsolutePath.StartsWith(applicationPath, StringComparison.OrdinalIgnoreCase)) {
                    _appRelativePath = uri.AbsolutePath;
                } else {
                    _appRelativePath = uri.AbsolutePath.Substring(applicationPath.Length - 1);
                }
            }

            public override string AppRelativeCurrentExecutionFilePath {
                get {
                    // Routing expects app-relative paths prefixed with "~".
                    return "~" + _appRelativePath;
                }
            }

            public override string PathInfo {
                get { return _pathInfo; }
            }
        }
    }
}
