/*
 * Declares a handler that maps a request and an operation to an object.
 */
namespace SimpleRest.Core
{
    public interface IOperationMappingHandler
    {
        string OutputParameterName { get; }

        object ExecuteMapping(IHttpRequestMessage request, Operation operation);
    }
}
