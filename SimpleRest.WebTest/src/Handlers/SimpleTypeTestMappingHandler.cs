/*
 * Passes a fixed key to the OperationMappingHandler base constructor and answers every
 * ExecuteMapping call with one constant string, ignoring request and operation.
 */
using SimpleRest.Core;

namespace SimpleRest.WebTest.Handlers
{
    public class SimpleTypeTestMappingHandler : OperationMappingHandler
    {
        public SimpleTypeTestMappingHandler()
            : base("someRandomValue")
        {
        }

        public override object ExecuteMapping(IHttpRequestMessage request, Operation operation)
        {
            return "value returned by the handler";
        }
    }
}
