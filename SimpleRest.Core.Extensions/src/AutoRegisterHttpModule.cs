/*
 * Scans loaded application assemblies for services and registers them once per app domain, when
 * ASP.NET first initializes this module. The first Init raises the static
 * AutoRegistrationInitialization event with a null Configuration passed by reference. If no
 * handler fills it, Init uses ConfigurationFactory's default. It then hands the configuration and
 * the non-System, non-Microsoft assemblies to ServiceDiscoveryFactory. Subscribers must attach
 * before that first Init to take part, because the event is raised only once.
 */
using System;
using System.Linq;
using System.Web;

namespace SimpleRest.Core.Extensions
{
    public class AutoRegisterHttpModule : IHttpModule
    {
        #region Constructor
        static AutoRegisterHttpModule()
        {
            // Puts one private handler on the event from the start, so the delegate Init invokes
            // is not null even when no one else subscribes.
            AutoRegistrationInitialization += AutoRegisterHttpHandler_AutoRegistrationInitialization;
        }
        #endregion

        #region Initialization
        private static bool IsInitialized = false;
        private static readonly object _initLock = new object();
        /// <summary>
        /// Does nothing; it is only the placeholder subscriber that keeps the event non-null.
        /// </summary>
        private static void AutoRegisterHttpHandler_AutoRegistrationInitialization(ref Configuration configuration)
        {

        }
        #endregion

        #region Events
        private static AutoRegistrationEventHandler AutoRegistrationInitializationEvent;
        public static event AutoRegistrationEventHandler AutoRegistrationInitialization
        {
            add
            {
                // Lock-free add: combine with the value read, then swap it in only if the field
                // still holds that value. If another thread changed the field meanwhile,
                // CompareExchange returns the newer value and the loop retries with it.
                var originalValue = AutoRegistrationInitializationEvent;
                AutoRegistrationEventHandler assumedValue;
                do
                {
                    assumedValue = originalValue;
                    AutoRegistrationEventHandler newValue = (AutoRegistrationEventHandler)Delegate.Combine(assumedValue, value);
                    originalValue = System.Threading.Interlocked.CompareExchange<AutoRegistrationEventHandler>(ref AutoRegistrationInitializationEvent, newValue, assumedValue);
                }
                while (originalValue != assumedValue);
            }
            remove
            {
                var originalValue = AutoRegistrationInitializationEvent;
                AutoRegistrationEventHandler assumedValue;
                do
                {
                    assumedValue = originalValue;
                    // Removing a handler that was never added leaves the list as it was, so the
                    // swap succeeds on the first try.
                    AutoRegistrationEventHandler newValue = (AutoRegistrationEventHandler)Delegate.Remove(assumedValue, value);
                    originalValue = System.Threading.Interlocked.CompareExchange<AutoRegistrationEventHandler>(ref AutoRegistrationInitializationEvent, newValue, assumedValue);
                }
                while (originalValue != assumedValue);
            }
        }
        #endregion

        public void Dispose()
        {

        }

        public void Init(HttpApplication context)
        {
            // ASP.NET creates several module instances per application, possibly at once, so the
            // static flag, checked and set under a lock, keeps scanning to the first Init.
            lock (_initLock)
            {
                if (IsInitialized == false)
                {
                    IsInitialized = true;
                    Configuration configuration = null;
                    // Handlers get the local by reference; one may supply its own configuration,
                    // else the default below is used.
                    AutoRegistrationInitializationEvent(ref configuration);
                    if (configuration == null)
                    {
                        configuration = ConfigurationFactory.CreateConfiguration();
                    }
                    // Filtering is by name prefix, so any assembly whose full name starts with
                    // "System" or "Microsoft" is skipped. Only assemblies already loaded into the
                    // app domain at this moment are scanned.
                    var assemblies = AppDomain.CurrentDomain.GetAssemblies().Where(d => !d.FullName.StartsWith("System") && !d.FullName.StartsWith("Microsoft")).ToArray();
                    ServiceDiscoveryFactory.ScanAndRegisterServices(configuration, assemblies);
                }
            }
        }
    }
}
