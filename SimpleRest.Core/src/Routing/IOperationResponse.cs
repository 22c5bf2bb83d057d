/*
 * Read-only pair of response content and HTTP status code.
 */
using System.Net;

namespace SimpleRest.Core.Routing
{
	public interface IOperationResponse
	{
		object Content { get ; }
		HttpStatusCode StatusCode { get; }
	}
}
