/*
 * Declares a callback signature that receives an OperationRoute together with a System.Web.Routing
 * Route.
 */
namespace SimpleRest.Core.Routing
{
    using System.Web.Routing;

    public delegate void OperationRouteRegisteredHandler(OperationRoute operation, Route route);
}
