/*
 * Declares a message handler contract, plus callback signatures for delivering a response and for
 * reporting errors.
 */
namespace SimpleRest.Core
{
    public interface IHttpMessageHandler
    {
        /// <summary>
        /// Returns a delegate rather than a response; the caller supplies the response when it
        /// invokes that delegate.
        /// </summary>
        ExecuteResponseHandler Execute(MessageHandlerContext requestContext);
    }

    public delegate void ExecuteResponseHandler(IHttpResponseMessage response);

    public delegate void ErrorHandler(ErrorHandlerEventArgs e);
}
