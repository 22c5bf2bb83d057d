/*
 * Answers every request with 404 Not Found and writes no body; it holds no per-request state, so
 * IsReusable returns true.
 */
namespace SimpleRest.Core.Routing.Handlers {
  using System.Web;

  public class UriNotFoundHttpHandler : IHttpHandler {
    private readonly string Uri;

    public UriNotFoundHttpHandler(string uri) {
      Uri = uri;
    }

    public bool IsReusable {
      get { return true; }
    }

    public void ProcessRequest(HttpContext context) {
      context.Response.StatusCode = (int)System.Net.HttpStatusCode.NotFound;
    }
  }
}
