using System.Web;

using SimpleRest.Core;

namespace SimpleRest.WebTest.Handlers
{
	/// <summary>
	/// Example of a custom operation mapping. Indeed, could recieve specific strong typed object
	/// to perform a specific concern within a given OperationContext.
	/// </summary>
	public class ComplexTypeTestMappingHandler : OperationMappingHandler
	{
		/// <summary>
		/// "complexType" is the output parameter name passed to the base handler.
		/// </summary>
		public ComplexTypeTestMappingHandler() : base("complexType") {
			
		}

		/// <summary>
		/// Ignores the request and operation; every call returns a new object with the same fixed
		/// value.
		/// </summary>
		public override object ExecuteMapping(IHttpRequestMessage request, Operation operation)
		{
			return new ComplexTypeObject("some value");
		}
	}

	public class ComplexTypeObject
	{
		public ComplexTypeObject(string value)
		{
			Value = value;
		}

		private readonly string Value;
	}

}
