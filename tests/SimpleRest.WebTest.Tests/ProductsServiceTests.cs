/*
 * Drives the products service of the running site over HTTP. Listing needs a bearer token got from
 * the access token endpoint. Single products and their Price and Content sub-resources are read,
 * products are created from JSON or XML bodies and then deleted, and a second service class bound
 * under the same base path answers its own route.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;

namespace SimpleRest.WebTest.Tests
{
    [Collection("site")]
    public class ProductsServiceTests
    {
        private readonly SiteFixture Site;

        public ProductsServiceTests(SiteFixture site)
        {
            Site = site;
        }

        [Fact]
        public void GetAll_NeedsTheTokenFromAccessTokens_AndPagesAndFilters()
        {
            // Without an Authorization header, the list answers 401.
            Assert.Equal(HttpStatusCode.Unauthorized, Site.Send(HttpMethod.Get, "/products").StatusCode);

            // A password grant is posted as JSON, and the reply's access_token field is later sent
            // back as a Bearer value.
            var tokenResponse = Site.Send(HttpMethod.Post, "/accesstokens", "application/json", "{\"grant_type\":\"password\",\"username\":\"demo_user\",\"password\":\"DEMO_PASSWORD_PLACEHOLDER\"}", "application/json");
            Assert.Equal(HttpStatusCode.OK, tokenResponse.StatusCode);
            var token = (string)JObject.Parse(tokenResponse.Content.ReadAsStringAsync().Result)["access_token"];

            // Paging and the filter together must leave exactly the ids 2 and 3, in that order.
            var page = Site.Send(HttpMethod.Get, "/products?page=1&pageCount=2&filter={a,b}", "application/json", authorization: "Bearer " + token);
            Assert.Equal(HttpStatusCode.OK, page.StatusCode);
            Assert.Equal(new[] { "2", "3" }, JArray.Parse(page.Content.ReadAsStringAsync().Result).Select(d => (string)d["Id"]));
        }

        [Fact]
        public void Get_AnswersTheProduct_Or404WithItsErrorCode_AndCarriesTheHandlersHeaders()
        {
            var found = Site.Send(HttpMethod.Get, "/products/1", "application/json");
            Assert.Equal("1", (string)JObject.Parse(found.Content.ReadAsStringAsync().Result)["Id"]);
            // The response must carry one x-correlation-id value of 32 characters and the custom
            // header value added by the site.
            Assert.Equal(32, found.Headers.GetValues("x-correlation-id").Single().Length);
            Assert.Equal("My Custom Value", found.Headers.GetValues("My-Custom-Header").Single());

            var missing = Site.Send(HttpMethod.Get, "/products/999");
            Assert.Equal(HttpStatusCode.NotFound, missing.StatusCode);
            // The 404 body must hold the error code, but no stack trace, detected by the " at " of
            // its frames.
            Assert.Contains("100.121", missing.Content.ReadAsStringAsync().Result);
            Assert.DoesNotContain(" at ", missing.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void SubResources_AnswerPriceAndContent()
        {
            Assert.Equal("USD", (string)JObject.Parse(Site.Send(HttpMethod.Get, "/products/2/Price", "application/json").Content.ReadAsStringAsync().Result)["Currency"]);
            Assert.Equal(2, JObject.Parse(Site.Send(HttpMethod.Get, "/products/2/Content", "application/json").Content.ReadAsStringAsync().Result)["ImageUris"].Count());
        }

        [Fact]
        public void Create_TakesJsonAndXmlBodies_AndRefusesAnInvalidOne()
        {
            var json = Site.Send(HttpMethod.Post, "/products", "application/json", "{\"Name\":\"n\",\"Price\":{\"Currency\":\"USD\",\"Amount\":3},\"Content\":{\"Description\":\"d\"}}", "application/json");
            Assert.Equal(HttpStatusCode.Created, json.StatusCode);
            // The Created body is the new id as a JSON value, and ToString turns it into text for
            // the next URI.
            var id = JToken.Parse(json.Content.ReadAsStringAsync().Result).ToString();
            Assert.Equal("n", (string)JObject.Parse(Site.Send(HttpMethod.Get, "/products/" + id, "application/json").Content.ReadAsStringAsync().Result)["Name"]);

            var xml = Site.Send(HttpMethod.Post, "/products", "application/xml", "<Product><Name>x</Name><Price><Currency>EUR</Currency><Amount>2</Amount></Price><Content><Description>d</Description></Content></Product>", "application/xml");
            Assert.Equal(HttpStatusCode.Created, xml.StatusCode);

            // A body with only a Name, lacking Price and Content, is refused with 412.
            Assert.Equal(HttpStatusCode.PreconditionFailed, Site.Send(HttpMethod.Post, "/products", body: "{\"Name\":\"no price\"}", contentType: "application/json").StatusCode);
        }

        [Fact]
        public void PostToSomething_Answers204_AndDeleteRemovesTheProduct()
        {
            // A POST with no body to /products/x answers 204.
            Assert.Equal(HttpStatusCode.NoContent, Site.Send(HttpMethod.Post, "/products/x").StatusCode);

            Assert.Equal(HttpStatusCode.OK, Site.Send(HttpMethod.Delete, "/products/7").StatusCode);
            // Deleting the same id a second time finds nothing and answers 404.
            Assert.Equal(HttpStatusCode.NotFound, Site.Send(HttpMethod.Delete, "/products/7").StatusCode);
        }

        [Fact]
        public void SecondServiceClassAtProducts_ServesItsOperation()
        {
            // The body is the id from the path as a JSON string, quotes included.
            Assert.Equal("\"5\"", Site.Send(HttpMethod.Get, "/products/5/somethinghahahaha", "application/json").Content.ReadAsStringAsync().Result);
        }
    }
}
