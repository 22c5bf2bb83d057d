/*
 * Drives Pipeline.ExecuteOperation directly, without routing. The tests pin down how an
 * operation's parameters are bound from route data, query string, body and mappings, and how the
 * response status comes from returned responses and thrown exceptions. They also fix how service
 * hooks, message handlers and the error handler are called around the operation, when a service
 * instance is reused, and how the Accept header picks a reply formatter. Several classes keep
 * static logs that the tests clear before use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using SimpleRest.Core.Exceptions;
using SimpleRest.Core.Routing;
using Xunit;
using WebException = SimpleRest.Core.Exceptions.WebException;

// RouteUtility keeps static registries and caches, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SimpleRest.Core.Tests
{
    public class TestRequest : IHttpRequestMessage
    {
        /// <summary>
        /// Defaults to GET with no body; tests set Verb and Content through object initializers
        /// when they need a POST.
        /// </summary>
        public TestRequest(string uri, params Header[] headers)
        {
            Uri = uri;
            Verb = "GET";
            Headers = headers.ToList();
            Cookies = new List<Cookie>();
        }

        public Stream Content { get; set; }
        public List<Header> Headers { get; set; }
        public string Uri { get; private set; }
        public string Verb { get; set; }
        public List<Cookie> Cookies { get; set; }
        public string UserHostAddress { get { return "127.0.0.1"; } }
        public RouteInformation RouteInformation { get; set; }
    }

    /// <summary>Writes an object as its text; reads a body as a Note.</summary>
    public class TextFormatter : IMediaTypeFormatter
    {
        /// <summary>
        /// One formatter class serves every media type under test; because CanSerialize and
        /// CanDeserialize always return true, only SupportedMediaTypes decides which instance is
        /// chosen.
        /// </summary>
        public TextFormatter(params string[] mediaTypes) { SupportedMediaTypes = mediaTypes; }
        public IEnumerable<string> SupportedMediaTypes { get; private set; }
        public Stream Serialize(object obj) { return new MemoryStream(Encoding.UTF8.GetBytes(Convert.ToString(obj))); }
        /// <summary>
        /// Ignores the requested type and always yields a Note holding the whole body text.
        /// </summary>
        public object DeSerialize(Stream item, Type type) { return new Note { Text = new StreamReader(item).ReadToEnd() }; }
        public bool CanSerialize(Type type) { return true; }
        public bool CanDeserialize(Type type) { return true; }
    }

    public class Note { public string Text; }
    public enum Color { Red, Green }

    public class HeaderMapping : OperationMappingHandler
    {
        public HeaderMapping(string outputParameterName) : base(outputParameterName) { }
        public override object ExecuteMapping(IHttpRequestMessage request, Operation operation)
        {
            // Supplies the value of the "user" parameter, which no template names: X-User "ann" on
            // operation Bind gives "ann@Bind". First throws if the header is absent.
            return request.Headers.First(d => d.Key == "X-User").Value + "@" + operation.Name;
        }
    }

    [Service("binding", 1)]
    public class BindingService : ServiceBase
    {
        /// <summary>
        /// Registers the mapping for the output parameter "user" on every instance.
        /// </summary>
        public BindingService() { AddMapping(new HeaderMapping("user")); }

        /// <summary>
        /// Query keys map to parameters by the names in braces; page is absent from the request, so
        /// its default of 7 is used.
        /// </summary>
        [WebPost(UriTemplate = "items/{id}?entity_id={entityId}&limit={limit}&since={since}&key={key}&color={color}&page={page}")]
        public object[] Bind(int id, string entityId, int? limit, DateTime since, Guid key, Color color, [HttpBody] Note note, string user, int page = 7)
        {
            return new object[] { id, entityId, limit, since, key, color, note.Text, user, page };
        }
    }

    [Service("statuses", 1)]
    public class StatusService : ServiceBase
    {
        /// <summary>
        /// Static, so it gathers calls across all instances and must be cleared before a test reads
        /// it.
        /// </summary>
        public static List<string> Hooks = new List<string>();
        public override void OperationPreExecution(Operation op) { Hooks.Add("pre " + op.Name); }
        public override void OperationPostExecution(Operation op, object value) { Hooks.Add("post " + op.Name); }
        /// <summary>
        /// The expected sequences show pre before every operation and post only after a normal
        /// return; when the operation throws, this hook runs in place of post.
        /// </summary>
        public override void OperationExecutionException(Operation op, Exception ex) { Hooks.Add("error " + ex.GetType().Name); }

        [WebPost(UriTemplate = "created")]
        public OperationResponse<string> Create() { return new OperationResponse<string>("made", HttpStatusCode.Created); }

        [WebGet(UriTemplate = "moved")]
        public OperationResponse Moved() { return OperationResponse.Redirect("http://localhost/elsewhere"); }

        [WebGet(UriTemplate = "missing")]
        public string Missing() { throw new WebException(HttpStatusCode.NotFound, "100.121"); }

        [WebGet(UriTemplate = "broken")]
        public string Broken() { throw new InvalidOperationException("boom"); }
    }

    [Service("handled", 1)]
    public class HandledService
    {
        /// <summary>
        /// Shared by the operation and LogHandler, so one list shows the order of handler calls,
        /// the operation and the response callbacks.
        /// </summary>
        public static List<string> Log = new List<string>();

        [WebGet(UriTemplate = "run")]
        public string Run() { Log.Add("operation"); return "ran"; }
    }

    public class LogHandler : IHttpMessageHandler
    {
        private readonly string _name;
        private readonly bool _throws;
        public LogHandler(string name, bool throws = false) { _name = name; _throws = throws; }

        /// <summary>
        /// Runs before the operation; the returned callback runs after it with the finished
        /// response. A handler that throws returns no callback.
        /// </summary>
        public ExecuteResponseHandler Execute(MessageHandlerContext context)
        {
            HandledService.Log.Add(_name + " " + context.TargetService.Name + "." + context.TargetOperation.Name);
            if (_throws)
                throw new WebException(HttpStatusCode.Unauthorized, "401.1");
            return response => HandledService.Log.Add(_name + " response " + (int)response.StatusCode);
        }
    }

    [Service("reused", 1)]
    public class ReusedService : ServiceBase
    {
        /// <summary>
        /// Returning true makes the pipeline keep one instance of the service.
        /// </summary>
        protected override bool IsReusable { get { return true; } }
        [WebGet(UriTemplate = "self")]
        public object Self() { return this; }
    }

    [Service("fresh", 1)]
    public class FreshService : ServiceBase
    {
        [WebGet(UriTemplate = "self")]
        public object Self() { return this; }
    }

    public class PipelineTests
    {
        /// <summary>
        /// Builds a new Pipeline for every call and wraps any route data in a RouteInformation
        /// constructed with an empty string.
        /// </summary>
        private static IHttpResponseMessage Execute(Type service, string method, IHttpRequestMessage request, Configuration configuration, IDictionary<string, object> routeData = null)
        {
            var routeInformation = new RouteInformation("") { RouteData = routeData };
            return new Pipeline(service).ExecuteOperation(service.GetMethod(method), request, routeInformation, configuration);
        }

        [Fact]
        public void ExecuteOperation_BindsPathQueryBodyAndMappingValuesAndConvertsText()
        {
            var configuration = new Configuration();
            configuration.MediaTypeFormatters.Add(new TextFormatter("application/json"));
            configuration.MediaTypeFormatters.Add(new TextFormatter("text/note"));
            var key = Guid.NewGuid();
            // Exercises conversions. ENTITY_ID in upper case still binds entity_id, e%2017 decodes
            // to "e 17", and an empty limit gives null for int?. since parses to a DateTime, and
            // green binds Color.Green. The charset parameter in Content-Type does not stop the
            // body from being read.
            var request = new TestRequest("http://localhost/v1/binding/items/42?ENTITY_ID=e%2017&limit=&since=2020-01-02&key=" + key + "&color=green",
                new Header("Content-Type", "text/note; charset=utf-8"), new Header("X-User", "ann"))
            { Verb = "POST", Content = new MemoryStream(Encoding.UTF8.GetBytes("hello")) };
            var resolved = new List<object>();
            HttpRequestBodyResolvedEventHandler onBody = (service, operation, body) => resolved.Add(body);
            // HttpRequestBodyResolved is a static event, so the handler is detached in finally to
            // keep it from firing in later tests.
            RouteUtility.HttpRequestBodyResolved += onBody;
            try
            {
                // id comes from the given route data, since no routing runs here.
                var response = Execute(typeof(BindingService), "Bind", request, configuration, new Dictionary<string, object> { { "id", "42" } });

                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                // page keeps its default of 7, and user comes from HeaderMapping.
                Assert.Equal(new object[] { 42, "e 17", null, new DateTime(2020, 1, 2), key, Color.Green, "hello", "ann@Bind", 7 }, (object[])response.Content);
                // The event fires once, carrying the deserialized body.
                Assert.Equal("hello", Assert.IsType<Note>(Assert.Single(resolved)).Text);
            }
            finally
            {
                RouteUtility.HttpRequestBodyResolved -= onBody;
            }

            // Text that does not convert to the parameter type answers 400 and the operation does not run.
            var errors = new List<Exception>();
            configuration.ErrorHandler = e => errors.Add(e.Exception);
            // not-a-guid cannot become the Guid key; this request has no body.
            request = new TestRequest("http://localhost/v1/binding/items/x?key=not-a-guid", new Header("Content-Type", "text/note"), new Header("X-User", "ann"));
            var malformed = Execute(typeof(BindingService), "Bind", request, configuration, new Dictionary<string, object> { { "id", "42" } });

            Assert.Equal(HttpStatusCode.BadRequest, malformed.StatusCode);
            Assert.Null(malformed.Content);
            // The conversion failure reaches the error handler as a single
            // UriParameterMalformedException, and the reply carries no content.
            Assert.IsType<UriParameterMalformedException>(Assert.Single(errors));
        }

        [Fact]
        public void ExecuteOperation_TakesStatusFromResponsesAndExceptionsAndCallsHooksAndErrorHandler()
        {
            var errors = new List<Exception>();
            var configuration = new Configuration();
            // Content set on ResponseMessage here becomes the reply content, so the
            // InvalidOperationException case answers 500 with "handled".
            configuration.ErrorHandler = e =>
            {
                errors.Add(e.Exception);
                if (e.Exception is InvalidOperationException)
                    e.ResponseMessage.Content = "handled";
            };
            StatusService.Hooks.Clear();
            var request = new TestRequest("http://localhost/v1/statuses/x");

            var created = Execute(typeof(StatusService), "Create", request, configuration);
            Assert.Equal(HttpStatusCode.Created, created.StatusCode);
            Assert.Equal("made", created.Content);

            var moved = Execute(typeof(StatusService), "Moved", request, configuration);
            Assert.Equal(HttpStatusCode.Found, moved.StatusCode);
            Assert.Contains(moved.ResponseHeaders, h => h.Key == "Location" && h.Value == "http://localhost/elsewhere");

            var missing = Execute(typeof(StatusService), "Missing", request, configuration);
            Assert.Equal(HttpStatusCode.NotFound, missing.StatusCode);
            Assert.Equal("100.121", Assert.IsType<WebException>(errors[0]).ErrorCode);

            var broken = Execute(typeof(StatusService), "Broken", request, configuration);
            Assert.Equal(HttpStatusCode.InternalServerError, broken.StatusCode);
            Assert.Equal("handled", broken.Content);
            Assert.IsType<InvalidOperationException>(errors[1]);
            // Only the two thrown exceptions reach the error handler; the operations that returned
            // normally add nothing.
            Assert.Equal(2, errors.Count);

            Assert.Equal(new[] { "pre Create", "post Create", "pre Moved", "post Moved",
                "pre Missing", "error WebException", "pre Broken", "error InvalidOperationException" }, StatusService.Hooks);
        }

        [Fact]
        public void ExecuteOperation_RunsMessageHandlersInOrderAndTheirCallbacksEvenWhenOneThrows()
        {
            var configuration = new Configuration();
            configuration.MessageHandlers.Add(new LogHandler("first"));
            configuration.MessageHandlers.Add(new LogHandler("second"));
            HandledService.Log.Clear();

            var response = Execute(typeof(HandledService), "Run", new TestRequest("http://localhost/v1/handled/run"), configuration);

            Assert.Equal("ran", response.Content);
            // Handlers run in list order, and so do their callbacks (not reversed); each callback
            // sees status 200.
            Assert.Equal(new[] { "first HandledService.Run", "second HandledService.Run", "operation", "first response 200", "second response 200" }, HandledService.Log);

            configuration.MessageHandlers.Insert(1, new LogHandler("guard", throws: true));
            HandledService.Log.Clear();

            response = Execute(typeof(HandledService), "Run", new TestRequest("http://localhost/v1/handled/run"), configuration);

            Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
            // The throwing guard stops the second handler and the operation. The callback already
            // returned by the first handler still runs and sees the 401 from the guard's
            // WebException.
            Assert.Equal(new[] { "first HandledService.Run", "guard HandledService.Run", "first response 401" }, HandledService.Log);
        }

        [Fact]
        public void ExecuteOperation_KeepsOneInstanceOnlyOfAReusableService()
        {
            var configuration = new Configuration();
            var request = new TestRequest("http://localhost/v1/x/self");

            // Each call uses a new Pipeline, so the kept ReusedService instance outlives any one
            // Pipeline; FreshService is created anew every time.
            Assert.Same(Execute(typeof(ReusedService), "Self", request, configuration).Content, Execute(typeof(ReusedService), "Self", request, configuration).Content);
            Assert.NotSame(Execute(typeof(FreshService), "Self", request, configuration).Content, Execute(typeof(FreshService), "Self", request, configuration).Content);
        }

        [Fact]
        public void GetResponseMediaTypeFormatter_FollowsTheAcceptHeader()
        {
            var json = new TextFormatter("application/json");
            var xml = new TextFormatter("application/xml", "text/xml");
            var configuration = new Configuration();
            configuration.MediaTypeFormatters.AddRange(new[] { json, xml });
            Func<Header[], IMediaTypeFormatter> pick = headers => Pipeline.GetResponseMediaTypeFormatter(new TestRequest("http://localhost/", headers), configuration);

            // Media types and the header name match regardless of case.
            Assert.Same(xml, pick(new[] { new Header("Accept", "TEXT/XML") }));
            // The test expects xml: text/xml is listed before application/json and is taken
            // despite its q=0.9, and image/png has no formatter.
            Assert.Same(xml, pick(new[] { new Header("accept", "image/png, text/xml;q=0.9, application/json") }));
            // A wildcard, or a missing Accept header, falls back to the first registered
            // formatter.
            Assert.Same(json, pick(new[] { new Header("Accept", "*/*") }));
            Assert.Same(json, pick(new Header[0]));
            // When no registered formatter supports any listed type, the result is null.
            Assert.Null(pick(new[] { new Header("Accept", "image/png") }));
        }
    }
}
