/*
 * Signals a request body that could not be parsed, reporting HTTP 400 Bad Request with a null
 * error code and a message telling the caller to check Content-Type.
 */
using System.Net;

namespace SimpleRest.Core.Exceptions
{
    public class ContentBodyMalformedException : WebExceptionBase
    {
        public ContentBodyMalformedException() : base("The content body specified was malformed.  Check the Content-Type request header and make sure it is set to the media type format of the request body.")
        {}

        public override HttpStatusCode StatusCode
        {
            get { return HttpStatusCode.BadRequest;}
        }

        public override string ErrorCode
        {
            get { return null; }
        }
    }
}
