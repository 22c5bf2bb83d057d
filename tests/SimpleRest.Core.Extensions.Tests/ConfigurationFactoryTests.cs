/*
 * Checks what a configuration from ConfigurationFactory.CreateConfiguration adds when a service is
 * registered: a description route answering OPTIONS at the service root, and one .XSD and one
 * .SAMPLE route for each operation URL. These routes answer only their own verb and hand the
 * others to the service's operation route. Failures and unknown URLs become error status codes,
 * the flags can turn each feature off, and the correlation handler appears only when its flag is
 * on. The static constructor registers CfgOnService once per domain; xUnit creates a new instance
 * for each test, so registering in an instance constructor would repeat the registration.
 */
using System.Linq;
using System.Web;
using System.Web.Routing;
using SimpleRest.Core.Extensions.Handlers;
using SimpleRest.Core.Extensions.Routes;
using SimpleRest.Core.Routing;
using SimpleRest.Core.Routing.Handlers;
using Xunit;

namespace SimpleRest.Core.Extensions.Tests
{
    /// <summary>
    /// GET and POST share items/{id} while list stands alone; the methods return null because only
    /// routes and handlers are examined.
    /// </summary>
    [Service("cfgon")]
    public class CfgOnService
    {
        [WebGet(UriTemplate = "items/{id}")]
        public Item Get(string id) { return null; }

        [WebPost(UriTemplate = "items/{id}")]
        public Item Post(string id) { return null; }

        [WebGet(UriTemplate = "list")]
        public string List() { return null; }
    }

    [Service("cfgoff")]
    public class CfgOffService
    {
        [WebGet(UriTemplate = "items/{id}")]
        public Item Get(string id) { return null; }
    }

    /// <summary>
    /// The XSD request for this Dictionary-returning operation is the failure the error test
    /// expects to answer 500.
    /// </summary>
    [Service("cfgfail")]
    public class CfgFailService
    {
        [WebGet(UriTemplate = "bag")]
        public System.Collections.Generic.Dictionary<string, string> Bag() { return null; }
    }

    /// <summary>
    /// Throws before any handler exists, so the error test can check that such a failure still
    /// answers 500.
    /// </summary>
    public class FailingRouteHandler : IRouteHandler
    {
        public IHttpHandler GetHttpHandler(RequestContext requestContext) { throw new System.InvalidOperationException(); }
    }

    /// <summary>Just what route matching and the route handlers read: the verb.</summary>
    public class VerbContext : HttpContextBase
    {
        private readonly HttpRequestBase request;
        public VerbContext(string verb) { request = new VerbRequest(verb); }
        public override HttpRequestBase Request { get { return request; } }

        /// <summary>
        /// Only HttpMethod is overridden; the other HttpRequestBase members throw
        /// NotImplementedException, so this is enough only while matching and handler creation read
        /// nothing more.
        /// </summary>
        private class VerbRequest : HttpRequestBase
        {
            private readonly string verb;
            public VerbRequest(string verb) { this.verb = verb; }
            public override string HttpMethod { get { return verb; } }
        }
    }

    public class ConfigurationFactoryTests
    {
        static ConfigurationFactoryTests()
        {
            RouteUtility.IsNativeRouteRegistrationEnabled = false;
            ServiceDiscoveryFactory.RegisterService(typeof(CfgOnService), ConfigurationFactory.CreateConfiguration());
        }

        /// <summary>
        /// Looks up the route by URL and verb, then asks that route's handler for an IHttpHandler
        /// in a context that supplies only the verb.
        /// </summary>
        private static IHttpHandler Handler(string url, string verb)
        {
            var data = RouteUtility.GetRouteData(url, verb);
            return data.RouteHandler.GetHttpHandler(new RequestContext(new VerbContext(verb), data));
        }

        [Fact]
        public void RegisteredService_GetsDescriptionRoute_AndXsdAndSampleRoutePerOperationUrl()
        {
            var description = Assert.IsType<DescriptionRoute>(RouteUtility.GetRouteData("cfgon", "OPTIONS").Route);
            Assert.Equal(typeof(CfgOnService), description.ServiceType);

            // The .XSD route for items/{id} records Item, the return type of the operations at
            // that URL.
            var xsd = Assert.IsType<XsdRoute>(RouteUtility.GetRouteData("cfgon/items/5.XSD", "GET").Route);
            Assert.Equal(typeof(Item), xsd.XsdType);
            Assert.IsType<XsdRoute>(RouteUtility.GetRouteData("cfgon/list.XSD", "GET").Route);
            var sample = Assert.IsType<SampleResponseRoute>(RouteUtility.GetRouteData("cfgon/items/5.SAMPLE", "GET").Route);
            Assert.Equal(typeof(CfgOnService), sample.ServiceType);
            Assert.IsType<SampleResponseRoute>(RouteUtility.GetRouteData("cfgon/list.SAMPLE", "GET").Route);

            // GET and POST share "items/{id}": one schema route and one sample route for that URL.
            Assert.Single(RouteUtility.Routes.OfType<XsdRoute>(), r => r.Url == "cfgon/items/{id}.XSD");
            Assert.Single(RouteUtility.Routes.OfType<SampleResponseRoute>(), r => r.Url == "cfgon/items/{id}.SAMPLE");
        }

        [Fact]
        public void ExtensionRoutes_AnswerTheirVerb_AndPassOtherVerbsToTheServiceRoute()
        {
            // A GET on the bare service root matches no operation and gets UriNotFoundHttpHandler.
            Assert.IsType<DescriptionHttpHandler>(Handler("cfgon", "OPTIONS"));
            Assert.IsType<UriNotFoundHttpHandler>(Handler("cfgon", "GET"));
            Assert.IsType<XsdHttpHandler>(Handler("cfgon/items/5.XSD", "GET"));
            // A POST to a .XSD or .SAMPLE URL is not answered by the extension route; it goes on
            // to the service's items/{id} operation route.
            Assert.IsType<OperationHttpHandler>(Handler("cfgon/items/5.XSD", "POST"));
            Assert.IsType<SampleResponseHttpHandler>(Handler("cfgon/items/5.SAMPLE", "GET"));
            Assert.IsType<OperationHttpHandler>(Handler("cfgon/items/5.SAMPLE", "POST"));
        }

        /// <summary>
        /// Builds a real HttpContext whose response writes into output; RequestType sets the verb.
        /// </summary>
        private static HttpContext Context(string url, string verb, System.IO.StringWriter output = null)
        {
            var request = new HttpRequest("", "http://localhost/" + url, "") { RequestType = verb };
            return new HttpContext(request, new HttpResponse(output ?? new System.IO.StringWriter()));
        }

        [Fact]
        public void FailuresAndUnknownUrls_AnswerAnErrorStatus()
        {
            var errors = new System.Collections.Generic.List<System.Exception>();
            var configuration = ConfigurationFactory.CreateConfiguration();
            // Collects every exception the configuration's ErrorHandler receives, so the test can
            // count them.
            configuration.ErrorHandler = e => errors.Add(e.Exception);
            ServiceDiscoveryFactory.RegisterService(typeof(CfgFailService), configuration);
            // A route added straight to the table, whose handler throws when it is asked for an
            // IHttpHandler.
            RouteUtility.Routes.Add(new Route("cfgfail/broken", new FailingRouteHandler()));

            System.Func<string, int> send = url =>
            {
                // A SimpleWorkerRequest at application root "/" with url as the page path lets
                // RouteHandler process a full request outside a web server.
                var context = new HttpContext(new System.Web.Hosting.SimpleWorkerRequest("/", System.AppDomain.CurrentDomain.BaseDirectory, url, "", new System.IO.StringWriter()));
                new Handlers.RouteHandler().ProcessRequest(context);
                return context.Response.StatusCode;
            };
            // The schema request fails with 500 and reports exactly one exception; the throwing
            // route handler gives 500 too, and a URL that matches no route gives 404.
            Assert.Equal(500, send("cfgfail/bag.XSD"));
            Assert.Single(errors);
            Assert.Equal(500, send("cfgfail/broken"));
            Assert.Equal(404, send("cfgfail/none"));
        }

        [Fact]
        public void Options_WithAPlainConfiguration_DescribeTheService()
        {
            // A plain Configuration with only the XML formatter, so the description comes from the
            // handler itself, built here directly rather than through the route.
            var configuration = new Configuration();
            configuration.MediaTypeFormatters.Add(new Media.XmlMediaTypeFormatter());
            var output = new System.IO.StringWriter();
            var context = Context("cfgon", "OPTIONS", output);
            var requestContext = new RequestContext(new HttpContextWrapper(context), RouteUtility.GetRouteData("cfgon", "OPTIONS"));
            new DescriptionHttpHandler(new Pipeline(typeof(CfgOnService)), configuration, requestContext).ProcessRequest(context);
            Assert.Equal(200, context.Response.StatusCode);
            Assert.Contains("<BaseUri>/cfgon/items/{id}</BaseUri>", output.ToString());
        }

        [Fact]
        public void FlagsOff_RegisterNoDescriptionXsdOrSampleRoutes()
        {
            ServiceDiscoveryFactory.RegisterService(typeof(CfgOffService), ConfigurationFactory.CreateConfiguration(
                isXsdDescriptionEnabled: false, isAutoServiceDescriptionEnabled: false, isSampleResponseEnabled: false));

            // The operation route is still registered; only the extension routes are left out.
            Assert.NotNull(RouteUtility.GetRouteData("cfgoff/items/5", "GET"));
            Assert.DoesNotContain(RouteUtility.Routes.OfType<DescriptionRoute>(), r => r.ServiceType == typeof(CfgOffService));
            Assert.DoesNotContain(RouteUtility.Routes.OfType<XsdRoute>(), r => r.ServiceType == typeof(CfgOffService));
            Assert.DoesNotContain(RouteUtility.Routes.OfType<SampleResponseRoute>(), r => r.ServiceType == typeof(CfgOffService));
        }

        [Fact]
        public void CorrelationHandler_IsAddedOnlyWhenItsFlagIsOn()
        {
            // The default factory configuration has exactly one message handler, the correlation
            // one.
            Assert.IsType<CorrelationMessageHandler>(Assert.Single(ConfigurationFactory.CreateConfiguration().MessageHandlers));
            Assert.Empty(ConfigurationFactory.CreateConfiguration(isCorrelationHandlerEnabled: false).MessageHandlers);
        }
    }
}
