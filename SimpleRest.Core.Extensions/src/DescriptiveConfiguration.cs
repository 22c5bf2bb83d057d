/*
 * Extends Configuration with a typed options object, limited to ServiceOptions or subclasses.
 */
namespace SimpleRest.Core.Extensions
{
	public class DescriptiveConfiguration<T> : Configuration where T : ServiceOptions
	{
		private T _options;

		public T Options { get { return _options; } set { _options = value; } }
	}
}
