/*
 * Token endpoint request body; CreateToken reads only the fields its grant_type branch needs and
 * ignores the rest.
 */
namespace SimpleRest.Core.Extensions.OAuth
{
  public class AccessTokenRequest
  {
    public string grant_type { get; set; }
    public string code { get; set; }
    public string redirect_uri { get; set; }
    public string client_id { get; set; }
    public string username { get; set; }
    public string password { get; set; }
    public string refresh_token { get; set; }
    public string scope { get; set; }
    public string client_secret { get; set; }
  }
}
