/*
 * Exception for the oAuth unsupported_response_type error, reported as HTTP 400. Authorize does
 * not check response_type itself, so this comes from CreateAuthorizationCode and becomes
 * error=unsupported_response_type on the redirect.
 */
using System.Net;
using SimpleRest.Core.Exceptions;

namespace SimpleRest.Core.Extensions.OAuth.Exceptions
{
  public class UnsupportedResponseTypeException : WebExceptionBase,IOAuthException
  {
        
    public string ErrorUri { get; set; }

    public UnsupportedResponseTypeException() : 
      base("The authorization server does not support obtaining an authorization code using this method.")
    {
      
    }

    public override HttpStatusCode StatusCode
    {
      get { return HttpStatusCode.BadRequest; }
    }

    public override string ErrorCode
    {
      get { return "unsupported_response_type"; }
    }

    public string OAuthMessage
    {
      get { return "unsupported_response_type"; }
    }
  }
}
