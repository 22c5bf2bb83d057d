/*
 * Web exception for a media type that the formatters do not support. It is reported as 415
 * Unsupported Media Type.
 */
using SimpleRest.Core.Exceptions;
using System.Net;

namespace SimpleRest.Core.Extensions.Exceptions
{
    public class MediaTypeNotSupportedException : WebExceptionBase
    {
        public MediaTypeNotSupportedException()
            : base("The media type formatter specified is not supported.")
        {
        }
        /// <summary>
        /// True names the Content-Type header in the message and false names the Accept header. The
        /// form formatter passes false when asked to serialize.
        /// </summary>
        public MediaTypeNotSupportedException(bool isContentType)
            : base($"The media type formatter specified for {(isContentType ? "Content-Type" : "Accept")} is not supported.")
        {
        }
        public override HttpStatusCode StatusCode
        {
            get
            {
                return HttpStatusCode.UnsupportedMediaType;
            }
        }

        public override string ErrorCode
        {
            get
            {
                // There is no application error code; only the HTTP status is reported.
                return null;
            }
        }
    }
}
