/*
 * Supplies one fixed string under the output parameter name "someRandomValue", ignoring both the
 * request and the operation it is given.
 */
using DortaVel.SimpleRest.WebTest.Entities;
using DortaVel.SimpleRest.Core.Routing.Messages;
using DortaVel.SimpleRest.Core.Routing;

namespace DortaVel.SimpleRest.WebTest.WebTesting.Handlers
{
    public class TestMappingHandler : OperationMappingHandler
    {
        public TestMappingHandler() : base("someRandomValue") { }

        public override object ExecuteMapping(IHttpRequestMessage request, Operation operation)
        {
            return "value returned by the handler";
        }
    }
}
