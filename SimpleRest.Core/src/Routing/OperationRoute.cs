namespace SimpleRest.Core.Routing {
  using System.Reflection;
  using System;
  using System.Web.Routing;

  /// <summary>
  /// Describes one operation route, with the route prefix and HTTP method taken from the method's
  /// IWebInvokeAttribute.
  /// </summary>
  public class OperationRoute {
    public readonly Type ServiceType;
    public readonly Configuration Configuration;
    public readonly MethodInfo TargetMethod;
    public readonly string RouteUri;
    public readonly string HttpMethod;
    internal Route _route;
    public OperationRoute(MethodInfo targetMethod, Configuration configuration) {
      if(targetMethod == null) throw new Exception("Unable to register service operation for null service type.");
      ServiceType = targetMethod.ReflectedType;
      RouteUri = RouteUtility.GetRoutePrefix(ServiceType, targetMethod);
      Configuration = configuration;
      HttpMethod = RouteUtility.GetHttpMethod(targetMethod);
      TargetMethod = targetMethod;
    }

    /// <summary>
    /// The Route is created on first access and kept, so it and its handler are built only once per
    /// operation. It matches only the operation's HTTP method, so operations of other verbs whose
    /// URLs have the same shape (products/{id}, products/{something}) keep their own routes.
    /// </summary>
    internal Route Route {
      get {
        if(_route == null) {
          var prefix = RouteUtility.GetRoutePrefix(ServiceType, TargetMethod);
          _route = new Route(
            prefix,
            null,
            new RouteValueDictionary { { "httpMethod", new HttpMethodConstraint(HttpMethod) } },
            new Handlers.RouteHandler(prefix)
          );
        }
        return _route;
      }
    }
  }
}
