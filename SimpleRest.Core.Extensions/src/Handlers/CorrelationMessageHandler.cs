using System;

namespace SimpleRest.Core.Extensions.Handlers
{
    /// <summary>
    /// Building block that will generate a correlation id for every request and response headers are include a x-correlation-id.
    /// </summary>
    public class CorrelationMessageHandler : IHttpMessageHandler
    {
        /// <summary>
        /// Example value: a GUID in "N" format, 32 hex digits without dashes.
        /// </summary>
        public const string CorrelationIdKey = "x-correlation-id";
        public ExecuteResponseHandler Execute(MessageHandlerContext requestContext)
        {
            var correlationIdHeader = new Header(CorrelationIdKey, Guid.NewGuid().ToString("N"));
            requestContext.Request.Headers.Add(correlationIdHeader);

            // The same header object is added to the response, so both carry the same id.
            return (response) =>
            {
                response.ResponseHeaders.Add(correlationIdHeader);
            };
        }
    }
}
