using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace SimpleRest.WebTest.Tests
{
    [Collection("site")]
    public class PagesAndDragAndDropTests
    {
        private readonly SiteFixture Site;

        public PagesAndDragAndDropTests(SiteFixture site)
        {
            Site = site;
        }

        [Fact]
        public void WebForm1_ShowsTheServiceTree_AndTheDescriptionOfTheChosenNode()
        {
            var page = Site.Client.GetStringAsync("/WebForm1.aspx").Result;
            Assert.Contains("/v1/reviews", page);
            Assert.DoesNotContain("Discovery Error", page);
            var script = WebUtility.HtmlDecode(Regex.Match(page, "<script src=\"(/WebResource.axd[^\"]+)\"").Groups[1].Value);
            Assert.Equal(HttpStatusCode.OK, Site.Send(HttpMethod.Get, script).StatusCode);

            var fields = Regex.Matches(page, "<input type=\"hidden\" name=\"([^\"]+)\" id=\"[^\"]+\" value=\"([^\"]*)\"").Cast<Match>()
                .ToDictionary(d => d.Groups[1].Value, d => WebUtility.HtmlDecode(d.Groups[2].Value));
            fields["__EVENTTARGET"] = "TreeView1";
            fields["__EVENTARGUMENT"] = Regex.Match(page, "&#39;(sel\\|[0-9_]+)&#39;\\)\"[^>]*>GET products/\\{id\\}</a>").Groups[1].Value;
            var chosen = Site.Client.PostAsync("/WebForm1.aspx", new FormUrlEncodedContent(fields)).Result.Content.ReadAsStringAsync().Result;
            Assert.Contains("Returns a single product by specifying the id in the URI", chosen);
        }

        /// <summary>
        /// Copied beside the folder and moved in whole: the watcher loads a dll as soon as it is
        /// created, so it must not appear half written.
        /// </summary>
        private void Drop(string dll)
        {
            var staging = Path.Combine(Path.GetDirectoryName(Site.RegisteredServices), Path.GetFileName(dll) + ".part");
            File.Copy(dll, staging, true);
            File.Move(staging, Path.Combine(Site.RegisteredServices, Path.GetFileName(dll)));
        }

        [Fact]
        public void ServiceAssemblyCopiedIntoRegisteredServices_IsServed()
        {
            var example = Path.Combine(Site.Root, "examples", "DragAndDropExample", "bin", "Debug", "net48");
            // The dependency first, given time to load: the service's dependency is resolved from
            // the assemblies already loaded.
            Drop(Path.Combine(example, "TestDragAndDropServiceDependency.dll"));
            Thread.Sleep(2000);
            Drop(Path.Combine(example, "DragAndDropExample.dll"));

            // Until the watcher has registered the service, no route answers (404, an empty body).
            var body = "";
            for (var i = 0; i < 40 && body == ""; i++)
            {
                Thread.Sleep(500);
                body = Site.Send(HttpMethod.Get, "/productvalues/hello", "application/json").Content.ReadAsStringAsync().Result;
            }
            Assert.Equal("{\"Value\":\"hello\"}", body);
        }
    }
}
