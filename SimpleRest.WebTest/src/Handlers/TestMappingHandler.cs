using System.Linq;
using System.Web;
using SimpleRest;
using SimpleRest.Core;
using SimpleRest.Core.Extensions;
using SimpleRest.Core.Routing;

namespace SimpleRest.WebTest.Handlers
{
    public class TestMappingHandler : OperationMappingHandler 
    {
        /// <summary>
        /// The base constructor receives a fixed string, so every instance carries the same value
        /// and the reply does not depend on anything passed at construction.
        /// </summary>
        public TestMappingHandler():base("someRandomValue")
        {
        }

        /// <summary>
        /// This method called after the mapping route validation to allow test of a simple flow.
        /// </summary>
        /// <param name="request">The incoming IHttpRequestMessage</param>
        /// <param name="operation">The operation setting containing the values from the route table</param>
        /// <returns>"value returned by the handler"</returns>
        public override object ExecuteMapping(IHttpRequestMessage request, Operation operation)
        {
            // The request and operation are ignored, so the reply is identical for every routed
            // call.
            return "value returned by the handler";
        }
    }
}
