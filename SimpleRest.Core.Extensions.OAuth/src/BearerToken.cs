/*
 * Credential text following the Bearer scheme in an Authorization header.
 */
namespace SimpleRest.Core.Extensions.OAuth
{
  public class BearerToken
  {
    public string Value { get; set; }
  }
}
