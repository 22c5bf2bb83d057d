/*
 * Reports a malformed route URI as HTTP 500, appends the URI to the message, and gives an
 * empty-string rather than null error code.
 */
using System.Net;

namespace SimpleRest.Core.Exceptions
{
    public class MalformedRouteUriException : WebExceptionBase
    {
        public MalformedRouteUriException(string uri) : base(string.Format("Route uri was malformed.  {0}", uri))
        {}

        public override HttpStatusCode StatusCode
        {
             get { return HttpStatusCode.InternalServerError; }
        }

        public override string ErrorCode
        {
            get { return string.Empty; }
        }
    }
}
