/*
 * Exception for the oAuth invalid_scope error, reported as HTTP 400. The second constructor also
 * sets ErrorUri, which Authorize appends as error_uri to the failure redirect.
 */
using System.Net;
using SimpleRest.Core.Exceptions;

namespace SimpleRest.Core.Extensions.OAuth.Exceptions
{
  public class InvalidScopeException : WebExceptionBase, IOAuthException
  {
    public string ErrorUri { get; set; }

    public InvalidScopeException() : 
      base("The requested scope is invalid, unknown, or malformed.")
    {
    }

    /// <summary>
    /// Runs the parameterless constructor first so the standard message is kept.
    /// </summary>
    public InvalidScopeException(string errorUri)
      :this()
    {
      this.ErrorUri = errorUri;
    }
    public override HttpStatusCode StatusCode
    {
      get { return HttpStatusCode.BadRequest; }
    }

    public override string ErrorCode
    {
      get { return "invalid_scope"; }
    }

    public string OAuthMessage
    {
      get { return "invalid_scope"; }
    }
  }
}
