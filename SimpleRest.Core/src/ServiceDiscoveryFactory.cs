using SimpleRest.Core.Routing;
using System;
using System.Linq;
using System.Reflection;
using System.Web.Routing;

namespace SimpleRest.Core
{
	public static class ServiceDiscoveryFactory
	{


		// Service Discovery
		public static event ServiceRegisteredEventHandler ServiceRegistered;

		/// <summary>
		/// Attaching a no-op handler here keeps ServiceRegistered non-null, so RegisterService can
		/// raise it without a null check.
		/// </summary>
		static ServiceDiscoveryFactory()
		{
			ServiceRegistered +=new ServiceRegisteredEventHandler(ServiceDiscoveryFactory_ServiceRegistered);

		}

		static void ServiceDiscoveryFactory_ServiceRegistered(ServiceRegisteredEventArgs e)
		{
		}

		/// <summary>
		/// Gets the root path based on the ServiceAttribute value.
		/// </summary>
		/// <typeparam name="T">Service Implementation</typeparam>
		/// <returns>The root path which is defined in the ServiceAttribute decaration on the service.</returns>
		public static string GetRootPath<T>()
		{
			// Attributes are matched by full type name rather than type identity, so a
			// ServiceAttribute loaded from another assembly copy still matches. First throws when
			// the type has no such attribute.
			var attr = typeof(T).GetCustomAttributes(true).First(d=>d.GetType().FullName==typeof(ServiceAttribute).FullName) as ServiceAttribute;
			return attr.GetVersionServiceRoot();
		}


		/// <summary>
		/// Registers a service with the route engine in the current HTTP context.
		/// </summary>
		/// <typeparam name="T">The Service (Generic type name should be a concrete implementation of your service contract.)</typeparam>
		/// <param name="configuration">The constraints under which the service must operate.</param>
		/// <returns>The Generated route object configured to call your service.</returns>
		public static ServiceRoute RegisterService<T>(Configuration configuration)
		{
			if (configuration == null)
				throw new Exception("Please specify a configuration for service route registration.");
			return RegisterService(typeof(T), configuration);
		}

		public static ServiceRoute RegisterService(Type type, Configuration configuration)
		{
			if (configuration == null)
				throw new Exception("Please specify a configuration for service route registration.");

			string rootServicePath = "";
			// Only the first matching attribute counts; a missing one aborts registration before
			// any route is added.
			var attr = type.GetCustomAttributes(true).FirstOrDefault(d => d.GetType().FullName == typeof(ServiceAttribute).FullName) as ServiceAttribute;
			if (attr != null) {
				rootServicePath = attr.GetVersion();
			}
			else 
				throw new Exception("Attempt to register service " + type.FullName + " without a version attribute.  Please make sure you have a Version attribute on the service you are attempting to register.");

			var route = new ServiceRoute(type, configuration);
			// The route is added before listeners are told, so a handler that throws leaves the
			// route registered.
			RouteUtility.Routes.Add(route);

			//this hook is basically here to generate metadata about services that are being registered at runtime.
			ServiceRegistered(new ServiceRegisteredEventArgs(attr.ServiceRoot, attr.GetVersionServiceRoot(),attr.Version,route,type));
			return route;
	
		}

		/// <summary>
		/// Scans the specified assemblies for classes that have the Service attribute on them.  
		/// If any are found these classes are registered to their declared namespace + version.
		/// </summary>
		/// <param name="configuration">This is the configuration under which these services operate.</param>
		/// <param name="assembilies">A collection of assemblies with eventual services</param>
		public static void ScanAndRegisterServices(Configuration configuration,params Assembly[] assembilies)
		{
			if (configuration == null)
				throw new Exception("Please specify a configuration for service route registration.");

			// Only a null array falls back to this assembly; an empty array registers nothing.
			if (assembilies == null)
				assembilies = new Assembly[1] { Assembly.GetExecutingAssembly() }; //this assembilmy

			foreach (Assembly eachAssembly in assembilies)
				foreach (Type eachType in eachAssembly.GetTypes())
				{
					ServiceAttribute attr = eachType.GetCustomAttributes(true).FirstOrDefault(d => d.GetType().FullName == typeof(ServiceAttribute).FullName) as ServiceAttribute;
					if (attr != null)
					{
						// Each call adds a new route, so scanning the same assembly twice
						// registers its services twice.
						RegisterService(eachType, configuration);
					}
				}
		}
	}
}
