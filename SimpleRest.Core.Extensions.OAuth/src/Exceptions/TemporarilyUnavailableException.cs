/*
 * Exception for the oAuth temporarily_unavailable error, reported as HTTP 503. Its ErrorUri can
 * only be set through the property, because there is no constructor that takes it.
 */
using System.Net;
using SimpleRest.Core.Exceptions;

namespace SimpleRest.Core.Extensions.OAuth.Exceptions
{
  public class TemporarilyUnavailableException : WebExceptionBase,IOAuthException
  {
        
    public string ErrorUri { get; set; }

    public TemporarilyUnavailableException() : 
      base("The authorization server is currently unable to handle the request due to a temporary overloading or maintenance of the server.")
    {
      
    }

    public override HttpStatusCode StatusCode
    {
      get { return HttpStatusCode.ServiceUnavailable; }
    }

    public override string ErrorCode
    {
      get { return "temporarily_unavailable"; }
    }

    public string OAuthMessage
    {
      get { return "temporarily_unavailable"; }
    }
  }
}
