/*
 * A list of Product items that XML serialization writes under a root element named Products.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace DortaVel.SimpleRest.WebTest.Entities
{
    [XmlRoot(ElementName = "Products")]
    public class ProductCollection : List<Product>
    {
        public ProductCollection()
        {

        }
        public ProductCollection(IEnumerable<Product> items)
        {
            // Adds the items in enumeration order; a null sequence throws here.
            foreach (var item in items)
                this.Add(item);
        }
    }
}
