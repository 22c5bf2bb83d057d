/*
 * Exposes an OAuth-specific message string that exception types can implement.
 */
namespace SimpleRest.Core.Extensions.OAuth.Exceptions
{
	public interface IOAuthException
	{
		string OAuthMessage { get; }
	}
}
