/*
 * Turns a request and an Operation into an object, and names the output parameter.
 */
using SimpleRest.Core.Routing.Messages;

namespace SimpleRest.Core.Routing
{

public interface IOperationMappingHandler 
{
    string OutputParameterName { get; }

    object ExecuteMapping(IHttpRequestMessage request, Operation operation);
}
}
