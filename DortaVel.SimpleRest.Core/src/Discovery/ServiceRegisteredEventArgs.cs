/*
 * Holds the details of one registered service: its root path, its full root path, version, route
 * and implementing type. All are set once by the constructor and are read-only after that.
 */
using DortaVel.SimpleRest.Core.Routing;
using System;

namespace DortaVel.SimpleRest.Core.Discovery
{
	public class ServiceRegisteredEventArgs:EventArgs
	{
		public readonly string RootPath;
		public readonly string FullRootPath;
		public readonly Version Version;
		public readonly ServiceRoute Route;
		public readonly Type Type;
		
		public ServiceRegisteredEventArgs(string rootPath, string fullRootPath, Version version, ServiceRoute route, Type type)
		{
			this.RootPath = rootPath;
			this.Version = version;
			this.Route = route;
			this.FullRootPath = fullRootPath;
			this.Type = type;

		}
		
	}
}
