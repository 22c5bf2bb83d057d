/*
 * Carries a response's content, status code and headers, starting with an empty header list so
 * callers can add headers at once.
 */
using System.Collections.Generic;
using System.Net;

namespace SimpleRest.Core
{
    public class HttpResponseMessage : IHttpResponseMessage
    {
        public HttpResponseMessage()
        {
            ResponseHeaders = new List<Header>();
        }
        
        public object Content { get; set; }
        public HttpStatusCode StatusCode { get; set; }
        public List<Header> ResponseHeaders { get; set; }
    }
}
