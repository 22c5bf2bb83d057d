/*
 * HTTP handler built with a service type, a request context and a configuration. For every request
 * it writes the fixed text "Root Service" to the response.
 */
using System;
using System.Web.Routing;
using System.Web;

namespace DortaVel.SimpleRest.Core.Routing.Handlers
{
	public class ServiceHttpHandler : IHttpHandler
	{
		//fields
		private readonly RequestContext RequestContext;
		private readonly Type ServiceType;
		private readonly Configuration Configuration;

		//start ctor
		public ServiceHttpHandler(Type serviceType, RequestContext requestContext,Configuration configuration)
		{
			RequestContext = requestContext;
			ServiceType = serviceType;
			Configuration = configuration;
		}

		//ihttphandler properties / functions
		
		public bool IsReusable
		{
			// Returning false tells ASP.NET not to reuse this instance for another request.
			get { return false; }
		}
		public void ProcessRequest(HttpContext context)
		{
			context.Response.Write("Root Service");
		}
	}
}
