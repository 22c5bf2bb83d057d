namespace DortaVel.SimpleRest.Core.Routing {
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Web;
  using System.Web.Routing;

  using System.Reflection;
  using System.Security.Cryptography;

  /// <summary>
  /// Static registry of service and operation routes, plus caches of operations per method and per
  /// service type and of reusable service instances.
  /// </summary>
  public static class RouteUtility {

    #region : Events :

    /// <summary>
    /// Occurs when a service route is registered.
    /// </summary>
    public static event ServiceRouteRegisteredHandler ServiceRouteRegistered;
    /// <summary>
    /// Occurs when an operation route is registered.
    /// </summary>
    public static event OperationRouteRegisteredHandler OperationRouteRegistered;

    #endregion : Events :

    #region : Properties :

    /// <summary>
    /// All registered service routes are added here.
    /// </summary>
    private static readonly List<ServiceRoute> RegisteredServices;
    /// <summary>
    /// All registered operation routes are added here.
    /// </summary>
    private static readonly List<OperationRoute> RegisteredOperations;

    /// <summary>
    /// Holds the list of operations found on each service type.
    /// </summary>
    private static readonly Dictionary<Type, List<Operation>> ServiceOperations;
    /// <summary>
    /// Many services are stateless, but some need to hold a reference or never lose their state, we'll store these instances in this dictionary.
    /// </summary>
    private static readonly Dictionary<Type, object> ServiceInstances;
    #endregion : Properties :

    #region : Fields :
    private static readonly object _serviceLock;
    private static readonly object _operationLock;
    /// <summary>
    /// Guards the operation and instance caches, which concurrent requests fill on first use.
    /// </summary>
    private static readonly object _cacheLock;

    /// <summary>
    /// Holds a list of all methods with their associated Operation object.
    /// </summary>
    private static Dictionary<MethodInfo, Operation> MethodOperations;
    #endregion : Fields :

    #region : Constructors :
    /// <summary>
    /// The registered lists are filled only through the events wired here, so raising an event
    /// before these handlers are attached would record nothing.
    /// </summary>
    static RouteUtility() {
      _serviceLock = new object();
      _operationLock = new object();
      _cacheLock = new object();

      RegisteredServices = new List<ServiceRoute>();
      RegisteredOperations = new List<OperationRoute>();

      ServiceRouteRegistered += RouteUtil_ServiceRouteRegistered;
      OperationRouteRegistered += RouteUtil_OperationRouteRegistered;

      MethodOperations = new Dictionary<MethodInfo, Operation>();
      ServiceOperations = new Dictionary<Type, List<Operation>>();
      ServiceInstances = new Dictionary<Type, object>();
    }

    private static void RouteUtil_OperationRouteRegistered(OperationRoute route) {
      lock (_operationLock) {
        RegisteredOperations.Add(route);
      }
    }

    private static void RouteUtil_ServiceRouteRegistered(ServiceRoute route) {
      lock (_serviceLock) {
        RegisteredServices.Add(route);
      }
    }

    /// <summary>
    /// The event always has the handler attached in the static constructor, so Invoke never sees a
    /// null delegate here.
    /// </summary>
    internal static void raiseServiceRouteRegistration(ServiceRoute route) {
      ServiceRouteRegistered.Invoke(route);
    }
    internal static void raiseOperationRouteRegistration(OperationRoute route) {
      OperationRouteRegistered.Invoke(route);
    }

    #endregion : Constructors :

    #region : Methods :

    /// <summary>
    /// Determines if the route uri has already been registered either by a service or an operation.
    /// </summary>
    /// <param name="routeUri">The route root from uri string.</param>
    /// <returns>True if a match is found, otherwise false</returns>
    public static bool IsRouteRegistered(string routeUri) {
      // A route counts as taken when its Url text matches exactly, so "a/b" and "a/b/" are treated
      // as different routes.
      var services = RegisteredServices.Where(d => d.Route.Url == routeUri);
      if(services != null && services.Count() > 0) return true;
      
      var operations = RegisteredOperations.Where(d => d.Route.Url == routeUri);
      if(operations != null && operations.Count() > 0) return true;
      
      return false;
    }

    /// <summary>
    /// Gets a list of all registered services.
    /// </summary>
    /// <returns></returns>
    public static List<ServiceRoute> GetRegisteredServices() {
      // Returns the live list rather than a copy, so callers see later registrations and can
      // change the registry.
      return RegisteredServices;
    }

    /// <summary>
    /// gets a lost of all registered operation routes.
    /// </summary>
    /// <returns></returns>
    public static List<OperationRoute> GetRegisteredOperations() {
      return RegisteredOperations;
    }

    /// <summary>
    /// Obtains route prefix from the type attribute,
    /// if no attribute is found then an exception is thrown.
    /// </summary>
    /// <param name="type">Service associated with route.</param>
    /// <returns>Service route, as it would appear in the url.</returns>
    public static string GetRoutePrefix(Type type) {
      if( type == null ) throw new Exception("Unable to obtain route prefix for null type.");
      foreach(var attr in type.GetCustomAttributes(false)) {
        if(attr is ServiceAttribute) {
          // Trailing slashes are removed so prefixes can be joined with a single "/", e.g.
          // "api/v1/" becomes "api/v1".
          return (attr as ServiceAttribute).GetVersionServiceRoot().TrimEnd(new []{'/','\\'});
        }
      }
      throw new Exception("Route prefix could not be determined.");
    }

    /// <summary>
    /// Gets the route prefix for a service with the specified uri template.
    /// </summary>
    /// <param name="type"></param>
    /// <param name="uriTemplate"></param>
    /// <returns></returns>
    public static string GetRoutePrefix(Type type, string uriTemplate) {
      // Only the path part before "?" takes part in the route, e.g. "items/{id}?sort={s}" gives
      // prefix + "/items/{id}".
      string[] split = (uriTemplate ?? "").Split(new[] { '?' });
      if(split.Length > 0)
        uriTemplate = split[0];
      return GetRoutePrefix(type) + "/" + uriTemplate.Trim(new[] { '/', '\\' });
    }


    /// <summary>
    /// Obtains route prefix from the method attribute,
    /// if no attribute is found then an exception is thrown.
    /// </summary>
    /// <param name="type">Service associated with route.</param>
    /// <returns>Service route, as it would appear in the url.</returns>
    public static string GetRoutePrefix(Type type, MethodInfo method) {
      foreach(var attr in method.GetCustomAttributes(false)) {
        if(attr is IWebInvokeAttribute) return GetRoutePrefix(type, (attr as IWebInvokeAttribute).UriTemplate);
      }
      throw new Exception("Route prefix could not be determined.");
    }

    /// <summary>
    /// Returns an empty string when the method carries no IWebInvokeAttribute.
    /// </summary>
    public static string GetHttpMethod(MethodInfo method) {
      foreach(var attr in method.GetCustomAttributes(false)) {
        if(attr is IWebInvokeAttribute) {
          return (attr as IWebInvokeAttribute).Method;
        }
      }
      return "";
    }

    internal static Operation GetOperation(MethodInfo method) {
      if(method == null) return null;
      var attributes = method.GetCustomAttributes(false);

      IWebInvokeAttribute attribute = null;

      foreach(var attr in attributes)
        if(attr is IWebInvokeAttribute) {
          attribute = attr as IWebInvokeAttribute;
          break;
        }

      if(attribute == null) return null; //not a valid operation

      // Operations are built once per method and cached; the lookup and the write below hold the
      // cache lock.
      lock(_cacheLock) {
        if(!MethodOperations.ContainsKey(method)) {
          var InputParameters = new List<OperationParameter>();
          foreach(var param in method.GetParameters()) {

            //determine if this param is required at uri, or will be put inside querystring
            var bIsOptional = false;
            var split = (attribute.UriTemplate ?? "").Split(new[] { '?' });
            var uriTemp = "";
            var queryTemp = "";
            if(split.Length > 0) uriTemp = split[0];
            if(split.Length > 1) queryTemp = split[1];

            // A parameter is required only when "{name}" appears in the path part of the template,
            // compared without case; query parameters and unlisted parameters are both optional.
            if(uriTemp.ToLower().Contains("{" + param.Name.ToLower() + "}"))
              bIsOptional = false;
            else if(queryTemp.ToLower().Contains("{" + param.Name.ToLower() + "}"))
              bIsOptional = true;
            else 
              bIsOptional = true;
          
            var inputParam = new OperationParameter(param.ParameterType, param.Name, bIsOptional);
            InputParameters.Add(inputParam);
          }
          var operation = new Operation(method.Name, method.ReturnType, attribute.UriTemplate, InputParameters);
          MethodOperations[method] = operation;
        }

        return MethodOperations[method];
      }
    }

    /// <summary>
    /// Cached per service type; only public methods with an IWebInvokeAttribute become operations.
    /// </summary>
    internal static List<Operation> GetOperations(Type service) {
      lock(_cacheLock) {
        if(!ServiceOperations.ContainsKey(service)) {
          var operations = new List<Operation>();
          foreach(var method in service.GetMethods()) {
            foreach(var attribute in method.GetCustomAttributes(false))
              if(attribute is IWebInvokeAttribute) {
                operations.Add(GetOperation(method));
                break;
              }
          }
          ServiceOperations.Add(service, operations);
        }
        return ServiceOperations[service];
      }
    }


    internal static object CreateInstance(Type service, CreateInstanceHandler createInstanceHandler) {
      // A cached instance is returned when present; otherwise a new one is made and kept only when
      // the type derives from ServiceExtension and is marked reusable.
      lock(_cacheLock) {
        if(!ServiceInstances.ContainsKey(service)) {

          var instance = createInstanceHandler(service);

          if(service.IsServiceExtension())
            if((instance as ServiceExtension)._isReusable) {
              ServiceInstances.Add(service, instance);
            }
          return instance;
        } else return ServiceInstances[service];
      }
    }

    /// <summary>
    /// Types are compared by FullName walking up the base types, so the type itself is not counted,
    /// only its ancestors.
    /// </summary>
    internal static bool IsServiceExtension(this Type service) {
      for(Type type = service.BaseType; type != null; type = type.BaseType) {
        if(type.FullName == typeof(ServiceExtension).FullName) return true;
      }
      return false;
    }

    /// <summary>
    /// Takes a route and uri parameter as well as the service type and searches for a matching operation method.
    /// </summary>
    /// <param name="service">The service type to search.</param>
    /// <param name="route">The route value from the context.</param>
    /// <param name="uri">The uri value from the context.</param>
    /// <returns></returns>
    public static MethodInfo GetOperationMethod(Type service, string route, string uri) {
      if(service == null) throw new Exception("Unable to determine operation from null service type.");
      if(string.IsNullOrEmpty(route)) throw new Exception("Unable to determine operation from empty route value.");
      if(string.IsNullOrEmpty(uri)) throw new Exception("Unable to determine operation from empty uri value.");

      //first fetch the versioned service attribute of the service type
      ServiceAttribute versionedService = null;
      var serviceAttributes = service.GetCustomAttributes(true);
      foreach(var attr in serviceAttributes) {
        if(attr is ServiceAttribute) {
          versionedService = attr as ServiceAttribute;
          break;
        }
      }
      if(versionedService == null) throw new Exception("Unable to determine operation from type which is not indicated as a valid service.");

      //build routes to be used for comparison
      string _route = route.Split(new []{'?'})[0].Trim(new []{'/', '\\', ' '}).Replace("\\", "/");
      string serviceRoot = versionedService.GetVersionServiceRoot().Trim(new[] { '/', '\\', ' ' }).Replace("\\", "/");

      //look for match
      foreach(MethodInfo method in service.GetMethods()) {

        IWebInvokeAttribute webInvoke = null;
        var methodAttributes = method.GetCustomAttributes(true);
        foreach(var attr in methodAttributes) {
          if(attr is IWebInvokeAttribute) {
            webInvoke = attr as IWebInvokeAttribute;
            break;
          }
        }

        if(webInvoke != null) {
          string templatePath = ((webInvoke.UriTemplate ?? "").Split(new []{ '?' })[0]).Trim(new[] { '/', '\\', ' ' }).Replace("\\", "/");
          // An empty template matches the service root itself; otherwise root + "/" + template,
          // e.g. "api/v1" and "items/{id}" give "api/v1/items/{id}". Both sides are lowercased,
          // so the comparison ignores case.
          string combined = ((string.IsNullOrEmpty(templatePath) ? serviceRoot : serviceRoot + "/") + templatePath).ToLower();
          //if the request route maatches the combined service and operation route pattern
          if(_route.ToLower().Equals(combined))
            return method;
        }
      }

      // The first matching public method wins; null means no operation fits.
      return null; //unable to find operation
    }
    #endregion : Methods :

    #region : Extension Methods :

    public static void Add(this RouteCollection collection, ServiceRoute route) {
      AddRoute(collection, route);
    }
    public static void AddRoute(RouteCollection collection, ServiceRoute route) {
      // Registration is refused when the service URL, trailing slashes removed, is already in use,
      // so a service cannot be added twice.
      if(IsRouteRegistered(route.RouteUri.TrimEnd(new[] { '/', '\\' }))) throw new Exceptions.RouteExistsException("Service has already been registered.");
      collection.Add(route.Route);
      // Operation routes are added before the service is recorded as registered.
      route.RegisterOperations(collection);
      raiseServiceRouteRegistration(route);
    }

    #endregion : Extension Methods :
  }
}
