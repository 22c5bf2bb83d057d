/*
 * Tags each request with a new correlation id, a GUID in "N" format (32 hex digits, no hyphens),
 * stored in the request headers.
 */
using System;

using DortaVel.SimpleRest.Core.Routing.Handlers;
using DortaVel.SimpleRest.Core.Routing.Messages;

namespace DortaVel.SimpleRest.Core.Extensions.Handlers
{
    public class CorrelationMessageHandler : IHttpMessageHandler
    {
        public const string CorrelationIdKey = "x-correlation-id";
        public ExecuteResponseHandler Execute(IHttpRequestMessage request)
        {
            Header correlationIdHeader = new Header(CorrelationIdKey, Guid.NewGuid().ToString("N"));
        
            request.Headers.Add(correlationIdHeader);

            // The callback adds that same header object to the response, so request and response
            // carry a matching id.
            return (response) =>
            {
                response.ResponseHeaders.Add(correlationIdHeader);
            };
        }
    }
}
