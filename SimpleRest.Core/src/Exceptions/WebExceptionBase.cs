/*
 * Abstract base for exceptions that carry an HTTP status code and an error code string; each
 * subclass must supply both, and the constructors only forward the message and inner exception.
 */
using System;
using System.Net;

namespace SimpleRest.Core.Exceptions {
    public abstract class WebExceptionBase : Exception {
        public WebExceptionBase()
            : base() {

        }
        public WebExceptionBase(string message)
            : base(message) {

        }
        public WebExceptionBase(string message, Exception ex)
            : base(message, ex) {

        }

        public abstract HttpStatusCode StatusCode { get; }
        public abstract string ErrorCode { get; }
    }
}
