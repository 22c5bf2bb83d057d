/*
 * Declares a callback signature that receives the arguments for an incoming HTTP request.
 */
namespace SimpleRest.Core.Routing
{
    public delegate void IncomingRequestEventHandler(IncomingHttpRequestEventArgs e);
}
