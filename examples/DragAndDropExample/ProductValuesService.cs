using SimpleRest.Core;
using TestDragAndDropServiceDependency;

namespace DragAndDropExample
{
    /// <summary>
    /// An example service assembly: copied, with TestDragAndDropServiceDependency.dll, into the
    /// site's RegisteredServices folder while the site runs, it is registered and served at
    /// /productvalues.
    /// </summary>
    [Service("productvalues")]
    public class ProductValuesService
    {
        [WebGet(UriTemplate = "{value}")]
        public Product Get(string value)
        {
            return new Product { Value = value };
        }
    }
}
