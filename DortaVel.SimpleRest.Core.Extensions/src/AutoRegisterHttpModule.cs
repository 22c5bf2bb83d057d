using System;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.Routing;

using DortaVel.SimpleRest.Core.Discovery;
using DortaVel.SimpleRest.Core.Routing;

namespace DortaVel.SimpleRest.Core.Extensions
{
    /// <summary>
    /// Registers services from every loaded non-System, non-Microsoft assembly the first time any
    /// module instance is initialized.
    /// </summary>
    public class AutoRegisterHttpModule : System.Web.IHttpModule
    {
        private static bool IsInitialized = false;
        private static readonly object _initLock = new object();

        /// <summary>
        /// Attaches an empty handler so the event is never null when Init raises it.
        /// </summary>
        static AutoRegisterHttpModule()
        {
            AutoRegistrationInitialization += new AutoRegistrationEventHandler(AutoRegisterHttpHandler_AutoRegistrationInitialization);
        }

        public void Dispose()
        {
        }

        public void Init(HttpApplication context)
        {
            // ASP.NET creates several HttpApplication instances, each calling Init, possibly at
            // once; the static flag, checked and set under a lock, limits scanning to one pass.
            lock (_initLock)
            {
                if(!IsInitialized)
                {
                    IsInitialized = true;

                    Configuration configuration = null;
                    // The delegate takes the configuration by reference, so a handler may supply
                    // its own; if none does, the default is used.
                    AutoRegistrationInitialization(ref configuration);
                    if (configuration == null)
                        configuration = ConfigurationFactory.DefaultConfiguration;

                    // Only assemblies already loaded at this point are scanned; later ones need the
                    // folder watcher or another scan.
                    Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies().Where(d => !d.FullName.StartsWith("System") && !d.FullName.StartsWith("Microsoft")).ToArray();
                    ServiceDiscoveryFactory.ScanAndRegisterServices(configuration, assemblies);
                }
            }
        }



        public static event AutoRegistrationEventHandler AutoRegistrationInitialization;

        private static void AutoRegisterHttpHandler_AutoRegistrationInitialization(ref Configuration configuration)
        {
            
        }
    }

    public delegate void AutoRegistrationEventHandler(ref Configuration configuration);
}
