/*
 * Web exception for a request body that breaks a data-annotation rule. Its status and error code
 * are fixed by the overrides and do not depend on which constructor is used.
 */
using System;
using System.Net;
using SimpleRest.Core.Exceptions;

namespace SimpleRest.Core.Extensions.Exceptions
{
    public class DataAnnotationValidationException : WebExceptionBase
    {
        public DataAnnotationValidationException()
        {

        }

        public DataAnnotationValidationException(string message)
            : base(message)
        {

        }

        /// <summary>
        /// Passes the original exception on to the base constructor along with the message.
        /// </summary>
        public DataAnnotationValidationException(string message, Exception ex)
            : base(message, ex)
        {

        }

        public override HttpStatusCode StatusCode
        {
            get { return HttpStatusCode.PreconditionFailed; }
        }

        public override string ErrorCode
        {
            get { return "1500.1"; }
        }
    }
}
