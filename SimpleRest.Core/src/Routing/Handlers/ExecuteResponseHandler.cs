/*
 * Delegate that acts on a response message and returns nothing.
 */
using SimpleRest.Core.Routing.Messages;

namespace SimpleRest.Core.Routing.Handlers
{
    public delegate void ExecuteResponseHandler(IHttpResponseMessage response);
}
