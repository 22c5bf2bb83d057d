/*
 * Response contract whose content object, status code and header list are all settable.
 */
using System.Collections.Generic;
using System.Net;

namespace SimpleRest.Core.Routing.Messages
{
    public interface IHttpResponseMessage
    {
        object Content { get; set; }
        HttpStatusCode StatusCode { get; set; }

        List<Header> ResponseHeaders { get; set; }
    }
}
