/*
 * Checks the site's self-description through the shared running site. An OPTIONS request lists the
 * resources of every service class bound under a path, as JSON or XML depending on the Accept
 * header sent. A .XSD or .SAMPLE suffix on a route returns a schema or a sample of the return
 * type. The authorization endpoint answers with a redirect to the redirect_uri it was given.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace SimpleRest.WebTest.Tests
{
    /// <summary>
    /// Joining the "site" collection gives this class the one SiteFixture instance shared with the
    /// other web test classes.
    /// </summary>
    [Collection("site")]
    public class DescriptionTests
    {
        private readonly SiteFixture Site;

        public DescriptionTests(SiteFixture site)
        {
            Site = site;
        }

        [Fact]
        public void Options_DescribeBothProductsClassesInJson_AndReviewsInXml()
        {
            var products = JObject.Parse(Site.Send(new HttpMethod("OPTIONS"), "/products", "application/json").Content.ReadAsStringAsync().Result);
            // Two service classes are bound under /products, and both must appear in the one
            // description.
            var uris = products["Resources"].Select(d => (string)d["BaseUri"]).ToList();
            Assert.Contains("/products/{id}", uris);
            Assert.Contains("/products/{id}/somethinghahahaha", uris);

            var reviews = XDocument.Parse(Site.Send(new HttpMethod("OPTIONS"), "/v1/reviews", "application/xml").Content.ReadAsStringAsync().Result);
            Assert.Equal("Demo service used to interact with review resource objects.", reviews.Root.Element("Description").Value);
        }

        [Fact]
        public void XsdAndSample_DescribeTheOperationsReturnType()
        {
            var xsd = XDocument.Parse(Site.Send(HttpMethod.Get, "/products/1.XSD").Content.ReadAsStringAsync().Result);
            Assert.Contains(xsd.Root.Elements(), d => (string)d.Attribute("name") == "Product");

            var sample = JArray.Parse(Site.Send(HttpMethod.Get, "/products.SAMPLE", "application/json").Content.ReadAsStringAsync().Result);
            Assert.Equal("String Value", (string)sample[0]["Name"]);
        }

        [Fact]
        public void Authorization_RedirectsToTheRedirectUri()
        {
            // The fixture's client does not follow redirects, so the 302 and its Location header
            // are seen directly.
            var response = Site.Send(HttpMethod.Get, "/authorization?response_type=code&client_id=c&redirect_uri=http%3A%2F%2Fclient.example%2Fcb&state=s");
            Assert.Equal(HttpStatusCode.Found, response.StatusCode);
            Assert.StartsWith("http://client.example/cb?", response.Headers.Location.OriginalString);
        }
    }
}
