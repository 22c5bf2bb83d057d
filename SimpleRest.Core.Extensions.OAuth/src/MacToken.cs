/*
 * Fields parsed from a MAC-scheme Authorization header; each field is empty when absent.
 */
namespace SimpleRest.Core.Extensions.OAuth
{
  public class MacToken
  {
    public string id { get; set; }
    public string ts { get; set; }
    public string mac { get; set; }
    public string nonce { get; set; }
    public string ext { get; set; }
  }
}
