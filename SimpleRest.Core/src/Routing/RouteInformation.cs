using System.Collections.Generic;

namespace SimpleRest.Core.Routing
{
	public class RouteInformation
	{
		public RouteInformation(string routeUrl)
		{
			RouteUrl = routeUrl;
		}

		/// <summary>
		/// Set only by the constructor, which accepts any value, null included.
		/// </summary>
		public string RouteUrl { get; private set; }
		/// <summary>
		/// Null until a caller assigns it, because the constructor never sets it.
		/// </summary>
		public IDictionary<string, object> RouteData { get; set; }
	}
}
