/*
 * Pairs the System.Web.Routing RequestContext with the request message for one incoming request.
 */
namespace SimpleRest.Core
{
    using System.Web.Routing;
    using SimpleRest.Core;

    public class IncomingHttpRequestEventArgs
    {
        /// <summary>
        /// Both fields are readonly and are set only in the constructor.
        /// </summary>
        public readonly RequestContext RequestContext;
        public readonly IHttpRequestMessage Request;

        public IncomingHttpRequestEventArgs(RequestContext context, IHttpRequestMessage message)
        {
            this.Request = message;
            this.RequestContext = context;
        }
    }
}
