namespace DortaVel.SimpleRest.Core.Exceptions {
  using System.Net;

  /// <summary>
  /// This class and Message property is completely arbitrary, they are only used to demonstrate custom exceptions and related handling.
  /// </summary>
  public class InvalidCredentialsException : WebExceptionBase {
    /// <summary>
    /// Reported as 403 Forbidden with error code "100".
    /// </summary>
    public InvalidCredentialsException() : base("The credentials provided were incorrect") { }

    public override HttpStatusCode StatusCode {
      get { return HttpStatusCode.Forbidden; }
    }

    public override string ErrorCode {
      get { return "100"; }
    }
  }
}
