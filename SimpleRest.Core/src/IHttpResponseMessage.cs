/*
 * Describes an outgoing HTTP response with untyped content, a status code and a header list.
 */
namespace SimpleRest.Core
{
    using System.Collections.Generic;
    using System.Net;

    public interface IHttpResponseMessage
    {
        object Content { get; set; }

        HttpStatusCode StatusCode { get; set; }

        List<Header> ResponseHeaders { get; set; }
    }
}
