/*
 * Holds RouteUtility's events, shared fields and route matching. Subscribing to each custom event
 * swaps the delegate field with Interlocked.CompareExchange instead of a lock. Routes picks
 * ASP.NET's RouteTable or a private collection, and GetRouteData matches a bare url and verb
 * against it by wrapping them in minimal HttpContextBase and HttpRequestBase subclasses. The
 * registration lists read here are filled by the handlers the static constructor subscribes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web.Routing;
using System.Threading;
using SimpleRest.Core.Exceptions;
using System.Web.Compilation;
using System.Web;
using SimpleRest.Core;

namespace SimpleRest.Core.Routing
{
    public static partial class RouteUtility
    {
        #region Events
    
        /// <summary>
        /// Has no initializer; the static constructor subscribes the recording handler, and
        /// raiseServiceRouteRegistration invokes this field directly.
        /// </summary>
        private static ServiceRouteRegisteredHandler ServiceRouteRegisteredEvent;
        public static event ServiceRouteRegisteredHandler ServiceRouteRegistered
        {
            // Lock-free subscribe: combine the new handler with a snapshot and store the result
            // only if the field still holds that snapshot; if another thread changed it meanwhile,
            // CompareExchange returns the newer value and the loop retries with it, so no
            // concurrent subscription is lost.
            add
            {
                ServiceRouteRegisteredHandler handler = ServiceRouteRegisteredEvent;
                ServiceRouteRegisteredHandler tempHandler;
                do
                {
                    tempHandler = handler;
                    ServiceRouteRegisteredHandler newHandler = (ServiceRouteRegisteredHandler)Delegate.Combine(tempHandler, value);
                    handler = Interlocked.CompareExchange(ref ServiceRouteRegisteredEvent, newHandler, tempHandler);
                } while (handler != tempHandler);
            }
            // Same retry loop with Delegate.Remove; removing a handler that is not subscribed
            // leaves the list as it was.
            remove
            {
                ServiceRouteRegisteredHandler handler = ServiceRouteRegisteredEvent;
                ServiceRouteRegisteredHandler tempHandler;
                do
                {
                    tempHandler = handler;
                    ServiceRouteRegisteredHandler newHandler = (ServiceRouteRegisteredHandler)Delegate.Remove(tempHandler, value);
                    handler = Interlocked.CompareExchange(ref ServiceRouteRegisteredEvent, newHandler, tempHandler);
                } while (handler != tempHandler);
            }
        }

        private static OperationRouteRegisteredHandler OperationRouteRegisteredEvent;
        /// <summary>
        /// Same lock-free add and remove loop as ServiceRouteRegistered.
        /// </summary>
        public static event OperationRouteRegisteredHandler OperationRouteRegistered
        {
            add
            {
                OperationRouteRegisteredHandler handler = OperationRouteRegisteredEvent;
                OperationRouteRegisteredHandler tempHandler;
                do
                {
                    tempHandler = handler;
                    OperationRouteRegisteredHandler newHandler = (OperationRouteRegisteredHandler)Delegate.Combine(tempHandler, value);
                    handler = Interlocked.CompareExchange(ref OperationRouteRegisteredEvent, newHandler, tempHandler);
                } while (handler != tempHandler);
            }
            remove
            {
                OperationRouteRegisteredHandler handler = OperationRouteRegisteredEvent;
                OperationRouteRegisteredHandler tempHandler;
                do
                {
                    tempHandler = handler;
                    OperationRouteRegisteredHandler newHandler = (OperationRouteRegisteredHandler)Delegate.Remove(tempHandler, value);
                    handler = Interlocked.CompareExchange(ref OperationRouteRegisteredEvent, newHandler, tempHandler);
                } while (handler != tempHandler);
            }
        }

        /// <summary>
        /// Starts with an anonymous empty delegate that outside code cannot remove, so
        /// raiseIncomingRequest can invoke it with no subscribers.
        /// </summary>
        private static IncomingRequestEventHandler IncomingRequestEvent = new IncomingRequestEventHandler(delegate { });
        public static event IncomingRequestEventHandler IncomingRequest
        {
            add
            {
                IncomingRequestEventHandler handler = IncomingRequestEvent;
                IncomingRequestEventHandler tempHandler;
                do
                {
                    tempHandler = handler;
                    IncomingRequestEventHandler newHandler = (IncomingRequestEventHandler)Delegate.Combine(tempHandler, value);
                    handler = Interlocked.CompareExchange(ref IncomingRequestEvent, newHandler, tempHandler);
                } while (handler != tempHandler);
            }
            remove
            {
                IncomingRequestEventHandler handler = IncomingRequestEvent;
                IncomingRequestEventHandler tempHandler;
                do
                {
                    tempHandler = handler;
                    IncomingRequestEventHandler newHandler = (IncomingRequestEventHandler)Delegate.Remove(tempHandler, value);
                    handler = Interlocked.CompareExchange(ref IncomingRequestEvent, newHandler, tempHandler);
                } while (handler != tempHandler);
            }
        }

        /// <summary>
        /// Raised once an [HttpBody] parameter has been read from the request, before the
        /// operation runs. Starts with an empty handler so it can be raised without a null check.
        /// </summary>
        public static event HttpRequestBodyResolvedEventHandler HttpRequestBodyResolved = delegate { };

        #endregion

        #region Fields

        /// <summary>
        /// _serviceLock guards additions to RegisteredServices and _operationLock additions to
        /// RegisteredOperations.
        /// </summary>
        private static object _serviceLock;
        private static object _operationLock;
        /// <summary>
        /// Guards the MethodInfo and Type caches, which concurrent requests fill on first use.
        /// </summary>
        private static object _cacheLock;

        /// <summary>
        /// Filled only by the recording event handlers; GetRegisteredServices and
        /// GetRegisteredOperations return these same list objects.
        /// </summary>
        private static List<ServiceRoute> RegisteredServices;
        private static List<OperationRoute> RegisteredOperations;
        /// <summary>
        /// Caches keyed by MethodInfo and service Type, written only under _cacheLock.
        /// </summary>
        private static Dictionary<MethodInfo, Operation> m_methodToOperationMap;
        private static Dictionary<Type, List<Operation>> m_typeToOpCollectionMap;
        private static Dictionary<Type, object> m_typeToInstancesMap;

        #endregion

        #region Properties

        private static Dictionary<MethodInfo, Operation> MethodOperations
        {
            get { return m_methodToOperationMap; }
            set { m_methodToOperationMap = value; }
        }

        private static Dictionary<Type, List<Operation>> ServiceOperations
        {
            get { return m_typeToOpCollectionMap; }
            set { m_typeToOpCollectionMap = value; }
        }

        private static Dictionary<Type, object> ServiceInstances
        {
            get { return m_typeToInstancesMap; }
            set { m_typeToInstancesMap = value; }
        }

        /// <summary>
        /// Used instead of RouteTable.Routes when native registration is off.
        /// </summary>
        private static readonly RouteCollection OwnRoutes = new RouteCollection();

        /// <summary>
        /// When true (the default) routes are registered with ASP.NET's RouteTable; otherwise they
        /// are kept in this utility's own collection and dispatched through GetRouteData.
        /// </summary>
        public static bool IsNativeRouteRegistrationEnabled { get; set; } = true;

        /// <summary>
        /// The collection that services are registered into.
        /// </summary>
        public static RouteCollection Routes
        {
            // Read on each access, so switching the flag after services are registered makes
            // Routes and GetRouteData look at the other collection, which lacks the routes added
            // earlier.
            get { return IsNativeRouteRegistrationEnabled ? RouteTable.Routes : OwnRoutes; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// True when a recorded service or operation route has exactly this Url text,
        /// case-sensitively; placeholders compare as written, so "api/v1/users/{id}" matches only
        /// itself.
        /// </summary>
        public static bool IsRouteRegistered(string routeUri)
        {
            var services = RegisteredServices.Where(d => d.Route.Url == routeUri);
            if (services != null && services.Count() > 0)
                return true;

            var operations = RegisteredOperations.Where(d => d.Route.Url == routeUri);
            if (operations != null && operations.Count() > 0)
                return true;

            return false;
        }

        /// <summary>
        /// Returns the live list rather than a copy; later registrations appear in it, and AddRoute
        /// uses it for its duplicate check.
        /// </summary>
        public static List<ServiceRoute> GetRegisteredServices()
        {
            return RegisteredServices; 
        }

        public static List<OperationRoute> GetRegisteredOperations()
        {
            return RegisteredOperations; 
        }

        /// <summary>
        /// Every registered service route at the root of the given service type, that type's own
        /// included.
        /// </summary>
        public static List<ServiceRoute> GetRegisteredServiceRoutes(Type serviceType)
        {
            // Throws when the type declares no ServiceAttribute; the trimmed prefix is compared to
            // each RouteUri by exact, case-sensitive equality.
            var root = GetRoutePrefix(serviceType);
            return RegisteredServices.Where(d => d.RouteUri == root).ToList();
        }

        /// <summary>
        /// Matches an application-relative url (no leading slash, no query) against Routes.
        /// Returns null when no route matches.
        /// </summary>
        public static RouteData GetRouteData(string url, string httpMethod)
        {
            // The wrapper turns "api/v1/users" into "~/api/v1/users"; routing strips the "~/" and
            // matches the rest against each route's Url, and verb constraints read the given
            // method.
            return Routes.GetRouteData(new UrlHttpContext(url, httpMethod));
        }

        /// <summary>
        /// The event starts with an empty delegate, so this call works with no subscribers.
        /// </summary>
        internal static void raiseHttpRequestBodyResolved(Type service, Operation operation, object body)
        {
            HttpRequestBodyResolved(service, operation, body);
        }

        /// <summary>
        /// Carries only what route matching reads: the path and the verb.
        /// </summary>
        private class UrlHttpContext : HttpContextBase
        {
            /// <summary>
            /// Members other than Request keep the HttpContextBase base implementation, which
            /// throws NotImplementedException if a route or constraint reads them.
            /// </summary>
            private readonly HttpRequestBase _request;

            public UrlHttpContext(string url, string httpMethod)
            {
                _request = new UrlHttpRequest(url, httpMethod);
            }

            public override HttpRequestBase Request
            {
                get { return _request; }
            }
        }

        /// <summary>
        /// Supplies only the three request members routing reads; PathInfo is empty so nothing
        /// follows the path, and the other HttpRequestBase members throw NotImplementedException.
        /// </summary>
        private class UrlHttpRequest : HttpRequestBase
        {
            private readonly string _url;
            private readonly string _httpMethod;

            public UrlHttpRequest(string url, string httpMethod)
            {
                _url = url;
                _httpMethod = httpMethod;
            }

            public override string AppRelativeCurrentExecutionFilePath
            {
                // With no leading slash, "api/v1" gives "~/api/v1"; a leading slash would give
                // "~//api/v1".
                get { return "~/" + _url; }
            }

            public override string PathInfo
            {
                get { return ""; }
            }

            public override string HttpMethod
            {
                get { return _httpMethod; }
            }
        }

        #endregion
    }
}
