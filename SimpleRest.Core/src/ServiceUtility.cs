using System;
using System.Reflection;
using System.Resources;
namespace SimpleRest.Core
{
    public static class ServiceUtility
    {
        /// <summary>
        /// Evaluates whether or not a type is a valid rest service
        /// </summary>
        /// <param name="serviceType"></param>
        /// <returns></returns>
        public static bool IsValidService(this Type serviceType)
        {
            // Null and non-class types such as interfaces and structs are never services.
            if (serviceType == null || !serviceType.IsClass)
                return false;

            foreach (var attrib in serviceType.GetCustomAttributes(true))
            {
                if (attrib is ServiceAttribute)
                    return true;
            }
            return false;
        }
    }
    /// <summary>
    /// Initialize receives the event args used to name services, assemblies to scan and their
    /// configuration.
    /// </summary>
    public interface IRestBootstrapper
    {
        /// <summary>
        /// Executed first during applications life cycle.  No rest services registered should be called at this time.
        /// </summary>
        void PreInitialize();
        /// <summary>
        /// Registers all services at this point in the lifecycle of applications execution
        /// </summary>
        void Initialize(object obj, ApplicationExecutionEventArgs e);
        /// <summary>
        /// Fired after all services are registered.
        /// </summary>
        void PostInitialize();
    }
}
namespace SimpleRest.Core.Routing
{
    /// <summary>
    /// Raised once a request body is resolved, with the target service and operation.
    /// </summary>
    public delegate void HttpRequestBodyResolvedEventHandler(Type service, Operation operation, object body);
}
