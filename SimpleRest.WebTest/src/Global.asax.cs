using System;

using SimpleRest.Core.Extensions;
using SimpleRest.Core;
using SimpleRest.Core.Routing;
using SimpleRest.Core.Extensions.Routes;
using SimpleRest.Core.Extensions.OAuth;
using SimpleRest.Core.Extensions.DragAndDrop;
using SimpleRest.WebTest.Handlers;
using System.IO;
using System.Web.Hosting;

namespace SimpleRest.WebTest
{
	/// <summary>
	/// Example http application class. Performs an HTTP configuration and service/operation discovery
	/// </summary>
	/// <remarks>
	/// Feel free to create custom error handler and createInstance delegates. 
	/// Since this is part of API (see of it as http services infrastructure), 
	/// IOC is considered. Indeed, any service instantiation itself is a concern since
	/// services could require a constructor call along with dependencies dispatch.
	/// </remarks>
	public class Global : HttpApplicationBase
	{
		//factory method for creating service instances
		static CreateInstanceHandler CreateService;
		//error handler
		static ErrorHandler HandleError;

		public Global()
		{
			RouteUtility.IsNativeRouteRegistrationEnabled = false;
		}

		public override void Initialize(object obj, ApplicationExecutionEventArgs e)
		{
			ExtendedConfiguration configuration = ConfigurationFactory.CreateConfiguration(isXsdDescriptionEnabled: true, 
				isAutoServiceDescriptionEnabled: true);
			configuration.MessageHandlers.Add(new MyTestMessageHandler());
			configuration.ErrorHandler = (args) =>
			{
				//use exception logger/tracer...
				//clients get the message of a web error (status and error code) only, never a stack trace
				args.ResponseMessage.Content = args.Exception is SimpleRest.Core.Exceptions.WebExceptionBase ? args.Exception.Message : "An internal error occurred.";
			};
			configuration.ApplyOAuthWorkflow();
			configuration.CreateServiceInstance = (service) =>
			{
				//use service factory/IOC...
				return Activator.CreateInstance(service);
			};
			configuration.ExtendedOptions.IsDefaultJsonMediaTypeFormatted = true;
			configuration.ExtendedOptions.IsDefaultXmlMediaTypeFormatted = true;
			//include support for XSD
			configuration.ExtendedOptions.IsXsdFormatted = true;
			ServiceDiscoveryFactory.ScanAndRegisterServices(configuration, new System.Reflection.Assembly[] { System.Reflection.Assembly.GetExecutingAssembly() });

			string serviceFolder = HostingEnvironment.MapPath("~/RegisteredServices");
			// Make sure the folder exists before the watch is enabled on it.
			if (!Directory.Exists(serviceFolder))
				Directory.CreateDirectory(serviceFolder);
			FileSystemWatcherUtility.EnableServiceWatch(serviceFolder);
		}
    }
}
