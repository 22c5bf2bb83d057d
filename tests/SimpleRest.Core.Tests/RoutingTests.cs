/*
 * Covers RouteUtility from route text through to a request served by ASP.NET routing. The tests
 * check the prefix built from a ServiceAttribute, the lookup of an operation by template and verb,
 * the application-relative path, and the registration of services. Registered routes are then
 * matched and dispatched with fake HttpContextBase objects. Registration writes to RouteUtility's
 * static registry, and registering a class a second time throws.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Routing;
using SimpleRest.Core.Exceptions;
using SimpleRest.Core.Extensions.Media;
using SimpleRest.Core.Routing;
using SimpleRest.Core.Routing.Handlers;
using Xunit;

namespace SimpleRest.Core.Tests
{
    /// <summary>
    /// Version 1 yields "v1/reviews", and the true flag leaves the root without a version. Two
    /// numbers give "v2.3/reviews", and no version gives the bare root.
    /// </summary>
    [Service("reviews", 1)] public class ReviewsV1 { }
    [Service("reviews", 1, true)] public class ReviewsUnprefixed { }
    [Service("reviews", 2, 3)] public class ReviewsV23 { }
    [Service("reviews")] public class ReviewsUnversioned { }

    [Service("lookup", 1)]
    public class LookupService
    {
        /// <summary>
        /// With no UriTemplate the operation sits at the service root and is found for "v1/lookup".
        /// </summary>
        [WebGet] public string Root() { return "root"; }
        [WebGet(UriTemplate = "items/{id}?q={q}")] public string GetItem(string id) { return "get " + id; }
        [WebPost(UriTemplate = "/items/{id}/")] public string PostItem(string id) { return "post " + id; }
    }

    [Service("Upper", 1)]
    public class UpperService
    {
        [WebGet(UriTemplate = "Items")] public string GetItems() { return "items"; }
    }

    [Service("shared", 1)]
    public class SharedAService
    {
        [WebGet(UriTemplate = "a/{id}")] public string GetA(string id) { return "A " + id; }
        [WebPut(UriTemplate = "a/{id}")] public string PutA(string id) { return "put A " + id; }
    }

    [Service("shared", 1)]
    public class SharedBService
    {
        [WebGet(UriTemplate = "b")] public string GetB() { return "B"; }
    }

    [Service("formaccept", 1)]
    public class FormAcceptService
    {
        /// <summary>
        /// A static counter across all instances; 0 after the GET request shows that Get did not
        /// run.
        /// </summary>
        public static int Calls;
        [WebGet(UriTemplate = "{id}")] public string Get(string id) { Calls++; return "note " + id; }
        [WebDelete(UriTemplate = "{id}")] public void Delete(string id) { Calls++; }
        [WebPut(UriTemplate = "{id}")] public OperationResponse Put(string id) { Calls++; return new OperationResponse(System.Net.HttpStatusCode.Accepted); }
    }

    public class FakeHttpContext : HttpContextBase
    {
        private readonly HttpRequestBase _request;
        /// <summary>
        /// Only Request is overridden; the context just carries the request into RequestContext.
        /// </summary>
        public FakeHttpContext(string url, string httpMethod) { _request = new FakeHttpRequest(url, httpMethod); }
        public override HttpRequestBase Request { get { return _request; } }
    }

    public class FakeHttpRequest : HttpRequestBase
    {
        private readonly Uri _url;
        private readonly string _httpMethod;
        private readonly NameValueCollection _headers = new NameValueCollection();
        private readonly HttpCookieCollection _cookies = new HttpCookieCollection();
        public FakeHttpRequest(string url, string httpMethod) { _url = new Uri("http://localhost/" + url); _httpMethod = httpMethod; }
        public override string HttpMethod { get { return _httpMethod; } }
        public override Uri Url { get { return _url; } }
        public override string RawUrl { get { return _url.PathAndQuery; } }
        /// <summary>
        /// A live collection, so a test can add headers such as Accept after building the request.
        /// </summary>
        public override NameValueCollection Headers { get { return _headers; } }
        public override HttpCookieCollection Cookies { get { return _cookies; } }
        /// <summary>
        /// Each read returns a new empty stream, so these requests never carry a body.
        /// </summary>
        public override Stream InputStream { get { return new MemoryStream(); } }
        public override string UserHostAddress { get { return "127.0.0.1"; } }
    }

    public class RoutingTests
    {
        internal static Configuration NewConfiguration()
        {
            // Set before every registration in these tests; routes here are resolved through
            // RouteUtility.GetRouteData.
            RouteUtility.IsNativeRouteRegistrationEnabled = false;
            var configuration = new Configuration();
            // Replies are written as plain text, so an operation's returned string reads back
            // unchanged.
            configuration.MediaTypeFormatters.Add(new TextFormatter("text/plain"));
            return configuration;
        }

        /// <summary>
        /// Matches the url for a verb, asks the route's handler for the request's verb (the same unless
        /// given) and, for an operation, runs it.
        /// </summary>
        internal static string Dispatch(string url, string verb, string requestVerb = null)
        {
            var routeData = RouteUtility.GetRouteData(url, verb);
            Assert.NotNull(routeData);
            // The handler is chosen for the request verb, which may differ from the verb the route
            // was matched with.
            var handler = routeData.RouteHandler.GetHttpHandler(new RequestContext(new FakeHttpContext(url, requestVerb ?? verb), routeData));
            // A verb with no operation at the matched route gives a UriNotFoundHttpHandler,
            // reported as "404".
            if (handler is UriNotFoundHttpHandler)
                return "404";
            var output = new StringWriter();
            // The handler writes its reply into an HttpResponse over a StringWriter, and that text
            // is returned.
            Assert.IsType<OperationHttpHandler>(handler).ProcessRequest(new HttpContext(new HttpRequest("", "http://localhost/" + url, ""), new HttpResponse(output)));
            return output.ToString();
        }

        [Fact]
        public void GetRoutePrefix_PutsTheVersionBeforeTheRoot()
        {
            Assert.Equal("v1/reviews", RouteUtility.GetRoutePrefix(typeof(ReviewsV1)));
            Assert.Equal("reviews", RouteUtility.GetRoutePrefix(typeof(ReviewsUnprefixed)));
            Assert.Equal("v2.3/reviews", RouteUtility.GetRoutePrefix(typeof(ReviewsV23)));
            Assert.Equal("reviews", RouteUtility.GetRoutePrefix(typeof(ReviewsUnversioned)));
            // Template slashes and the query part are dropped, so "/items/{id}/?q={q}" adds only
            // "items/{id}".
            Assert.Equal("v2.3/reviews/items/{id}", RouteUtility.GetRoutePrefix(typeof(ReviewsV23), "/items/{id}/?q={q}"));
        }

        [Fact]
        public void GetOperationMethod_MatchesTheTemplateAndTheVerb()
        {
            var type = typeof(LookupService);

            // Verb case is ignored, and a template written with leading and trailing slashes or a
            // query still matches.
            Assert.Equal("GetItem", RouteUtility.GetOperationMethod(type, "v1/lookup/items/{id}", "x", "get").Name);
            Assert.Equal("PostItem", RouteUtility.GetOperationMethod(type, "/v1/lookup/items/{id}/?q={q}", "x", "POST").Name);
            Assert.Equal("Root", RouteUtility.GetOperationMethod(type, "v1/lookup", "x", "GET").Name);
            Assert.Null(RouteUtility.GetOperationMethod(type, "v1/lookup/items/{id}", "x", "DELETE"));
            // A template must match in full: "items" does not find "items/{id}".
            Assert.Null(RouteUtility.GetOperationMethod(type, "v1/lookup/items", "x", "GET"));
            Assert.Equal("GetItems", RouteUtility.GetOperationMethod(typeof(UpperService), "v1/Upper/Items", "x", "GET").Name);
        }

        [Fact]
        public void RouteInfo_TakesTheApplicationPathOffTheRequestPath()
        {
            var type = typeof(RouteInfo).GetNestedType("InternalRequestContext", System.Reflection.BindingFlags.NonPublic);
            // Builds the non-public InternalRequestContext by reflection from a full Uri and an
            // application path.
            Func<string, string, string> relative = (path, appPath) => ((HttpRequestBase)Activator.CreateInstance(type, new Uri("http://localhost" + path), appPath)).AppRelativeCurrentExecutionFilePath;

            Assert.Equal("~/products/1", relative("/products/1", "/"));
            Assert.Equal("~/products/1", relative("/api/products/1", "/api/"));
            // A path outside "/api/" keeps its whole path after "~".
            Assert.Equal("~/a", relative("/a", "/api/"));
        }

        [Fact]
        public void RegisterService_AllowsTwoClassesAtOneRootAndRefusesAClassTwice()
        {
            var configuration = NewConfiguration();
            ServiceDiscoveryFactory.RegisterService(typeof(SharedAService), configuration);
            ServiceDiscoveryFactory.RegisterService(typeof(SharedBService), configuration);

            // Both classes share the "v1/shared" root and are listed in registration order.
            Assert.Equal(new[] { typeof(SharedAService), typeof(SharedBService) }, RouteUtility.GetRegisteredServiceRoutes(typeof(SharedBService)).Select(d => d.ServiceType));
            Assert.Equal("A 5", Dispatch("v1/shared/a/5", "GET"));
            Assert.Equal("put A 6", Dispatch("v1/shared/a/6", "PUT"));
            Assert.Null(RouteUtility.GetRouteData("v1/shared/a/5", "DELETE"));
            // The route matches for GET, but the handler asked for DELETE finds no operation,
            // giving 404.
            Assert.Equal("404", Dispatch("v1/shared/a/5", "GET", "DELETE"));
            Assert.Equal("B", Dispatch("v1/shared/b", "GET"));
            Assert.Null(RouteUtility.GetRouteData("v1/shared/c", "GET"));

            Assert.Throws<RouteExistsException>(() => ServiceDiscoveryFactory.RegisterService(typeof(SharedAService), configuration));
        }

        [Fact]
        public void Operation_AskedForInAFormatThatCannotWriteItsReply_Answers415WithoutRunning()
        {
            var configuration = NewConfiguration();
            configuration.MediaTypeFormatters.Add(new FormUrlEncodingMediaTypeFormatter());
            ServiceDiscoveryFactory.RegisterService(typeof(FormAcceptService), configuration);
            Func<string, int> send = verb =>
            {
                var routeData = RouteUtility.GetRouteData("v1/formaccept/0", verb);
                var context = new FakeHttpContext("v1/formaccept/0", verb);
                // Asks for form-url-encoded replies, the type FormUrlEncodingMediaTypeFormatter is
                // registered for.
                context.Request.Headers["Accept"] = "application/x-www-form-urlencoded";
                var response = new HttpResponse(new StringWriter());
                routeData.RouteHandler.GetHttpHandler(new RequestContext(context, routeData)).ProcessRequest(new HttpContext(new HttpRequest("", "http://localhost/v1/formaccept/0", ""), response));
                return response.StatusCode;
            };

            // Get returns a string that the form formatter cannot write, so the reply is 415.
            Assert.Equal(415, send("GET"));
            Assert.Equal(0, FormAcceptService.Calls);
            // With no reply declared, the operation runs as before.
            Assert.Equal(200, send("DELETE"));
            // An OperationResponse without content keeps its own status, 202.
            Assert.Equal(202, send("PUT"));
            Assert.Equal(2, FormAcceptService.Calls);
        }
    }
}
