/*
 * Attribute that marks methods or classes with an error code, the HTTP status it maps to and an
 * optional description, and may be applied several times to one target. GetErrorCode copies those
 * three values into a new ErrorCode each time it is called.
 */
using System;
using System.Net;

namespace SimpleRest.Core.Extensions.Documentation
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Class, AllowMultiple = true)]
    public class ErrorCodeDescriptionAttribute : Attribute
    {
        private string _errorCode;
        private int _statusCode;
        private string _description;

        public ErrorCodeDescriptionAttribute(string errorCode, System.Net.HttpStatusCode statusCode)
        {
            ErrorCode = errorCode;
            // The enum is cast to its number, so HttpStatusCode.NotFound is stored as 404.
            StatusCode = (int)statusCode;
        }

        public ErrorCodeDescriptionAttribute(string errorCode, System.Net.HttpStatusCode statusCode, string description) :
            this(errorCode, statusCode)
        {
            Description = description;
        }

        public string ErrorCode
        {
            get { return _errorCode; }
            set { _errorCode = value; }
        }

        public int StatusCode
        {
            get { return _statusCode; }
            set { _statusCode = value; }
        }

        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        public ErrorCode GetErrorCode()
        {
            return new ErrorCode
                       {
                           Code = ErrorCode,
                           StatusCode = StatusCode,
                           Description = Description
                       };
        }
    }
}
