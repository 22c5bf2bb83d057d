/*
 * Declares a read-only pair of strings: an HTTP method and a URI template.
 */
namespace SimpleRest.Core
{
    public interface IWebInvokeAttribute
    {
        string Method { get; }

        string UriTemplate { get; }
    }
}
