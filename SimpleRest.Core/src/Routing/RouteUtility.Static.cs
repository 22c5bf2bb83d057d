/*
 * Turns classes marked with ServiceAttribute, and their methods that carry an IWebInvokeAttribute,
 * into routes, Operation descriptors and service instances. The static constructor creates the
 * locks, registration lists and caches, and subscribes two private handlers to the registration
 * events, so raising an event is what records a ServiceRoute or OperationRoute. AddRoute puts a
 * service on a RouteCollection, lets it register its operations, then raises the service event.
 * Operation lists, per-method Operation objects and reusable instances are cached per Type or
 * MethodInfo under _cacheLock, and nothing here removes them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web.Routing;
using SimpleRest.Core.Exceptions;
using System.Web.Compilation;
using System.Web;
using SimpleRest.Core;

namespace SimpleRest.Core.Routing
{
    public static partial class RouteUtility
    {
        #region Constructor

        /// <summary>
        /// Runs before any member of the type is used, so the lists and caches exist before the
        /// first registration or lookup; the two registration event fields have no initializer, and
        /// these subscriptions are what give them handlers.
        /// </summary>
        static RouteUtility()
        {
            _serviceLock = new object();
            _operationLock = new object();
            _cacheLock = new object();

            RegisteredServices = new List<ServiceRoute>();
            RegisteredOperations = new List<OperationRoute>();

            ServiceRouteRegistered += new ServiceRouteRegisteredHandler(RouteUtil_ServiceRouteRegistered);
            OperationRouteRegistered += new OperationRouteRegisteredHandler(RouteUtil_OperationRouteRegistered);

            MethodOperations = new Dictionary<MethodInfo, Operation>();
            ServiceOperations = new Dictionary<Type, List<Operation>>();
            ServiceInstances = new Dictionary<Type, object>();
        }

        #endregion

        #region Private Helper Methods

        /// <summary>
        /// Keeps only the OperationRoute and drops the Route argument; IsRouteRegistered and
        /// GetRegisteredOperations read what is added here.
        /// </summary>
        private static void RouteUtil_OperationRouteRegistered(OperationRoute operation, Route route)
        {
            lock (_operationLock)
            {
                RegisteredOperations.Add(operation);
            }
        }

        private static void RouteUtil_ServiceRouteRegistered(ServiceRoute route)
        {
            lock (_serviceLock)
            {
                RegisteredServices.Add(route);
            }
        }

        /// <summary>
        /// Invokes the delegate field directly; its invocation list holds
        /// RouteUtil_ServiceRouteRegistered from the static constructor plus any outside
        /// subscribers, so each raise appends the route to RegisteredServices.
        /// </summary>
        internal static void raiseServiceRouteRegistration(ServiceRoute route)
        {
            ServiceRouteRegisteredEvent(route);
        }

        internal static void raiseOperationRouteRegistration(OperationRoute operation, Route route)
        {
            OperationRouteRegisteredEvent(operation, route);
        }

        internal static void raiseIncomingRequest(RequestContext context, IHttpRequestMessage request)
        {
            IncomingRequestEvent(new IncomingHttpRequestEventArgs(context, request));
        }

        /// <summary>
        /// Reads only attributes declared on the type itself (inherit false) and uses the first
        /// ServiceAttribute, trimming trailing slashes and backslashes: a versioned root of
        /// "api/v1/" yields "api/v1". Throws for a null type or one without a ServiceAttribute.
        /// </summary>
        public static string GetRoutePrefix(Type type)
        {
            if (type == null)
                throw new Exception("Unable to obtain route prefix for null type.");

            foreach (var attr in type.GetCustomAttributes(false))
            {
                if (attr is ServiceAttribute)
                {
                    return (attr as ServiceAttribute).GetVersionServiceRoot().TrimEnd(new char[] { '/', '\\' });
                }
            }

            throw new Exception("Route prefix could not be determined.");
        }

        /// <summary>
        /// Drops any query part, trims slashes at both ends and joins with one slash: prefix
        /// "api/v1" and template "/users/{id}?sort={sort}" give "api/v1/users/{id}". A null or
        /// empty template yields the prefix plus a trailing slash, "api/v1/".
        /// </summary>
        public static string GetRoutePrefix(Type type, string uriTemplate)
        {
            if (uriTemplate == null)
                uriTemplate = "";

            // Strip everything after ? if a template was passed
            string[] uriElements = uriTemplate.Split(new char[] { '?' });

            if (uriElements.Length > 0)
                uriTemplate = uriElements[0];

            return GetRoutePrefix(type) + "/" + uriTemplate.Trim(new char[] { '/', '\\' });

        }

        /// <summary>
        /// Uses the template of the first IWebInvokeAttribute on the method, then the rules above;
        /// throws when the method has none.
        /// </summary>
        public static string GetRoutePrefix(Type type, MethodInfo method)
        {
            foreach (var attr in method.GetCustomAttributes(false))
            {
                if (attr is IWebInvokeAttribute)
                    return GetRoutePrefix(type, (attr as IWebInvokeAttribute).UriTemplate);
            }

            throw new Exception("Route prefix could not be determined.");
        }

        /// <summary>
        /// Unlike GetRoutePrefix, returns the raw template with its query part kept and no prefix;
        /// a null template becomes the empty string.
        /// </summary>
        public static string GetRouteUri(MethodInfo method)
        {
            foreach (var attr in method.GetCustomAttributes(false))
            {
                if (attr is IWebInvokeAttribute)
                {
                    string uriTemplate = (attr as IWebInvokeAttribute).UriTemplate;
                    return uriTemplate == null ? "" : uriTemplate;
                }
            }

            throw new Exception("Route Uri could not be determined.");
        }

        /// <summary>
        /// Returns the verb of the first IWebInvokeAttribute, such as "OPTIONS" for
        /// WebOptionsAttribute, or the empty string instead of throwing when there is none.
        /// </summary>
        public static string GetHttpMethod(MethodInfo method)
        {
            foreach (var attr in method.GetCustomAttributes(false))
            {
                if (attr is IWebInvokeAttribute)
                {
                    return (attr as IWebInvokeAttribute).Method;
                }
            }

            return "";
        }

        /// <summary>
        /// Returns null for a null method or one without IWebInvokeAttribute. Otherwise builds the
        /// Operation once per MethodInfo; since the cache key is the method alone, a later call
        /// with a different routeUriBase gets the first Operation back.
        /// </summary>
        internal static Operation GetOperation(string routeUriBase, MethodInfo method)
        {
            if (method == null)
                return null;

            var attrs = method.GetCustomAttributes(false);
            IWebInvokeAttribute invoke = null;

            foreach (var attr in attrs)
            {
                if (attr is IWebInvokeAttribute)
                {
                    invoke = attr as IWebInvokeAttribute;
                    break;
                }
            }

            if (invoke == null)
                return null;

            // Check, build and store all happen under _cacheLock, so two requests racing on the
            // same method build one Operation and share it.
            lock (_cacheLock)
            {
                if (!MethodOperations.ContainsKey(method))
                {
                    List<OperationParameter> parameters = new List<OperationParameter>();
                    foreach (var prm in method.GetParameters())
                    {
                        bool queryString = false;

                        // Split out the route and querystring
                        string[] routeComponents = (invoke.UriTemplate ?? "").Split(new char[] { '?' });
                        string routeUri = "";
                        string routeQuery = "";

                        if (routeComponents.Length > 0)
                            routeUri = routeComponents[0];

                        if (routeComponents.Length > 1)
                            routeQuery = routeComponents[1];

                        // A parameter is a path parameter only when {name} appears before the '?',
                        // compared case-insensitively; every other one, named in the query part or
                        // nowhere, is flagged as query string. For "users/{id}?sort={sort}", id is
                        // a path parameter, while sort and a parameter named in neither part are
                        // query parameters.
                        if (routeUri.ToLower().Contains("{" + prm.Name.ToLower() + "}"))
                            queryString = false;
                        else if (routeQuery.ToLower().Contains("{" + prm.Name.ToLower() + "}"))
                            queryString = true;
                        else
                            queryString = true;

                        OperationParameter param = new OperationParameter(prm.ParameterType, prm.Name, queryString);

                        parameters.Add(param);
                    }

                    // The stored template is routeUriBase, a slash and the raw template with its
                    // query part: "api/v1" and "users/{id}?sort={sort}" give
                    // "api/v1/users/{id}?sort={sort}"; a null template leaves "api/v1/".
                    Operation op = new Operation(method.Name, method.ReturnType, routeUriBase + "/" + invoke.UriTemplate, method, invoke.Method, parameters);

                    MethodOperations[method] = op;
                }

                return MethodOperations[method];
            }
        }

        /// <summary>
        /// Collects, once per type, an Operation for each public method with an
        /// IWebInvokeAttribute, in reflection order; callers all receive the same cached list
        /// object.
        /// </summary>
        public static List<Operation> GetOperations(Type service)
        {
            lock (_cacheLock)
            {
                if (!ServiceOperations.ContainsKey(service))
                {
                    List<Operation> operations = new List<Operation>();

                    foreach (var method in service.GetMethods())
                    {
                        foreach (var attr in method.GetCustomAttributes(false))
                        {
                            if (attr is IWebInvokeAttribute)
                            {
                                // GetOperation re-enters _cacheLock on the same thread, which
                                // Monitor locks allow. GetRoutePrefix throws for a type without
                                // ServiceAttribute before anything is stored, so such a type is
                                // rebuilt on each call.
                                operations.Add(GetOperation(GetRoutePrefix(service), method));
                                break;
                            }
                        }
                    }

                    ServiceOperations.Add(service, operations);
                }

                return ServiceOperations[service];
            }
        }

        /// <summary>
        /// Returns the cached instance if there is one, otherwise calls createInstanceHandler. The
        /// new instance is kept only when the type derives from ServiceBase and _isReusable is set;
        /// any other is recreated on every call. The handler runs inside _cacheLock, so creation is
        /// serialized across all types.
        /// </summary>
        internal static object CreateInstance(Type service, CreateInstanceHandler createInstanceHandler)
        {
            lock (_cacheLock)
            {
                if (!ServiceInstances.ContainsKey(service))
                {
                    var instance = createInstanceHandler(service);
                    if (service.IsServiceExtension())
                    {
                        if ((instance as ServiceBase)._isReusable)
                        {
                            ServiceInstances.Add(service, instance);
                        }
                    }

                    return instance;
                }
                else
                    return ServiceInstances[service];
            }
        }

        /// <summary>
        /// Starts at the parent type, so ServiceBase itself returns false, and compares by
        /// FullName, so a same-named class from another assembly also counts.
        /// </summary>
        internal static bool IsServiceExtension(this Type service)
        {
            Type baseType = service.BaseType;
            while (baseType != null)
            {
                if (baseType.FullName == typeof(ServiceBase).FullName)
                    return true;

                baseType = baseType.BaseType;
            }

            return false;
        }

        /// <summary>
        /// Finds the public method whose verb and template match a route pattern, or returns null.
        /// Unlike GetRoutePrefix, the ServiceAttribute lookup here includes inherited attributes.
        /// </summary>
        public static MethodInfo GetOperationMethod(Type service, string route, string uri, string requestHttpMethod)
        {
            if (service == null)
                throw new Exception("Unable to determine operation from null service type.");

            if (string.IsNullOrEmpty(route))
                throw new Exception("Unable to determine operation from empty route value.");

            if (string.IsNullOrEmpty(uri))
                throw new Exception("Unable to determine operation from empty uri value.");

            // Find the service attribute
            ServiceAttribute sa = null;
            foreach (var attr in service.GetCustomAttributes(true))
            {
                if (attr is ServiceAttribute)
                {
                    sa = attr as ServiceAttribute;
                    break;
                }
            }

            if (sa == null)
                throw new Exception("Unable to determine operation from type which is not indicated as a valid service.");

            // Route, root and template are normalized alike: query dropped, slashes, backslashes
            // and spaces trimmed at both ends, inner backslashes turned into slashes. Root
            // "/api/v1/" becomes "api/v1" and route "api/v1/users/" becomes "api/v1/users".
            string routecleaned = route.Split(new char[] { '?' })[0].Trim(new char[] { '/', '\\', ' ' }).Replace("\\", "/");
            string rootcleaned = sa.GetVersionServiceRoot().Trim(new char[] { '/', '\\', ' ' }).Replace("\\", "/");

            foreach (MethodInfo method in service.GetMethods())
            {
                IWebInvokeAttribute invoke = null;

                foreach (var attr in method.GetCustomAttributes(true))
                {
                    if (attr is IWebInvokeAttribute)
                    {
                        invoke = attr as IWebInvokeAttribute;
                        break;
                    }
                }

                if (invoke != null)
                {
                    string uricleaned = (invoke.UriTemplate != null ? invoke.UriTemplate.Split(new char[]{'?'})[0].Trim(new char[] { '/', '\\', ' ' }).Replace("\\", "/") : "");

                    // Verbs compare case-insensitively; requestHttpMethod must be non-null for
                    // ToLower.
                    if (invoke.Method.ToLower() == requestHttpMethod.ToLower())
                    {
                        // An empty template matches the bare root; otherwise root, '/', template.
                        // Equality is case-insensitive but literal, so template "users/{id}"
                        // matches route "api/v1/users/{id}" but not "api/v1/users/5". The first
                        // match in GetMethods order wins.
                        if (routecleaned.ToLower().Equals(((string.IsNullOrEmpty(uricleaned) ? rootcleaned : rootcleaned + "/") + uricleaned).ToLower()))
                        {
                            return method;
                        }
                    }
                }
            }

            return null;
        }

        #endregion

        #region Extended Route Registration

        public static void Add(this RouteCollection collection, ServiceRoute route)
        {
            AddRoute(collection, route);
        }

        /// <summary>
        /// Throws RouteExistsException when a ServiceRoute for the same ServiceType is recorded.
        /// The raise comes last and is what appends to RegisteredServices, so the check sees only
        /// services whose route and operations were added without throwing.
        /// </summary>
        public static void AddRoute(RouteCollection collection, ServiceRoute route)
        {
            // Several service classes may share one root, but a class is registered once.
            if (GetRegisteredServices().Any(d => d.ServiceType == route.ServiceType))
                throw new RouteExistsException("Service has already been registered.");

            collection.Add(route.Route);
            route.RegisterOperations(collection);

            raiseServiceRouteRegistration(route);
        }

        #endregion
    }
}
