/*
 * Decides whether a bearer or MAC token permits an operation on a named resource.
 */
namespace SimpleRest.Core.Extensions.OAuth
{
	public interface IAuthorizationAuthority
	{
		bool IsAuthorized(BearerToken bearerToken, string protectedResource, Operation targetOperation);
		bool IsAuthorized(MacToken token, string protectedResource, Operation targetOperation);
	}
}
