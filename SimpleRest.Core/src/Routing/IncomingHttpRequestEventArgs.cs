/*
 * Bundles the routing RequestContext with the request message; both fields are readonly and set
 * only by the constructor.
 */
using System.Web;
using System.Web.Routing;
using SimpleRest.Core.Routing.Messages;

namespace SimpleRest.Core.Routing
{
public class IncomingHttpRequestEventArgs 
{
    public readonly RequestContext RequestContext;
    public readonly IHttpRequestMessage Request;

    /// <summary>
    /// Arguments are stored as given, without null checks.
    /// </summary>
    public IncomingHttpRequestEventArgs(RequestContext context, IHttpRequestMessage message)
    {
        Request = message;
        RequestContext = context;
    }
}
}
