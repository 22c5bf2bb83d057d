/*
 * One documented path without its query string, with its verbs and its XSD and sample URIs, which
 * are null when disabled.
 */
using System.Collections.Generic;

namespace SimpleRest.Core.Extensions.Documentation
{
    public class Resource
    {
        public string XsdUri { get; set; }
        public string SampleResponseUri { get; set; }
        public string BaseUri { get; set; }
        public List<HttpMethod> HttpMethods { get; set; }
    }
}
