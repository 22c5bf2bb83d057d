/*
 * Exception for the oAuth invalid_request error, reported as HTTP 400. OAuthMessageHandler throws
 * it when the Authorization header has no credential after the scheme, or when the scheme is
 * neither bearer nor mac.
 */
using System.Net;
using SimpleRest.Core.Exceptions;

namespace SimpleRest.Core.Extensions.OAuth.Exceptions
{
  public class InvalidRequestException : WebExceptionBase, IOAuthException
  {
    public InvalidRequestException() : 
      base("The request is missing a required parameter, includes an unsupported parameter value (other than grant type), repeats a parameter, includes multiple credentials,utilizes more than one mechanism for authenticating theclient, or is otherwise malformed.")
    {
    }

    public override HttpStatusCode StatusCode
    {
      get { return HttpStatusCode.BadRequest; }
    }

    public override string ErrorCode
    {
      get { return "invalid_request"; }
    }

    public string OAuthMessage
    {
      get { return "invalid_request"; }
    }
  }
}
