/*
 * Response body holding an IOAuthException's OAuthMessage as the error field.
 */
namespace SimpleRest.Core.Extensions.OAuth
{
  public class OAuthErrorResponse
  {
    public string error { get; set; }
  }
}
