using SimpleRest.Core.Routing;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace SimpleRest.Core
{
	public class ApplicationExecutionEventArgs:EventArgs
	{
		/// <summary>
		/// Stays null until first read, so a default configuration is only built when nobody
		/// assigned one.
		/// </summary>
		Configuration _configuration = null;
		internal List<Assembly> Assembilies;
		public ApplicationExecutionEventArgs()
		{
		}
		/// <summary>
		/// Gets or sets the configuration to use for routing the service.
		/// </summary>
		public Configuration ScanAndRegisterConfiguration
		{
			get 
			{
				// Assigning null is allowed; the next read replaces it with a new default
				// configuration.
				if (_configuration == null)
					_configuration = new Configuration();
				return _configuration; 
			}
			set { _configuration = value; }
		}
		/// <summary>
		/// This enabled handler (disabled by default) will try to catch unhandled exceptions and report them in a simple to understand JSON format.
		/// </summary>
		public bool IsDefaultErrorHandlerEnabled { get; set; }
		/// <summary>
		/// This enables a URI/Bookmarking feature that allows custom debugging and / or telemetry per request.
		/// </summary>
		public bool IsCorrelationHandlerEnabled { get; set; }
		/// <summary>
		/// This allows the client to mock the HTTP method to a different method via custom header "X-HTTP-Method-Override".
		/// </summary>
		public bool IsHttpMethodOverrideHandlerEnabled { get; set; }

		/// <summary>
		/// Services to register by type, each with its configuration. Keyed by type, so
		/// registering the same type twice throws on Add and keeps one entry on indexer set.
		/// </summary>
		internal Dictionary<Type,Configuration> ServicesToRegister = new Dictionary<Type,Configuration>();

		public void ScanAndRegisterAssembilies(params Assembly[] assembilies)
		{
			// A null array leaves any earlier list untouched; a later call otherwise replaces it
			// rather than appending.
			if (assembilies != null)
				this.Assembilies = assembilies.ToList<Assembly>();
		}
	}
}
