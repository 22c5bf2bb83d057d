/*
 * Declares a callback signature that receives the ServiceRegisteredEventArgs for a registered
 * service.
 */
namespace SimpleRest.Core
{
    public delegate void ServiceRegisteredEventHandler(ServiceRegisteredEventArgs e);
}
