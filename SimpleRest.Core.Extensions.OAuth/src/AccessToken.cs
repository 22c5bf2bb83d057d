/*
 * Token response data, with snake_case property names matching the oAuth 2.0 token response
 * fields.
 */
namespace SimpleRest.Core.Extensions.OAuth
{
  public class AccessToken
  {
    public string access_token { get; set; }
    public string token_type { get; set; }
    public int? expires_in { get; set; }
    public string refresh_token { get; set; }
    public string scope { get; set; }
  }
}
