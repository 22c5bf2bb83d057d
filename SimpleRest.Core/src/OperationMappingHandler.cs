using SimpleRest.Core;

namespace SimpleRest.Core
{
    /// <summary>
    /// OperationMappingHandler
    /// </summary>
    public abstract class OperationMappingHandler : IOperationMappingHandler
    {
        /// <summary>
        /// ExecuteMapping
        /// </summary>
        /// <param name="request"></param>
        /// <param name="operation"></param>
        /// <returns></returns>
        public abstract object ExecuteMapping(IHttpRequestMessage request, Operation operation);
        /// <summary>
        /// OutputParameterName
        /// </summary>
        public string OutputParameterName { get; private set; }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="outputParameterName"></param>
        public OperationMappingHandler(string outputParameterName)
        {
            // Stored once at construction and exposed read-only, so every mapping run by this
            // handler reports the same output parameter name.
            OutputParameterName = outputParameterName;

        }
    }
}
