/*
 * Execute returns a callback, so the response message is supplied when the caller invokes it.
 */
using System.Web;
using SimpleRest.Core.Routing.Messages;

namespace SimpleRest.Core.Routing.Handlers
{
    public interface IHttpMessageHandler 
    {
        ExecuteResponseHandler Execute(IHttpRequestMessage request);
    }
}
