/*
 * Checks that CorrelationMessageHandler puts one new id, 32 lowercase hex characters, on the
 * request's x-correlation-id header and the same id on the response, and that each request gets an
 * id of its own.
 */
using System.Linq;
using SimpleRest.Core.Extensions.Handlers;
using Xunit;

namespace SimpleRest.Core.Extensions.Tests
{
    public class CorrelationMessageHandlerTests
    {
        [Fact]
        public void Execute_PutsOneNewIdOnRequestAndResponse()
        {
            var handler = new CorrelationMessageHandler();
            var request = new FakeRequest("GET", "http://localhost/x");
            var response = new HttpResponseMessage();

            // Execute returns a delegate that is then invoked with the response; the response
            // header is set only when it runs.
            handler.Execute(new MessageHandlerContext(request, typeof(object), null))(response);

            var sent = Assert.Single(request.Headers, h => h.Key == "x-correlation-id").Value;
            Assert.Matches("^[0-9a-f]{32}$", sent);
            Assert.Equal(sent, Assert.Single(response.ResponseHeaders, h => h.Key == "x-correlation-id").Value);

            var next = new FakeRequest("GET", "http://localhost/x");
            // Here the returned delegate isn't invoked, since only the request's new id is
            // compared.
            handler.Execute(new MessageHandlerContext(next, typeof(object), null));
            Assert.NotEqual(sent, next.Headers.Single().Value);
        }
    }
}
