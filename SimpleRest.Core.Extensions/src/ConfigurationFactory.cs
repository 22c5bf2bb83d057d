/*
 * Builds the default ExtendedConfiguration and, through RouteUtility events, adds extended
 * features to each service that uses one. When a service route registers with description enabled,
 * a description route is put ahead of all routes. Each operation route can add schema and sample
 * routes the same way. Each resolved request body is validated by data annotations when its
 * service's configuration asks for it. Every feature is keyed on ExtendedConfiguration flags, so
 * plain Configuration instances get none.
 */
using SimpleRest.Core.Extensions.Media;
using SimpleRest.Core.Routing;
using System.Linq;
using System.Text.RegularExpressions;
namespace SimpleRest.Core.Extensions
{
    public static class ConfigurationFactory
    {
        static ConfigurationFactory()
        {
            // The hooks are attached when this class is first used, for instance by
            // CreateConfiguration; routes registered before then get none of these extras.
            RouteUtility.OperationRouteRegistered += RouteUtility_OperationRouteRegistered;
            RouteUtility.ServiceRouteRegistered += RouteUtility_ServiceRouteRegistered;
            RouteUtility.HttpRequestBodyResolved += RouteUtility_HttpRequestBodyResolved;
        }

        private static void RouteUtility_HttpRequestBodyResolved(System.Type service, Operation operation, object body)
        {
            if (body != null)
            {
                // Finds the service's configuration by matching type full names against the
                // registered services.
                var configuration = RouteUtility.GetRegisteredServices().FirstOrDefault(d => d.ServiceType.FullName == service.FullName).Configuration;
                if (configuration != null && configuration is ExtendedConfiguration && (configuration as ExtendedConfiguration).IsDataAnnotationValidationEnabled)
                {
                    try
                    {
                        // A ValidationException raised here is rethrown as the web exception
                        // below; other exceptions pass through unchanged.
                        ValidationUtility.RecursiveValidation(body);
                    }
                    catch (System.ComponentModel.DataAnnotations.ValidationException x)
                    {
                        // Reported to the caller as 412 with error code 1500.1.
                        throw new Exceptions.DataAnnotationValidationException(x.Message, x);
                    }
                }
            }
        }

        private static void RouteUtility_ServiceRouteRegistered(ServiceRoute route)
        {
            if (route.Configuration is ExtendedConfiguration && (route.Configuration as ExtendedConfiguration).IsAutoServiceDescriptionEnabled)
            {
                var pipeline = new Pipeline(route.ServiceType);
                // Looks up the plain route already holding this service URI, with slashes ignored,
                // so the description route can refer to it; it is null when none matches.
                var uriRoute = RouteUtility.Routes.FirstOrDefault(d => d is System.Web.Routing.Route && (d as System.Web.Routing.Route).Url.Trim('/') == route.RouteUri.Trim('/')) as System.Web.Routing.Route;
                var routeInstance = new Routes.DescriptionRoute(pipeline, route.Configuration, route.RouteUri, uriRoute);
                // Inserting at index 0 makes the new route tried before every existing one.
                RouteUtility.Routes.Insert(0, routeInstance);
            }
        }

        private static void RouteUtility_OperationRouteRegistered(OperationRoute operation, System.Web.Routing.Route route)
        {
            if (operation.Configuration is ExtendedConfiguration)
            {
                if ((operation.Configuration as ExtendedConfiguration).IsAutoXsdRoutingEnabled)
                {
                    // Skips the schema route when one for this URI already exists, so operations
                    // sharing a URI (or one of the same shape) add it once. Example: "orders/" gives "orders.XSD".
                    var uriRoute = RouteUtility.Routes.FirstOrDefault(d => d is System.Web.Routing.Route && IsSameUrl((d as System.Web.Routing.Route).Url.Trim('/'), operation.RouteUri.TrimEnd('/') + ".XSD"));
                    if (uriRoute == null)
                    {
                        // Hands the operation's return type to the route, along with the Web route
                        // just registered.
                        var xsdRoute = new Routes.XsdRoute(new Pipeline(operation.ServiceType), operation.Configuration, operation.RouteUri, route, operation.TargetMethod.ReturnType);
                        RouteUtility.Routes.Insert(0, xsdRoute);
                    }
                }
                if ((operation.Configuration as ExtendedConfiguration).IsSampleResponseEnabled)
                {
                    // Same check as the schema route, on the ".SAMPLE" suffix: "orders/{id}" gives
                    // "orders/{id}.SAMPLE".
                    var uriRoute = RouteUtility.Routes.FirstOrDefault(d => d is System.Web.Routing.Route && IsSameUrl((d as System.Web.Routing.Route).Url.Trim('/'), operation.RouteUri.TrimEnd('/') + ".SAMPLE"));
                    if (uriRoute == null)
                    {
                        var sampleResponseRoute = new Routes.SampleResponseRoute(new Pipeline(operation.ServiceType), operation.Configuration, operation.RouteUri, route, operation.TargetMethod.ReturnType);
                        RouteUtility.Routes.Insert(0, sampleResponseRoute);
                    }
                }
            }
        }

        /// <summary>
        /// Route URLs that differ only in their parameter names match the same requests, so
        /// "orders/{id}.XSD" and "orders/{key}.XSD" count as one.
        /// </summary>
        private static bool IsSameUrl(string url, string otherUrl)
        {
            // Every brace group becomes "{}", so "a/{id}.XSD" becomes "a/{}.XSD". The rest of the
            // URL is compared case-sensitively.
            return Regex.Replace(url, "{[^}]*}", "{}") == Regex.Replace(otherUrl, "{[^}]*}", "{}");
        }

        /// <summary>
        /// Every feature is on unless turned off. The correlation flag both adds a
        /// CorrelationMessageHandler and is recorded on the configuration.
        /// </summary>
        public static ExtendedConfiguration CreateConfiguration(bool isXsdDescriptionEnabled = true, bool isCorrelationHandlerEnabled = true, bool isAutoServiceDescriptionEnabled = true, bool isDataAnnotationValidationEnabled = true, bool isSampleResponseEnabled = true)
        {
            var configuration = new ExtendedConfiguration();
            if (isCorrelationHandlerEnabled)
            {
                // The handler is added only here; changing IsCorrelationHandlerEnabled later
                // neither adds nor removes it.
                configuration.MessageHandlers.Add(new Handlers.CorrelationMessageHandler());
            }
            configuration.IsAutoXsdRoutingEnabled = isXsdDescriptionEnabled;
            configuration.IsCorrelationHandlerEnabled = isCorrelationHandlerEnabled;
            configuration.IsAutoServiceDescriptionEnabled = isAutoServiceDescriptionEnabled;
            configuration.IsDataAnnotationValidationEnabled = isDataAnnotationValidationEnabled;
            configuration.IsSampleResponseEnabled = isSampleResponseEnabled;
            return configuration;
        }
    }
}
