/*
 * Exception for the oAuth unauthorized_client error, reported as HTTP 400. Authorize catches it
 * and redirects with error=unauthorized_client and, if ErrorUri is set, error_uri.
 */
using System.Net;
using SimpleRest.Core.Exceptions;

namespace SimpleRest.Core.Extensions.OAuth.Exceptions
{
  public class UnAuthorizedClientException : WebExceptionBase,IOAuthException
  {
        
    public string ErrorUri { get; set; }

    public UnAuthorizedClientException() : 
      base("The client is not authorized to request an authorization code using this method.")
    {
      
    }

    public override HttpStatusCode StatusCode
    {
      get { return HttpStatusCode.BadRequest; }
    }

    public override string ErrorCode
    {
      get { return "unauthorized_client"; }
    }

    public string OAuthMessage
    {
      get { return "unauthorized_client"; }
    }
  }
}
