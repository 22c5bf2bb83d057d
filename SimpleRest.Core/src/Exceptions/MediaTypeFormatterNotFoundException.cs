using System;

namespace SimpleRest.Core.Exceptions
{
    /// <summary>
    /// MediaTypeFormatterNotFoundException
    /// </summary>
    public class MediaTypeFormatterNotFoundException : Exception
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public MediaTypeFormatterNotFoundException()
            : base("No media type formatter could be found for the associated request.") { }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="isRequest"></param>
        public MediaTypeFormatterNotFoundException(bool isRequest)
            : base("No media type formatter could be found for the associated " + (isRequest ? "request" : "response")) { }
    }
}
