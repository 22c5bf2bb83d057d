/*
 * Resource owner username, password and scope for the password-grant hook.
 */
namespace SimpleRest.Core.Extensions.OAuth
{
  public class Credentials
  {
    public string Username { get; set; }
    public string Password { get; set; }
    public string Scope { get; set; }
  }
}
