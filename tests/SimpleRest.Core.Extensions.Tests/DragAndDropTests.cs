/*
 * Checks FileSystemWatcherUtility, which watches a folder and registers the services of assemblies
 * copied into it. The first test copies the example project's build output into a fresh temporary
 * folder, waiting first for the dependency to load and then for the service to be registered. The
 * second test calls the private created-file handler by reflection with a file that is not an
 * assembly, and passes if the call does not throw.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using SimpleRest.Core.Extensions.DragAndDrop;
using SimpleRest.Core.Routing;
using Xunit;

namespace SimpleRest.Core.Extensions.Tests
{
    public class DragAndDropTests
    {
        /// <summary>
        /// Walks up from the test's base directory until a folder holding "examples" is found; when
        /// no ancestor has one, dir ends as null and the call fails.
        /// </summary>
        private static string ExampleOutput()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (dir != null && !Directory.Exists(Path.Combine(dir.FullName, "examples")))
                dir = dir.Parent;
            return Path.Combine(dir.FullName, "examples", "DragAndDropExample", "bin", "Debug", "net48");
        }

        // Written under a temporary name beside the folder, then moved in whole, so the watcher
        // never loads a half-written dll.
        private static void Drop(string source, string folder)
        {
            // The staging file goes in the watched folder's parent, so only the final move is seen
            // inside the folder; the Guid name keeps two staging files from clashing.
            var staging = Path.Combine(Path.GetDirectoryName(folder), Guid.NewGuid().ToString("N") + ".tmp");
            File.Copy(source, staging);
            File.Move(staging, Path.Combine(folder, Path.GetFileName(source)));
        }

        /// <summary>
        /// Polls every 100 ms for up to 10 seconds and returns without error on timeout, so the
        /// asserts that follow report any failure.
        /// </summary>
        private static void WaitFor(Func<bool> condition)
        {
            var clock = Stopwatch.StartNew();
            while (!condition() && clock.Elapsed < TimeSpan.FromSeconds(10))
                Thread.Sleep(100);
        }

        [Fact]
        public void DroppedServiceAssembly_IsRegistered()
        {
            RouteUtility.IsNativeRouteRegistrationEnabled = false;
            // A unique temporary root per run means no earlier run's files are in the watched
            // folder.
            var root = Path.Combine(Path.GetTempPath(), "srdrop" + Guid.NewGuid().ToString("N"));
            var folder = Path.Combine(root, "RegisteredServices");
            Directory.CreateDirectory(folder);
            var output = ExampleOutput();
            Assert.True(FileSystemWatcherUtility.EnableServiceWatch(folder));
            try
            {
                // The dependency first, and loaded, before the service dll: the watcher resolves
                // the service's dependency only from assemblies already loaded.
                Drop(Path.Combine(output, "TestDragAndDropServiceDependency.dll"), folder);
                WaitFor(() => AppDomain.CurrentDomain.GetAssemblies().Any(a => a.GetName().Name == "TestDragAndDropServiceDependency"));
                Drop(Path.Combine(output, "DragAndDropExample.dll"), folder);
                WaitFor(() => RouteUtility.GetRegisteredServices().ToArray().Any(s => s.RouteUri == "productvalues"));
                var service = Assert.Single(RouteUtility.GetRegisteredServices(), s => s.RouteUri == "productvalues");
                Assert.Equal("DragAndDropExample.ProductValuesService", service.ServiceType.FullName);
                // Services loaded from a dropped assembly are expected to be registered with an
                // ExtendedConfiguration.
                Assert.IsType<ExtendedConfiguration>(service.Configuration);
                Assert.NotNull(RouteUtility.GetRouteData("productvalues/p1", "GET"));
            }
            finally
            {
                // Watching is turned off before the recursive delete, so the watcher no longer
                // holds the folder being removed.
                FileSystemWatcherUtility.DisableServiceWatch();
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void CreatedFileThatIsNoAssembly_IsSkippedWithoutThrowing()
        {
            // GetTempFileName creates an empty file, which is then filled with text that is not an
            // assembly.
            var file = Path.GetTempFileName();
            File.WriteAllText(file, "not an assembly");
            var created = typeof(FileSystemWatcherUtility).GetMethod("Watcher_Created", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            // The watcher calls this on a thread-pool thread, where an exception would end the process.
            created.Invoke(null, new object[] { null, new FileSystemEventArgs(WatcherChangeTypes.Created, Path.GetDirectoryName(file), Path.GetFileName(file)) });
            File.Delete(file);
        }
    }
}
