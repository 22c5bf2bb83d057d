/*
 * Exception for a missing or rejected credential, reported as HTTP 401. OAuthMessageHandler throws
 * it when there is no Authorization header, when no authorization service can be found, or when
 * IsAuthorized returns false.
 */
using System.Net;
using SimpleRest.Core.Exceptions;

namespace SimpleRest.Core.Extensions.OAuth.Exceptions
{
  public class UnAuthorizedException : WebExceptionBase, IOAuthException
  {
    public UnAuthorizedException() : base("Valid OAuth 2.0 authentication is required.")
    {
      
    }

    public override HttpStatusCode StatusCode
    {
      get { return HttpStatusCode.Unauthorized; }
    }

    public override string ErrorCode
    {
      get { return "unauthorized"; }
    }

    public string OAuthMessage
    {
      get { return "unauthorized"; }
    }
  }
}
