using System;

namespace SimpleRest.Core
{
    /// <summary>
    /// An exception raised while a request was served, with the response that will be written; a
    /// handler may change that response.
    /// </summary>
    public class ErrorHandlerEventArgs : EventArgs
    {
        public readonly Exception Exception;
        public readonly Type ServiceType;
        public readonly IHttpRequestMessage RequestMessage;
        public readonly IHttpResponseMessage ResponseMessage;

        public ErrorHandlerEventArgs(Exception exception, Type serviceType, IHttpRequestMessage requestMessage, IHttpResponseMessage responseMessage)
        {
            Exception = exception;
            ServiceType = serviceType;
            RequestMessage = requestMessage;
            ResponseMessage = responseMessage;
        }
    }
}
