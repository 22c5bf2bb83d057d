/*
 * Runs one call of a service operation from start to finish. ExecuteOperation finds the Operation
 * for the method and creates the service instance. It then runs the message handlers and binds
 * each parameter through GetArguments, which uses ReadBody, GetQueryValues and ConvertValue. After
 * that it invokes the method and turns the result, or the exception, into a single
 * HttpResponseMessage. The response callbacks from the message handlers are collected into one
 * list that is filled in place. That list runs in the finally block, so the callbacks gathered
 * before a failure still see the response that is finally written.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Web;
using SimpleRest.Core.Exceptions;
using SimpleRest.Core.Routing;

namespace SimpleRest.Core
{
    /// <summary>
    /// Executes the operations of one service type: message handlers, parameter binding, the call
    /// itself, error mapping and response handlers.
    /// </summary>
    public class Pipeline
    {
        public Pipeline(Type serviceType)
        {
            ServiceType = serviceType;
        }

        public Type ServiceType { get; private set; }

        /// <summary>
        /// Runs every configured message handler in order and returns the response callbacks they
        /// gave, in the same order.
        /// </summary>
        public List<ExecuteResponseHandler> ExecuteMessageHandlers(MessageHandlerContext context, Configuration configuration)
        {
            // A fresh list is handed to the private overload, so the public caller gets only the
            // callbacks from this run.
            var responseHandlers = new List<ExecuteResponseHandler>();
            ExecuteMessageHandlers(context, configuration, responseHandlers);
            return responseHandlers;
        }

        /// <summary>
        /// Fills the given list as the handlers run, so the callbacks of the handlers that ran
        /// before one that throws are kept.
        /// </summary>
        private static void ExecuteMessageHandlers(MessageHandlerContext context, Configuration configuration, List<ExecuteResponseHandler> responseHandlers)
        {
            // Handlers run in list order, and a null return adds nothing. A handler that throws
            // ends the loop, but the callbacks already added stay in the caller's list.
            foreach (var handler in configuration.MessageHandlers)
            {
                var responseHandler = handler.Execute(context);
                if (responseHandler != null)
                    responseHandlers.Add(responseHandler);
            }
        }

        public void ExecuteResponseHandlers(IEnumerable<ExecuteResponseHandler> responseHandlers, IHttpResponseMessage response)
        {
            // Each callback receives the same response object, so later callbacks see what earlier
            // ones changed.
            foreach (var responseHandler in responseHandlers)
                responseHandler(response);
        }

        /// <summary>
        /// The first formatter that supports a media type of the Accept header, tried in the
        /// header's order; "*/*" or no Accept header takes the first formatter. Null when nothing
        /// fits.
        /// </summary>
        public static IMediaTypeFormatter GetResponseMediaTypeFormatter(IHttpRequestMessage request, Configuration configuration)
        {
            // The header name is matched without case, and only the first Accept header is read.
            var accept = request.Headers.FirstOrDefault(d => d.Key.Equals("Accept", StringComparison.OrdinalIgnoreCase));
            if (accept == null || string.IsNullOrWhiteSpace(accept.Value))
                return configuration.MediaTypeFormatters.FirstOrDefault();

            // Media types are taken in header order and their parameters are dropped. For example,
            // "application/xml;q=0.9, application/json" is tried as "application/xml" and then
            // "application/json", so q weights play no part.
            foreach (var mediaType in accept.Value.Split(',').Select(d => d.Split(';')[0].Trim()))
            {
                if (mediaType == "*/*")
                    return configuration.MediaTypeFormatters.FirstOrDefault();
                var formatter = GetMediaTypeFormatter(mediaType, configuration);
                if (formatter != null)
                    return formatter;
            }
            return null;
        }

        private static IMediaTypeFormatter GetMediaTypeFormatter(string mediaType, Configuration configuration)
        {
            // The first formatter in configuration order wins when several support the same media
            // type.
            return configuration.MediaTypeFormatters.FirstOrDefault(d => d.SupportedMediaTypes.Any(t => t.Equals(mediaType, StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>
        /// Calls the operation for the request and returns the response to write: status and
        /// content from its result, or from the exception it raised.
        /// </summary>
        public IHttpResponseMessage ExecuteOperation(MethodInfo method, IHttpRequestMessage request, RouteInformation routeInformation, Configuration configuration)
        {
            // The status stays 200 unless an IOperationResponse result or an exception sets
            // another one.
            var response = new HttpResponseMessage { StatusCode = HttpStatusCode.OK };
            var responseHandlers = new List<ExecuteResponseHandler>();
            var operations = RouteUtility.GetOperations(ServiceType);
            // This lookup runs outside the try, so a method that is not a registered operation
            // throws straight to the caller, without the error handler or the callbacks.
            var operation = operations.First(d => d.TargetMethod == method);
            ServiceBase service = null;
            try
            {
                object instance;
                try
                {
                    instance = RouteUtility.CreateInstance(ServiceType, configuration.CreateServiceInstance);
                }
                catch (Exception x)
                {
                    // Any failure of the factory is wrapped, and the outer catch then maps it like
                    // any other exception.
                    throw new ObjectActivationException(ServiceType, x);
                }
                // An instance that is not a ServiceBase still runs, but it gets no request, no
                // operation list and no hooks.
                service = instance as ServiceBase;
                if (service != null)
                {
                    service._request = request;
                    service._registeredOperations = operations;
                }

                // Handlers run after the instance exists but before binding. A handler that throws
                // skips binding and the call, and the outer catch handles the exception.
                ExecuteMessageHandlers(new MessageHandlerContext(request, ServiceType, operation), configuration, responseHandlers);

                var arguments = GetArguments(method, operation, request, routeInformation, configuration, service);

                if (service != null)
                    service.OperationPreExecution(operation);
                object result;
                try
                {
                    // Invoke wraps whatever the method throws in a TargetInvocationException. The
                    // inner exception is rethrown so that the catch below sees the original type
                    // and its status.
                    result = method.Invoke(instance, arguments);
                }
                catch (TargetInvocationException x)
                {
                    throw x.InnerException;
                }
                if (service != null)
                    service.OperationPostExecution(operation, result);

                // Status and content come from an IOperationResponse. Only the concrete
                // OperationResponse adds extra headers, for example the Location header set by
                // Redirect.
                var operationResponse = result as IOperationResponse;
                if (operationResponse != null)
                {
                    response.StatusCode = operationResponse.StatusCode;
                    response.Content = operationResponse.Content;
                    if (result is OperationResponse)
                        response.ResponseHeaders.AddRange((result as OperationResponse).ResponseHeaders);
                }
                else
                {
                    // Any other return value becomes the content with status 200; a void method
                    // leaves the content null.
                    response.Content = result;
                }
            }
            catch (Exception x)
            {
                // The status of a WebExceptionBase is kept, and any other exception gives 500. The
                // content is cleared so that no partial result is written.
                response.StatusCode = x is WebExceptionBase ? (x as WebExceptionBase).StatusCode : HttpStatusCode.InternalServerError;
                response.Content = null;
                // The service hook runs before the configured ErrorHandler. The handler gets the
                // same response object, so it can still change the status or the content.
                if (service != null)
                    service.OperationExecutionException(operation, x);
                configuration.ErrorHandler(new ErrorHandlerEventArgs(x, ServiceType, request, response));
            }
            finally
            {
                // The callbacks run after the success path and after the error path alike, so they
                // always see the final status.
                ExecuteResponseHandlers(responseHandlers, response);
            }
            return response;
        }

        /// <summary>
        /// One value a parameter: a path value of the route, a query value under the name the
        /// UriTemplate's query part gives it, the [HttpBody] through the Content-Type's formatter,
        /// else the service's mapping for it; a missing value gives the parameter's default.
        /// </summary>
        private object[] GetArguments(MethodInfo method, Operation operation, IHttpRequestMessage request, RouteInformation routeInformation, Configuration configuration, ServiceBase service)
        {
            // The template is split at '?'. For example, "orders/{id}?p={page}" gives the path
            // part "orders/{id}" and the query part "p={page}".
            var uriTemplate = RouteUtility.GetRouteUri(method).Split('?');
            var query = GetQueryValues(request.Uri);
            // This maps query names to their placeholders. In the example above it holds {"p":
            // "{page}"}.
            var queryNames = uriTemplate.Length > 1 ? GetQueryValues("?" + uriTemplate[1]) : new Dictionary<string, string>();
            var routeData = routeInformation == null ? null : routeInformation.RouteData;

            var parameters = method.GetParameters();
            var arguments = new object[parameters.Length];
            for (var i = 0; i < parameters.Length; i++)
            {
                var parameter = parameters[i];
                string text = null;
                var found = false;
                // A body parameter skips the path and query lookup and is never text-converted;
                // the resolved-body event fires with the value that was read.
                if (parameter.GetCustomAttributes(typeof(HttpBodyAttribute), true).Length > 0)
                {
                    arguments[i] = ReadBody(parameter.ParameterType, request, configuration);
                    RouteUtility.raiseHttpRequestBodyResolved(ServiceType, operation, arguments[i]);
                    continue;
                }
                // A route value is used only when the path part of the template actually names
                // this parameter in braces, compared without case.
                if (routeData != null && routeData.ContainsKey(parameter.Name) && uriTemplate[0].IndexOf("{" + parameter.Name + "}", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    text = Convert.ToString(routeData[parameter.Name]);
                    found = true;
                }
                else
                {
                    // This is a reverse lookup from placeholder to query name. With "p={page}" and
                    // a request "?p=3", the parameter page gets "3". When no placeholder matches,
                    // the default pair gives a null Key.
                    var queryName = queryNames.FirstOrDefault(d => d.Value.Equals("{" + parameter.Name + "}", StringComparison.OrdinalIgnoreCase)).Key;
                    if (queryName != null && query.ContainsKey(queryName))
                    {
                        text = query[queryName];
                        found = true;
                    }
                }

                // A value that was found but is empty is still passed to ConvertValue, which
                // decides between null and the type's default.
                if (found)
                {
                    arguments[i] = ConvertValue(text, parameter.ParameterType, parameter.Name);
                    continue;
                }

                // Mappings are matched by exact, case-sensitive parameter name and apply only to
                // ServiceBase instances.
                var mapping = service == null ? null : service._mappings.FirstOrDefault(d => d.OutputParameterName == parameter.Name);
                if (mapping != null)
                    arguments[i] = mapping.ExecuteMapping(request, operation);
                else if (parameter.HasDefaultValue)
                    arguments[i] = parameter.DefaultValue;
                else
                    arguments[i] = parameter.ParameterType.IsValueType ? Activator.CreateInstance(parameter.ParameterType) : null;
            }
            // Each parameter gets a value in all cases: for an unmatched parameter with no
            // default, value types get default(T), for example 0 for an int, and reference types
            // get null.
            return arguments;
        }

        private static object ReadBody(Type type, IHttpRequestMessage request, Configuration configuration)
        {
            var contentType = request.Headers.FirstOrDefault(d => d.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase));
            // Parameters of the Content-Type are dropped, so "application/json; charset=utf-8"
            // looks up "application/json". A missing header throws even when the body is empty,
            // because this check comes first.
            var formatter = contentType == null ? null : GetMediaTypeFormatter(contentType.Value.Split(';')[0].Trim(), configuration);
            if (formatter == null)
                throw new MediaTypeFormatterNotFoundException(true);
            // A null stream or a seekable empty stream gives a null argument. A stream that cannot
            // seek is passed to the formatter whatever its length.
            if (request.Content == null || (request.Content.CanSeek && request.Content.Length == 0))
                return null;
            try
            {
                return formatter.DeSerialize(request.Content, type);
            }
            catch (WebExceptionBase)
            {
                // Web errors from the formatter keep their own status; any other failure becomes
                // ContentBodyMalformedException.
                throw;
            }
            catch (Exception)
            {
                throw new ContentBodyMalformedException();
            }
        }

        /// <summary>
        /// The query string of a uri as name/value pairs, names compared without case.
        /// </summary>
        private static Dictionary<string, string> GetQueryValues(string uri)
        {
            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // Only the first '?' splits, so any further '?' stays inside the query values.
            var parts = uri.Split(new[] { '?' }, 2);
            if (parts.Length < 2)
                return values;
            foreach (var pair in parts[1].Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var nameValue = pair.Split(new[] { '=' }, 2);
                // A later duplicate overwrites an earlier one, and a name without '=' maps to "".
                // For example, "a=1&a=2&b" gives a="2" and b="".
                values[HttpUtility.UrlDecode(nameValue[0])] = nameValue.Length > 1 ? HttpUtility.UrlDecode(nameValue[1]) : "";
            }
            return values;
        }

        /// <summary>
        /// Converts text to the parameter type; text that does not fit gives
        /// UriParameterMalformedException (400).
        /// </summary>
        private static object ConvertValue(string text, Type type, string parameterName)
        {
            // A Nullable type is unwrapped, so int? converts as int.
            var targetType = Nullable.GetUnderlyingType(type) ?? type;
            // Strings are returned unchanged, null included.
            if (targetType == typeof(string))
                return text;
            // Empty text gives 0 for int and null for int? or for reference types.
            if (string.IsNullOrEmpty(text))
                return type.IsValueType && targetType == type ? Activator.CreateInstance(type) : null;
            try
            {
                // Enum names are parsed without case. Guid is handled apart because Guid does not
                // implement IConvertible, which Convert.ChangeType needs.
                if (targetType.IsEnum)
                    return Enum.Parse(targetType, text, true);
                if (targetType == typeof(Guid))
                    return Guid.Parse(text);
                // The invariant culture makes "1.5" parse as one and a half on any server culture.
                return Convert.ChangeType(text, targetType, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                // The exception reports the declared type, so an int? parameter is reported as
                // int?.
                throw new UriParameterMalformedException(type, parameterName);
            }
        }
    }
}
