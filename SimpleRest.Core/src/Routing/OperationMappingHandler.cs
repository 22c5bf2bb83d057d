/*
 * Base for handlers that compute a value from a request and its matched operation, keeping the
 * output name given at construction.
 */
using SimpleRest.Core.Routing.Messages;

namespace SimpleRest.Core.Routing
{
    public abstract class OperationMappingHandler : IOperationMappingHandler
    {
        public OperationMappingHandler(string outputParameterName)
        {
            OutputParameterName = outputParameterName;
        }

        public string OutputParameterName { get; private set; }

        public abstract object ExecuteMapping(IHttpRequestMessage request, Operation operation);
    }
}
