/*
 * Checks RestBootstrapperUtility in two ways. InitializeAllRestBootstrappers must call
 * PreInitialize, Initialize and PostInitialize in that order, and it must register the services of
 * the assembly handed over in Initialize under the configuration set there.
 * GetAllRestBootstrappers must skip a bootstrapper it cannot construct unless asked to surface the
 * error. A service assembly is emitted at run time, so the scan sees one known service.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using SimpleRest.Core.Routing;
using Xunit;

namespace SimpleRest.Core.Tests
{
    public class ScanningBootstrapper : IRestBootstrapper
    {
        /// <summary>
        /// Records each lifecycle call; PostInitialize also logs whether the scanned route already
        /// resolves, showing that registration finished before it ran.
        /// </summary>
        public readonly List<string> Log = new List<string>();
        public readonly Configuration Configuration = RoutingTests.NewConfiguration();
        private readonly Assembly _assembly;
        /// <summary>
        /// There is no parameterless constructor, which is why GetAllRestBootstrappers cannot
        /// create this class.
        /// </summary>
        public ScanningBootstrapper(Assembly assembly) { _assembly = assembly; }

        public void PreInitialize() { Log.Add("pre"); }
        public void Initialize(object obj, ApplicationExecutionEventArgs e)
        {
            Log.Add("initialize");
            e.ScanAndRegisterAssembilies(_assembly);
            // The test expects the scanned services to be registered with this very configuration
            // object.
            e.ScanAndRegisterConfiguration = Configuration;
        }
        public void PostInitialize() { Log.Add("post " + (RouteUtility.GetRouteData("v3/scanned/ping", "GET") != null)); }
    }

    public class PlainBootstrapper : IRestBootstrapper
    {
        public void PreInitialize() { }
        public void Initialize(object obj, ApplicationExecutionEventArgs e) { }
        public void PostInitialize() { }
    }

    public class BootstrapperTests
    {
        /// <summary>
        /// An assembly holding one service ([Service("scanned", 3)], GET "ping" answering "pong"),
        /// so the scan registers nothing of this test assembly.
        /// </summary>
        private static Assembly BuildServiceAssembly()
        {
            var assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("ScannedServices"), AssemblyBuilderAccess.Run);
            var type = assembly.DefineDynamicModule("ScannedServices").DefineType("ScannedService", TypeAttributes.Public | TypeAttributes.Class);
            // ServiceAttribute("scanned", 3) puts the service at "v3/scanned", so Ping answers at
            // "v3/scanned/ping".
            type.SetCustomAttribute(new CustomAttributeBuilder(typeof(ServiceAttribute).GetConstructor(new[] { typeof(string), typeof(int) }), new object[] { "scanned", 3 }));
            type.DefineDefaultConstructor(MethodAttributes.Public);
            var method = type.DefineMethod("Ping", MethodAttributes.Public, typeof(string), Type.EmptyTypes);
            // UriTemplate is a property, not a constructor argument, so it is set through the
            // named-property form of CustomAttributeBuilder.
            method.SetCustomAttribute(new CustomAttributeBuilder(typeof(WebGetAttribute).GetConstructor(Type.EmptyTypes), new object[0],
                new[] { typeof(WebGetAttribute).GetProperty("UriTemplate") }, new object[] { "ping" }));
            // Ping's body loads the constant "pong" and returns it.
            var il = method.GetILGenerator();
            il.Emit(OpCodes.Ldstr, "pong");
            il.Emit(OpCodes.Ret);
            // The type must be created before the registration scan can find and instantiate it.
            type.CreateType();
            return assembly;
        }

        [Fact]
        public void InitializeAllRestBootstrappers_RegistersTheScannedServicesWithTheGivenConfiguration()
        {
            var bootstrapper = new ScanningBootstrapper(BuildServiceAssembly());

            RestBootstrapperUtility.InitializeAllRestBootstrappers(bootstrapper);

            Assert.Equal(new[] { "pre", "initialize", "post True" }, bootstrapper.Log);
            var route = Assert.Single(RouteUtility.GetRegisteredServiceRoutes(RouteUtility.GetRegisteredServices().Find(d => d.ServiceType.Name == "ScannedService").ServiceType));
            // The same instance, not an equal copy.
            Assert.Same(bootstrapper.Configuration, route.Configuration);
            // The reply text is "pong" because NewConfiguration's text formatter writes the
            // returned string unchanged.
            Assert.Equal("pong", RoutingTests.Dispatch("v3/scanned/ping", "GET"));
        }

        [Fact]
        public void GetAllRestBootstrappers_SkipsOnlyTheOneThatCannotBeCreatedUnlessErrorsSurface()
        {
            // ScanningBootstrapper, declared first, has no parameterless constructor.
            var assembly = typeof(PlainBootstrapper).Assembly;
            Assert.IsType<PlainBootstrapper>(Assert.Single(RestBootstrapperUtility.GetAllRestBootstrappers(assembly)));
            // With false as the first argument, the same construction failure surfaces as an
            // ApplicationException rather than being skipped.
            Assert.Throws<ApplicationException>(() => RestBootstrapperUtility.GetAllRestBootstrappers(false, assembly));
        }
    }
}
