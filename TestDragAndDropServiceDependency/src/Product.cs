/*
 * Holds a single string value that starts null until assigned.
 */
namespace TestDragAndDropServiceDependency
{
	public class Product
	{
		private string _value;
		public string Value
		{
			get { return _value; }
			set { _value = value; }
		}
		public Product()
		{
		}
	}
}
