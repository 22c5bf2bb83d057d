/*
 * Declares a callback signature that takes a single ServiceRoute argument.
 */
namespace SimpleRest.Core.Routing
{
    public delegate void ServiceRouteRegisteredHandler(ServiceRoute route);
}
