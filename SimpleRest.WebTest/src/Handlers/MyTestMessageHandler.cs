/*
 * Builds a message handler whose Execute ignores the request context and returns a callback that
 * adds one fixed custom header to whatever response it is given.
 */
using SimpleRest.Core;

namespace SimpleRest.WebTest.Handlers
{
    public class MyTestMessageHandler : IHttpMessageHandler
    {
        static ExecuteResponseHandler ExecResponseHandler = null;

        public ExecuteResponseHandler Execute(MessageHandlerContext requestContext)
        {
            return new ExecuteResponseHandler((response) =>
            {
                response.ResponseHeaders.Add(new Header("My-Custom-Header","My Custom Value"));
            });

        }

    }
}
