/*
 * Delegate invoked with ErrorHandlerEventArgs; it returns nothing.
 */
namespace SimpleRest.Core.Routing
{
    public delegate void ErrorHandler(ErrorHandlerEventArgs e);
}
