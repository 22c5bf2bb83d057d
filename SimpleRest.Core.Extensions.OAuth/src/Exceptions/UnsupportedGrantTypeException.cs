/*
 * Exception for the oAuth unsupported_grant_type error, reported as HTTP 400. CreateToken throws
 * it when grant_type is empty or is not one of its four recognised values.
 */
using System.Net;
using SimpleRest.Core.Exceptions;

namespace SimpleRest.Core.Extensions.OAuth.Exceptions
{
  public class UnsupportedGrantTypeException : WebExceptionBase, IOAuthException
  {
    public UnsupportedGrantTypeException()
      : 
      base("The authorization grant type is not supported by the authorization server.")
    {
    }

    public override HttpStatusCode StatusCode
    {
      get { return HttpStatusCode.BadRequest; }
    }

    public override string ErrorCode
    {
      get { return "unsupported_grant_type"; }
    }

    public string OAuthMessage
    {
      get { return "unsupported_grant_type"; }
    }
  }
}
