/*
 * Runs the site for the web tests. The constructor finds the solution root, empties
 * RegisteredServices of dlls, picks a free loopback port and starts the script with it. It then
 * polls a review URL until the site answers 200, failing if the script exits or four minutes pass.
 * Send builds each request from optional Accept, body, content type and Authorization values and
 * blocks on the reply.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SimpleRest.WebTest.Tests
{
    /// <summary>
    /// Starts the site with the README's start script on a free loopback port, once for all tests,
    /// and stops it (SIGTERM, which the script passes on to nginx and the FastCGI server) at the end.
    /// </summary>
    public class SiteFixture : IDisposable
    {
        public readonly string Root;
        public readonly string BaseUri;
        public readonly HttpClient Client;
        private readonly Process Site;

        public SiteFixture()
        {
            Root = AppDomain.CurrentDomain.BaseDirectory;
            // Climbs one directory at a time until SimpleRest.sln is found, and TrimEnd keeps
            // GetDirectoryName from returning the same folder when the path has a trailing slash.
            while (!File.Exists(Path.Combine(Root, "SimpleRest.sln")))
                Root = Path.GetDirectoryName(Root.TrimEnd('/'));
            // Dlls from an earlier run are removed, so that only the dlls a test drops get loaded.
            foreach (var dll in Directory.GetFiles(RegisteredServices, "*.dll"))
                File.Delete(dll);

            // Port 0 lets the OS choose a free port, and the listener is stopped at once so that
            // the site can take it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            BaseUri = "http://127.0.0.1:" + port;

            var start = new ProcessStartInfo("bash", "start-webtest.sh") { WorkingDirectory = Root, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            start.EnvironmentVariables["PORT"] = port.ToString();
            Site = Process.Start(start);
            // Output and error are read and discarded so that the script never blocks on a full
            // pipe.
            Site.OutputDataReceived += delegate { };
            Site.ErrorDataReceived += delegate { };
            Site.BeginOutputReadLine();
            Site.BeginErrorReadLine();

            // AllowAutoRedirect is off so that a redirect reaches the test unchanged.
            Client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }) { BaseAddress = new Uri(BaseUri), Timeout = TimeSpan.FromSeconds(100) };
            var deadline = DateTime.UtcNow.AddMinutes(4);
            while (true)
            {
                // Connection failures while the site starts come out of .Result as
                // AggregateException and are swallowed, so the loop retries.
                try
                {
                    if (Client.GetAsync("/v1/reviews/1").Result.StatusCode == HttpStatusCode.OK)
                        break;
                }
                catch (AggregateException) { }
                if (Site.HasExited || DateTime.UtcNow > deadline)
                    throw new Exception("The site did not start.");
                Thread.Sleep(500);
            }
        }

        public string RegisteredServices
        {
            get
            {
                var folder = Path.Combine(Root, "SimpleRest.WebTest", "RegisteredServices");
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        public HttpResponseMessage Send(HttpMethod method, string uri, string accept = null, string body = null, string contentType = null, string authorization = null)
        {
            var request = new HttpRequestMessage(method, uri);
            if (accept != null)
                request.Headers.Accept.ParseAdd(accept);
            if (authorization != null)
                request.Headers.TryAddWithoutValidation("Authorization", authorization);
            if (body != null)
                request.Content = new StringContent(body, System.Text.Encoding.UTF8, contentType);
            return Client.SendAsync(request).Result;
        }

        public void Dispose()
        {
            // SIGTERM goes to the script's process id, and the wait allows it up to 20 seconds to
            // stop.
            Process.Start("kill", "-TERM " + Site.Id).WaitForExit();
            Site.WaitForExit(20000);
            Client.Dispose();
        }
    }

    [CollectionDefinition("site")]
    public class SiteCollection : ICollectionFixture<SiteFixture>
    {
    }
}
