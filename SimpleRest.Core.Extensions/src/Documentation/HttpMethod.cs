/*
 * Documentation entry for one operation of a resource: its verb, its full URI with query string,
 * and its links, parameters and status codes.
 */
using System.Collections.Generic;

namespace SimpleRest.Core.Extensions.Documentation
{
    public class HttpMethod
    {
        public string Verb { get; set; }
        public string Description { get; set; }
        public string FullUri { get; set; }
        public List<Link> Links { get; set; }
        public List<Parameter> Parameters { get; set; }
        public List<HttpStatusCode> HttpStatusCodes { get; set; }
    }
}
