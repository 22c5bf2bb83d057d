/*
 * Root documentation document for a service: formatters, grouped resources, service-level links
 * and status codes, and a description. Lists are left null when nothing fills them.
 */
using System.Collections.Generic;

namespace SimpleRest.Core.Extensions.Documentation
{
    public class Options
    {
        public List<MediaTypeFormatter> MediaTypeFormatters { get; set; }
        public List<Resource> Resources { get; set; }
        public List<HttpStatusCode> HttpStatusCodes { get; set; }
        public List<Link> Links { get; set; }
        public string Description { get; set; }
    }
}
