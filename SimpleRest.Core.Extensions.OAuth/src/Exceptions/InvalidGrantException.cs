/*
 * Exception for the oAuth invalid_grant error, reported as HTTP 400. ErrorCode and OAuthMessage
 * both return "invalid_grant"; OAuthMessage is the value the OAuth error handler writes into the
 * response body's error field.
 */
using System.Net;
using SimpleRest.Core.Exceptions;

namespace SimpleRest.Core.Extensions.OAuth.Exceptions
{
  public class InvalidGrantException : WebExceptionBase, IOAuthException
  {
    public InvalidGrantException() : 
      base("The provided authorization grant (e.g., authorization code, resource owner credentials) or refresh token is invalid, expired, revoked, does not match the redirection URI used in the authorization request, or was issued to another client.")
    {
    }

    public override HttpStatusCode StatusCode
    {
      get { return HttpStatusCode.BadRequest; }
    }

    public override string ErrorCode
    {
      get { return "invalid_grant"; }
    }

    public string OAuthMessage
    {
      get { return "invalid_grant"; }
    }
  }
}
