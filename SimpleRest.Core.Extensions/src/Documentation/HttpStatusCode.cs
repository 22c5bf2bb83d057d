/*
 * Documented status code: the numeric HTTP status, plus an optional error code and description.
 */
using System.Xml.Serialization;

namespace SimpleRest.Core.Extensions.Documentation
{
    public class HttpStatusCode
    {
        public string ErrorCode { get; set; }
        public int StatusCode { get; set; }
        public string Description { get; set; }
    }
}
