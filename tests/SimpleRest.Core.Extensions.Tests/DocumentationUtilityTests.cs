/*
 * Checks DocumentationUtility.GetOptions, which describes every service class registered under the
 * same root path. Class-level descriptions, links and status codes come from whichever class at
 * that root carries them. Operations are grouped into resources by their URL without the query,
 * and schema and sample URIs appear only when the configuration enables those features. Two
 * classes share the "docs" root for the normal case; two more share "docsdup", each with a
 * class-level GeneralDescription, for the error case.
 */
using System.Linq;
using Status = System.Net.HttpStatusCode;
using SimpleRest.Core.Extensions.Documentation;
using SimpleRest.Core.Extensions.Exceptions;
using SimpleRest.Core.Routing;
using Xunit;

namespace SimpleRest.Core.Extensions.Tests
{
    /// <summary>
    /// Get and Put share items/{id}; Find's template items?q={q} is grouped with Add under
    /// /docs/items.
    /// </summary>
    [Service("docs")]
    [GeneralDescription("Docs service")]
    [LinkDescription("/help", "Help")]
    [StatusCodeDescription(StatusCode = Status.Unauthorized, ErrorCode = "401.1", Description = "Not signed in")]
    public class DocsService
    {
        [WebGet(UriTemplate = "items/{id}")]
        [GeneralDescription("One item")]
        [ParameterDescription("id", typeof(int), false, "Item id")]
        [StatusCodeDescription(StatusCode = Status.NotFound, ErrorCode = "404.1")]
        [LinkDescription("/docs/items", "All items")]
        public Item Get(string id) { return null; }

        [WebPut(UriTemplate = "items/{id}")]
        public Item Put(string id) { return null; }

        [WebPost(UriTemplate = "items")]
        public Item Add() { return null; }

        [WebGet(UriTemplate = "items?q={q}")]
        [ParameterDescription("q", typeof(string), true)]
        public Item[] Find(string q) { return null; }
    }

    /// <summary>
    /// Shares the root with DocsService but carries no class-level attributes, so its documentation
    /// takes those from DocsService.
    /// </summary>
    [Service("docs")]
    public class DocsOrdersService
    {
        [WebPost(UriTemplate = "orders")]
        public Item Post() { return null; }
    }

    /// <summary>
    /// Each of these two classes at "docsdup" has its own class-level GeneralDescription, which
    /// GetOptions is expected to reject.
    /// </summary>
    [Service("docsdup")]
    [GeneralDescription("first")]
    public class DocsDupAService
    {
        [WebGet(UriTemplate = "a")]
        public string A() { return null; }
    }

    [Service("docsdup")]
    [GeneralDescription("second")]
    public class DocsDupBService
    {
        [WebGet(UriTemplate = "b")]
        public string B() { return null; }
    }

    public class DocumentationUtilityTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so this runs before every test.
        /// </summary>
        public DocumentationUtilityTests()
        {
            RouteUtility.IsNativeRouteRegistrationEnabled = false;
        }

        [Fact]
        public void GetOptions_DescribesAllClassesAtTheRoot_GroupedByPath()
        {
            var configuration = ConfigurationFactory.CreateConfiguration();
            ServiceDiscoveryFactory.RegisterService(typeof(DocsService), configuration);
            ServiceDiscoveryFactory.RegisterService(typeof(DocsOrdersService), configuration);

            // Requested through DocsOrdersService, yet the class-level description, link and
            // status code all come from DocsService.
            var options = DocumentationUtility.GetOptions(typeof(DocsOrdersService), configuration);

            Assert.Equal("Docs service", options.Description);
            Assert.Equal("/help", Assert.Single(options.Links).Uri);
            var classCode = Assert.Single(options.HttpStatusCodes);
            Assert.Equal(401, classCode.StatusCode);
            Assert.Equal("401.1", classCode.ErrorCode);
            // Take(3) checks only the first formatters in the factory configuration's order; any
            // later ones are not compared.
            Assert.Equal(new[] { "application/xml", "text/xml", "application/json" },
                options.MediaTypeFormatters.SelectMany(f => f.SupportedMediaTypes).Take(3));
            Assert.Equal("Xml media type support.", options.MediaTypeFormatters[0].Description);

            // The ordinal sort is there because the order of resources is not asserted; Find's
            // query doesn't make a resource of its own.
            Assert.Equal(new[] { "/docs/items", "/docs/items/{id}", "/docs/orders" },
                options.Resources.Select(r => r.BaseUri).OrderBy(u => u, System.StringComparer.Ordinal));

            var byId = options.Resources.Single(r => r.BaseUri == "/docs/items/{id}");
            Assert.Equal("/docs/items/{id}.XSD", byId.XsdUri);
            Assert.Equal("/docs/items/{id}.SAMPLE", byId.SampleResponseUri);
            Assert.Equal(new[] { "GET", "PUT" }, byId.HttpMethods.Select(m => m.Verb).OrderBy(v => v));
            var get = byId.HttpMethods.Single(m => m.Verb == "GET");
            Assert.Equal("One item", get.Description);
            Assert.Equal("/docs/items/{id}", get.FullUri);
            var id = Assert.Single(get.Parameters);
            // A parameter declared with typeof(int) is documented with the type name "integer".
            Assert.Equal(("id", "integer", false, "Item id"), (id.Name, id.Type, id.IsOptional, id.Description));
            Assert.Equal(404, Assert.Single(get.HttpStatusCodes).StatusCode);
            Assert.Equal("/docs/items", Assert.Single(get.Links).Uri);

            var items = options.Resources.Single(r => r.BaseUri == "/docs/items").HttpMethods;
            Assert.Equal(new[] { "GET", "POST" }, items.Select(m => m.Verb).OrderBy(v => v));
            var find = items.Single(m => m.Verb == "GET");
            // FullUri keeps the query template that BaseUri leaves out.
            Assert.Equal("/docs/items?q={q}", find.FullUri);
            Assert.True(Assert.Single(find.Parameters).IsOptional);

            // The same documentation from the other class at the root; no schema or sample links
            // for a configuration without those features.
            var fromOther = DocumentationUtility.GetOptions(typeof(DocsService), new Configuration());
            Assert.Equal(3, fromOther.Resources.Count);
            Assert.All(fromOther.Resources, r => Assert.Null(r.XsdUri));
            Assert.All(fromOther.Resources, r => Assert.Null(r.SampleResponseUri));
        }

        [Fact]
        public void GetOptions_SecondClassLevelGeneralDescriptionAtTheRoot_Throws()
        {
            var configuration = ConfigurationFactory.CreateConfiguration();
            ServiceDiscoveryFactory.RegisterService(typeof(DocsDupAService), configuration);
            ServiceDiscoveryFactory.RegisterService(typeof(DocsDupBService), configuration);

            // The message names the shared root path, "/docsdup".
            var error = Assert.Throws<GeneralDescriptionException>(() => DocumentationUtility.GetOptions(typeof(DocsDupAService), configuration));
            Assert.Contains("/docsdup", error.Message);
        }
    }
}
