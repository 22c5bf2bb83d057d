/*
 * Request contract exposing body stream, URI and client address read-only, while headers, cookies
 * and verb can be replaced.
 */
using System.Collections.Generic;
using System.IO;

namespace SimpleRest.Core.Routing.Messages
{
    public interface IHttpRequestMessage
    {
        Stream Content { get; }
        List<Header> Headers { get; set; }
        string Uri { get; }
        string Verb { get; set; }

        List<Cookie> Cookies { get; set; }

        string UserHostAddress { get; }
    }
}
