/*
 * A product list that XML serialization writes under a Products root; built empty or filled from
 * any product sequence.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
namespace SimpleRest.WebTest.Entities
{
	[XmlRoot(ElementName = "Products")]
	public class ProductCollection : List<Product> 
	{
		public ProductCollection() { }

		public ProductCollection(IEnumerable<Product> items) 
		{
			foreach (var item in items)
			{
				this.Add(item);
			}
		}
		public new int Count { get { return base.Count; } }
	}
}
