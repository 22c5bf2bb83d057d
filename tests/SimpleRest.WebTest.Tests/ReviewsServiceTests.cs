/*
 * Walks the reviews service through its lifecycle on the running site: it lists with query
 * parameters, reads by id, creates from JSON, updates with PUT and deletes. Along the way it
 * checks the 404 given for an unknown or already removed id.
 */
using System.Net;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;

namespace SimpleRest.WebTest.Tests
{
    [Collection("site")]
    public class ReviewsServiceTests
    {
        private readonly SiteFixture Site;

        public ReviewsServiceTests(SiteFixture site)
        {
            Site = site;
        }

        [Fact]
        public void Reviews_ListGetCreateUpdateDelete()
        {
            // This is a lower bound of 19 items, not an exact count.
            Assert.True(JArray.Parse(Site.Send(HttpMethod.Get, "/v1/reviews?entity_id=e&min=1", "application/json").Content.ReadAsStringAsync().Result).Count >= 19);
            Assert.Equal("4", (string)JObject.Parse(Site.Send(HttpMethod.Get, "/v1/reviews/4", "application/json").Content.ReadAsStringAsync().Result)["Id"]);
            Assert.Equal(HttpStatusCode.NotFound, Site.Send(HttpMethod.Get, "/v1/reviews/abc").StatusCode);

            var created = Site.Send(HttpMethod.Post, "/v1/reviews", "application/json", "{\"Title\":\"t\"}", "application/json");
            Assert.Equal(HttpStatusCode.Created, created.StatusCode);
            // The new id comes back as the Created body and is reused for each later request.
            var id = JToken.Parse(created.Content.ReadAsStringAsync().Result).ToString();
            Assert.Equal("t", (string)JObject.Parse(Site.Send(HttpMethod.Get, "/v1/reviews/" + id, "application/json").Content.ReadAsStringAsync().Result)["Title"]);

            Assert.Equal(HttpStatusCode.OK, Site.Send(HttpMethod.Put, "/v1/reviews/" + id, body: "{\"Title\":\"t2\"}", contentType: "application/json").StatusCode);
            // Updating an id that does not exist answers 404 rather than creating it.
            Assert.Equal(HttpStatusCode.NotFound, Site.Send(HttpMethod.Put, "/v1/reviews/none", body: "{\"Title\":\"t2\"}", contentType: "application/json").StatusCode);
            Assert.Equal(HttpStatusCode.OK, Site.Send(HttpMethod.Delete, "/v1/reviews/" + id).StatusCode);
            // A second delete of the same id answers 404, which shows the first one removed it.
            Assert.Equal(HttpStatusCode.NotFound, Site.Send(HttpMethod.Delete, "/v1/reviews/" + id).StatusCode);
        }
    }
}
