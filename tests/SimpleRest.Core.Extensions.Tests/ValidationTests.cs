/*
 * Exercises data-annotation checks on request bodies at two levels:
 * ValidationUtility.RecursiveValidation on an object graph, and the pipeline answering a POST to a
 * service registered with validation switched on or off. The Order graph has one [Required] child
 * object, one [Required] list whose items carry their own [Required] member, and one undecorated
 * child. Valid() builds a fresh passing graph for each case, so each case breaks exactly one
 * thing.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Net;
using System.Text;
using SimpleRest.Core.Extensions.Exceptions;
using SimpleRest.Core.Routing;
using Xunit;

namespace SimpleRest.Core.Extensions.Tests
{
    public class Customer
    {
        [Required] public string Name { get; set; }
    }

    public class Line
    {
        [Required] public string Sku { get; set; }
    }

    public class Order
    {
        [Required] public Customer Customer { get; set; }
        /// <summary>
        /// The list must be non-null and each item is checked: adding a Line with no Sku fails the
        /// Order. An empty list passes, as the accepted POST body with "Lines":[] shows.
        /// </summary>
        [Required] public List<Line> Lines { get; set; }
        /// <summary>
        /// Without [Required] this child is not walked: an empty Customer placed here still passes
        /// RecursiveValidation.
        /// </summary>
        public Customer Undecorated { get; set; }
    }

    [Service("validated")]
    public class ValidatedService
    {
        [WebPost(UriTemplate = "orders")]
        public Order Post([HttpBody] Order order) { return order; }
    }

    [Service("unvalidated")]
    public class UnvalidatedService
    {
        [WebPost(UriTemplate = "orders")]
        public Order Post([HttpBody] Order order) { return order; }
    }

    public class FakeRequest : IHttpRequestMessage
    {
        public FakeRequest(string verb, string uri, string contentType = null, string body = null)
        {
            Verb = verb;
            Uri = uri;
            Headers = new List<Header>();
            Cookies = new List<Cookie>();
            if (contentType != null)
                Headers.Add(new Header("Content-Type", contentType));
            // A missing body becomes an empty stream, so Content is never null.
            Content = new MemoryStream(Encoding.UTF8.GetBytes(body ?? ""));
        }
        public Stream Content { get; private set; }
        public List<Header> Headers { get; set; }
        public string Uri { get; private set; }
        public string Verb { get; set; }
        public List<Cookie> Cookies { get; set; }
        public string UserHostAddress { get { return "127.0.0.1"; } }
        public RouteInformation RouteInformation { get { return null; } }
    }

    public class ValidationTests
    {
        /// <summary>
        /// Returns a new graph on every call, so one case's edits cannot leak into the next.
        /// </summary>
        private static Order Valid()
        {
            return new Order { Customer = new Customer { Name = "c" }, Lines = new List<Line> { new Line { Sku = "s" } } };
        }

        [Fact]
        public void RecursiveValidation_WalksDecoratedChildrenAndCollectionItems()
        {
            ValidationUtility.RecursiveValidation(Valid());

            var undecoratedInvalid = Valid();
            undecoratedInvalid.Undecorated = new Customer();
            ValidationUtility.RecursiveValidation(undecoratedInvalid);

            var nestedInvalid = Valid();
            nestedInvalid.Customer.Name = null;
            Assert.Throws<ValidationException>(() => ValidationUtility.RecursiveValidation(nestedInvalid));

            var itemInvalid = Valid();
            itemInvalid.Lines.Add(new Line());
            Assert.Throws<ValidationException>(() => ValidationUtility.RecursiveValidation(itemInvalid));
        }

        [Fact]
        public void InvalidBody_AnswersPreconditionFailed_OnlyWhenValidationIsEnabled()
        {
            // Set before registering the services below, as RoutingTests.NewConfiguration does.
            RouteUtility.IsNativeRouteRegistrationEnabled = false;
            var on = ConfigurationFactory.CreateConfiguration();
            // The two configurations differ only in the validation flag; each service is
            // registered with its own, and ExecuteOperation is given the matching one.
            var off = ConfigurationFactory.CreateConfiguration(isDataAnnotationValidationEnabled: false);
            System.Exception reported = null;
            // Records the exception behind a failed request, so the test can check why the 412
            // came back.
            on.ErrorHandler = e => reported = e.Exception;
            ServiceDiscoveryFactory.RegisterService(typeof(ValidatedService), on);
            ServiceDiscoveryFactory.RegisterService(typeof(UnvalidatedService), off);
            // Fails only at the nested level: Customer is present but has no Name, while the empty
            // Lines list is non-null and so satisfies [Required].
            const string invalid = "{\"Customer\":{},\"Lines\":[]}";

            var rejected = new Pipeline(typeof(ValidatedService)).ExecuteOperation(typeof(ValidatedService).GetMethod("Post"),
                new FakeRequest("POST", "http://localhost/validated/orders", "application/json", invalid), null, on);
            Assert.Equal(HttpStatusCode.PreconditionFailed, rejected.StatusCode);
            Assert.IsType<DataAnnotationValidationException>(reported);

            // The same shape with Name set passes, and the deserialized Order comes back as the
            // reply content.
            var accepted = new Pipeline(typeof(ValidatedService)).ExecuteOperation(typeof(ValidatedService).GetMethod("Post"),
                new FakeRequest("POST", "http://localhost/validated/orders", "application/json", "{\"Customer\":{\"Name\":\"c\"},\"Lines\":[]}"), null, on);
            Assert.Equal(HttpStatusCode.OK, accepted.StatusCode);
            Assert.Equal("c", ((Order)accepted.Content).Customer.Name);

            // The identical invalid body reaches the operation when validation is off, answering
            // 200.
            var unchecked_ = new Pipeline(typeof(UnvalidatedService)).ExecuteOperation(typeof(UnvalidatedService).GetMethod("Post"),
                new FakeRequest("POST", "http://localhost/unvalidated/orders", "application/json", invalid), null, off);
            Assert.Equal(HttpStatusCode.OK, unchecked_.StatusCode);
        }
    }
}
