/*
 * Exception for the oAuth access_denied error, reported as HTTP 401. When its optional ErrorUri is
 * set, Authorize in AuthorizationServiceBase appends it to the error redirect as error_uri.
 */
using System.Net;
using SimpleRest.Core.Exceptions;

namespace SimpleRest.Core.Extensions.OAuth.Exceptions
{
  public class AccessDeniedException : WebExceptionBase, IOAuthException
  {
    public AccessDeniedException() : 
      base("The resource owner of authorization server denied the request.")
    {
    }

    public override HttpStatusCode StatusCode
    {
      get { return HttpStatusCode.Unauthorized; }
    }

    public override string ErrorCode
    {
      get { return "access_denied"; }
    }

    public string ErrorUri { get; set; }
    public string OAuthMessage
    {
      get { return "access_denied"; }
    }
  }
}
