/*
 * Gives a read-only view of an operation result: its content and its HTTP status code.
 */
namespace SimpleRest.Core
{
    using System.Net;

    public interface IOperationResponse
    {
        object Content { get; }

        HttpStatusCode StatusCode { get; }
    }
}
