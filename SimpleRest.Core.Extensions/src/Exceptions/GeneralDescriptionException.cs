/*
 * Web exception raised when more than one general description is found while documenting a
 * service. It reports 500 Internal Server Error with the error code "500".
 */
using System.Net;
using SimpleRest.Core.Exceptions;

namespace SimpleRest.Core.Extensions.Exceptions
{
    public class GeneralDescriptionException : WebExceptionBase
    {
        public GeneralDescriptionException()
            : base("General description was provided multiple times for the same service.")
        {

        }
        /// <summary>
        /// The argument is printed after a slash, so "orders" ends the message with "/orders.".
        /// </summary>
        public GeneralDescriptionException(string service)
            : base($"General description was provided multiple times for the same service: /{service}.")
        {

        }

        public override HttpStatusCode StatusCode
        {
            get { return HttpStatusCode.InternalServerError; }
        }

        public override string ErrorCode
        {
            get { return "500"; }
        }
    }
}
