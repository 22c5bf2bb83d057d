/*
 * Describes an incoming HTTP request: body stream, headers, cookies, URI, verb, client address and
 * route information.
 */
namespace SimpleRest.Core
{
    using System.Collections.Generic;
    using System.IO;
    using SimpleRest.Core.Routing;

    public interface IHttpRequestMessage
    {
        Stream Content { get; }

        /// <summary>
        /// Headers, Verb and Cookies have setters, so implementations can let them be replaced
        /// after the request is built.
        /// </summary>
        List<Header> Headers { get; set; }

        string Uri { get; }

        string Verb { get; set; }

        List<Cookie> Cookies { get; set; }

        string UserHostAddress { get; }

        RouteInformation RouteInformation { get; }
    }
}
