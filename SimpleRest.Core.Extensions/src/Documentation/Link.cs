/*
 * Documented link: a URI with an optional description.
 */
namespace SimpleRest.Core.Extensions.Documentation
{
    public class Link
    {
        public string Uri { get; set; }
        public string Description { get; set; }
    }
}
