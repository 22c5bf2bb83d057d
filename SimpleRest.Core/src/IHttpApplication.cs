/*
 * Declares an application contract with three initialization hooks, of which only Initialize
 * receives arguments.
 */
namespace SimpleRest.Core
{
    public interface IHttpApplication
    {
        void PreInitialize();

        void Initialize(object obj, ApplicationExecutionEventArgs e);

        void PostInitialize();
    }
}
