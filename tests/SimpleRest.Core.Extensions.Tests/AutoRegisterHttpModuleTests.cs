/*
 * Runs AutoRegisterHttpModule in a separate AppDomain that has the current domain's setup. Each
 * test creates ModuleRunner inside that domain and gets back a proxy, because the class derives
 * from MarshalByRefObject. Results come back as a string array or a bool, which can cross the
 * domain boundary. The tests check that Init registers a loaded service once with an
 * ExtendedConfiguration, and that a subscriber to AutoRegistrationInitialization can supply the
 * configuration used instead.
 */
using System;
using System.Linq;
using SimpleRest.Core.Routing;
using Xunit;

namespace SimpleRest.Core.Extensions.Tests
{
    /// <summary>
    /// A service for the module's assembly scan to find, with a single GET route that echoes its
    /// id.
    /// </summary>
    [Service("autoregistered")]
    public class AutoRegisteredService
    {
        [WebGet(UriTemplate = "{id}")]
        public string Get(string id) { return id; }
    }

    /// <summary>
    /// Runs the module in a fresh AppDomain: Init scans every loaded assembly, this test assembly
    /// with the service classes of the other tests included, so in the test's own domain it would
    /// collide with their registrations (RouteExistsException) depending on test order.
    /// </summary>
    public class ModuleRunner : MarshalByRefObject
    {
        /// <summary>
        /// Init is called twice, so the single registration the test expects shows that the second
        /// call adds nothing.
        /// </summary>
        public string[] InitAndListRegisteredTypes()
        {
            RouteUtility.IsNativeRouteRegistrationEnabled = false;
            var module = new AutoRegisterHttpModule();
            module.Init(null);
            module.Init(null);
            // Joining the type name and the configuration class name lets one string check both.
            return RouteUtility.GetRegisteredServices().Select(s => s.ServiceType.FullName + "|" + s.Configuration.GetType().Name).ToArray();
        }

        public bool InitWithSuppliedConfiguration()
        {
            RouteUtility.IsNativeRouteRegistrationEnabled = false;
            var supplied = ConfigurationFactory.CreateConfiguration();
            // The handler gets the configuration by ref and replaces it; the runner then compares
            // the registered configuration with supplied by reference.
            AutoRegisterHttpModule.AutoRegistrationInitialization += (ref Configuration configuration) => configuration = supplied;
            new AutoRegisterHttpModule().Init(null);
            return RouteUtility.GetRegisteredServices().Single(s => s.ServiceType == typeof(AutoRegisteredService)).Configuration == supplied;
        }
    }

    public class AutoRegisterHttpModuleTests
    {
        [Fact]
        public void Init_RegistersLoadedServicesOnce_WithExtendedConfiguration()
        {
            var domain = AppDomain.CreateDomain("autoregister", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                var runner = (ModuleRunner)domain.CreateInstanceAndUnwrap(typeof(ModuleRunner).Assembly.FullName, typeof(ModuleRunner).FullName);
                var registered = runner.InitAndListRegisteredTypes();
                // This Assert.Single overload counts only the entries equal to the expected
                // string, so other services in the assembly don't fail it, but a duplicate
                // registration would.
                Assert.Single(registered, typeof(AutoRegisteredService).FullName + "|" + nameof(ExtendedConfiguration));
            }
            finally
            {
                // Unloading in finally drops the domain's registrations even when an assert fails.
                AppDomain.Unload(domain);
            }
        }

        [Fact]
        public void Init_UsesTheConfigurationThatASubscriberSupplies()
        {
            var domain = AppDomain.CreateDomain("autoregistersupplied", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                var runner = (ModuleRunner)domain.CreateInstanceAndUnwrap(typeof(ModuleRunner).Assembly.FullName, typeof(ModuleRunner).FullName);
                Assert.True(runner.InitWithSuppliedConfiguration());
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }
    }
}
