/*
 * Exception for the oAuth server_error error, reported as HTTP 500. Authorize also uses its
 * message as error_description for any unrecognised exception that escapes
 * CreateAuthorizationCode.
 */
using System.Net;
using SimpleRest.Core.Exceptions;

namespace SimpleRest.Core.Extensions.OAuth.Exceptions
{
  public class ServerErrorException : WebExceptionBase,IOAuthException
  {
        
    public string ErrorUri { get; set; }

    public ServerErrorException() : 
      base("The authorization server encountered an unexpected condition that prevented it from fulfilling the request.")
    {
      
    }

    public override HttpStatusCode StatusCode
    {
      get { return HttpStatusCode.InternalServerError; }
    }

    public override string ErrorCode
    {
      get { return "server_error"; }
    }

    public string OAuthMessage
    {
      get { return "server_error"; }
    }
  }
}
