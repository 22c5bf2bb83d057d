using System.Net;

namespace SimpleRest.Core.Exceptions
{
    /// <summary>
    /// A web error whose status and error code are given where it is thrown.
    /// </summary>
    public class WebException : WebExceptionBase
    {
        private readonly HttpStatusCode _statusCode;
        private readonly string _errorCode;

        public WebException(HttpStatusCode statusCode, string errorCode)
            : base(string.Format("The request failed with status {0} ({1}), error code {2}.", (int)statusCode, statusCode, errorCode))
        {
            _statusCode = statusCode;
            _errorCode = errorCode;
        }

        public override HttpStatusCode StatusCode
        {
            get { return _statusCode; }
        }

        public override string ErrorCode
        {
            get { return _errorCode; }
        }
    }
}
