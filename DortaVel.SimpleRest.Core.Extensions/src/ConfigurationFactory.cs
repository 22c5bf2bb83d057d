/*
 * Builds Configuration objects that carry the XML and JSON formatters, optionally with a
 * correlation message handler, and records which of them have XSD routing enabled. The static
 * constructor subscribes to RouteUtility's route-registered event, so when a service route is
 * registered with an XSD-enabled configuration, a matching XsdRoute is also added to the global
 * route table. DefaultConfiguration is built once, with both options on.
 */
using System.Collections.Generic;

using DortaVel.SimpleRest.Core.Routing;
using DortaVel.SimpleRest.Core.Extensions.Handlers;
using DortaVel.SimpleRest.Core.Extensions.Media;
using DortaVel.SimpleRest.Core.Extensions.Routes;

namespace DortaVel.SimpleRest.Core.Extensions
{
    public static class ConfigurationFactory
    {
        static ConfigurationFactory()
        {
            // The subscription is made the first time this class is touched, as its static
            // constructor runs then; service routes registered before that point get no XSD route.
            RouteUtility.ServiceRouteRegistered += new ServiceRouteRegisteredHandler(RouteUtil_ServiceRouteRegistered);
            DefaultConfiguration = CreateConfiguration(true, true);
        }

        private static void RouteUtil_ServiceRouteRegistered(ServiceRoute route)
        {
            if (IsConfigurationXsdEnabled(route.Configuration))
                System.Web.Routing.RouteTable.Routes.Add(new XsdRoute(route.ServiceType, route.Configuration));
        }

        public static Configuration DefaultConfiguration { get; set; }

        private static object _xsdLock = new object();
        /// <summary>
        /// Maps each configuration created with XSD routing on to true; a configuration made with
        /// it off is never added, so the lookup below reads it as disabled.
        /// </summary>
        private static Dictionary<Configuration, bool> XsdEnabledConfiguration = new Dictionary<Configuration, bool>();
        public static bool IsConfigurationXsdEnabled(Configuration config)
        {
            if (XsdEnabledConfiguration.ContainsKey(config))
                return XsdEnabledConfiguration[config];
            else
                return false;
        }

        public static Configuration CreateConfiguration(bool isXsdRoutingEnabled = true, bool isCorrelationHandlerEnabled = true)
        {
            Configuration config = new Configuration();
            // XML is listed before JSON; each configuration gets its own new formatter instances.
            config.MediaTypeFormatters = new List<IMediaTypeFormatter>(new IMediaTypeFormatter[] { new XmlMediaTypeFormatter(), new JsonMediaTypeFormatter() });

            if (isXsdRoutingEnabled)
            {
                // Add throws if the same configuration were added twice, but each call adds a
                // freshly created object.
                lock (_xsdLock)
                    XsdEnabledConfiguration.Add(config, true);
            }

            if (isCorrelationHandlerEnabled)
                config.MessageHandlers.Add(new CorrelationMessageHandler()); 
            
            return config;
        }
    }
}
