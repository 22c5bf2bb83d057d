/*
 * Exercises the OAuth base classes through two stub services: the token service writes the
 * arguments each override received into Ran, and the authorization service keeps the request it
 * was given in Seen and can be set to throw. Serve makes a configuration hand out one chosen
 * instance, so after Http.Run the test can read what the pipeline did to that same object.
 * Authorize builds a fresh configuration and request for each call, and Location checks for a 302
 * and returns the redirect target. The token tests check which override each grant type reaches
 * and how OAuth exceptions become 400 answers with an error code. The authorize tests check the
 * redirect query and the cases that must answer without redirecting.
 */
using System;
using System.Linq;
using System.Net;
using System.Web;
using SimpleRest.Core.Extensions.Media;
using SimpleRest.Core.Extensions.OAuth.Exceptions;
using Xunit;

namespace SimpleRest.Core.Extensions.OAuth.Tests
{
  /// <summary>
  /// Each override joins its arguments with spaces into Ran, so one string tells both which
  /// override ran and what it got; the returned token names its source for the HTTP-level asserts.
  /// </summary>
  [Service("oauth-tokens")]
  public class RecordingTokenService : AccessTokenServiceBase
  {
    public string Ran;

    public override AccessToken CreateAccessToken(string authorizationCode, string redirectUri, string clientId)
    {
      Ran = "code " + authorizationCode + " " + redirectUri + " " + clientId;
      // The code "expired" is how the endpoint test gets an InvalidGrantException raised from
      // inside an override.
      if (authorizationCode == "expired")
        throw new InvalidGrantException();
      return new AccessToken { access_token = "from-code" };
    }

    public override AccessToken CreateAccessToken(Credentials credentials)
    {
      Ran = "password " + credentials.Username + " " + credentials.Password + " " + credentials.Scope;
      return new AccessToken { access_token = "from-password" };
    }

    /// <summary>
    /// When scope is left null, the concatenation puts an empty string in its place, so Ran then
    /// ends with a trailing space.
    /// </summary>
    public override AccessToken ReIssueAccessToken(string refreshToken, string clientId, string clientSecret, string scope = null)
    {
      Ran = "refresh " + refreshToken + " " + clientId + " " + clientSecret + " " + scope;
      return new AccessToken { access_token = "from-refresh" };
    }

    public override AccessToken GrantAnonymousAccessToken()
    {
      Ran = "anonymous";
      return new AccessToken { access_token = "anonymous" };
    }
  }

  /// <summary>
  /// Seen is set before the Throw check, so a call that fails still records the request it
  /// received; the fixed code "C0DE" is what the redirect asserts look for.
  /// </summary>
  [Service("oauth-authorize")]
  public class CodeIssuingService : AuthorizationServiceBase
  {
    public Exception Throw;
    public AuthorizationRequest Seen;

    public override string CreateAuthorizationCode(AuthorizationRequest authorizeRequest)
    {
      Seen = authorizeRequest;
      if (Throw != null)
        throw Throw;
      return "C0DE";
    }
  }

  public class OAuthServiceBaseTests
  {
    private const string Callback = "redirect_uri=http%3A%2F%2Fclient.example%2Fcb%2F";

    /// <summary>
    /// Replaces the instance factory with one that ignores the requested type, so every type
    /// resolves to this object.
    /// </summary>
    private static T Serve<T>(T instance, Configuration configuration) where T : ServiceBase
    {
      configuration.CreateServiceInstance = type => instance;
      return instance;
    }

    /// <summary>
    /// A new configuration per call keeps one test's service instance from answering another's
    /// request.
    /// </summary>
    private static IHttpResponseMessage Authorize(CodeIssuingService service, string query)
    {
      var configuration = new Configuration();
      Serve(service, configuration);
      var request = new TestRequest("http://auth.local/oauth-authorize?" + query);
      return Http.Run(typeof(CodeIssuingService), "Authorize", configuration, request);
    }

    /// <summary>
    /// Single throws when the response has no Location header or has more than one.
    /// </summary>
    private static string Location(IHttpResponseMessage response)
    {
      Assert.Equal(HttpStatusCode.Found, response.StatusCode);
      return response.ResponseHeaders.Single(d => d.Key == "Location").Value;
    }

    [Fact]
    public void CreateToken_DispatchesOnGrantType()
    {
      var service = new RecordingTokenService();
      // Ran is reset before each request, so a value left by an earlier case can't satisfy a later
      // assert.
      Func<AccessTokenRequest, string> run = request =>
      {
        service.Ran = null;
        service.CreateToken(request);
        return service.Ran;
      };

      Assert.Equal("code c1 http://client/cb app", run(new AccessTokenRequest { grant_type = "authorization_code", code = "c1", redirect_uri = "http://client/cb", client_id = "app" }));
      Assert.Equal("refresh r1 app s3cret read", run(new AccessTokenRequest { grant_type = "refresh_token", refresh_token = "r1", client_id = "app", client_secret = "s3cret", scope = "read" }));
      // The capitalized "Password" still reaches the credentials override, so the test expects the
      // grant type match to ignore case for this value.
      Assert.Equal("password ann pw read", run(new AccessTokenRequest { grant_type = "Password", username = "ann", password = "pw", scope = "read" }));
      Assert.Equal("anonymous", run(new AccessTokenRequest { grant_type = "client_credentials" }));
      // Both an unknown grant type and a missing one are expected to throw
      // UnsupportedGrantTypeException.
      Assert.Throws<UnsupportedGrantTypeException>(() => run(new AccessTokenRequest { grant_type = "implicit" }));
      Assert.Throws<UnsupportedGrantTypeException>(() => run(new AccessTokenRequest()));
      // Ran is still null after the two refused requests, which shows no override ran before the
      // throw.
      Assert.Null(service.Ran);
    }

    [Fact]
    public void TokenEndpoint_ReadsTheJsonBodyAndAnswersOAuthErrors()
    {
      var configuration = new Configuration();
      // The JSON formatter is needed for the endpoint to read the request bodies sent with
      // WithJson.
      configuration.MediaTypeFormatters.Add(new JsonMediaTypeFormatter());
      configuration.ApplyOAuthWorkflow(new RecordingAuthority());
      Serve(new RecordingTokenService(), configuration);

      // A password grant in a JSON body is expected to answer 200 with the AccessToken from the
      // credentials override.
      var issued = Http.Run(typeof(RecordingTokenService), "CreateToken", configuration,
        new TestRequest("http://localhost/oauth-tokens").WithJson("{\"grant_type\":\"password\",\"username\":\"ann\",\"password\":\"pw\"}"));
      var refused = Http.Run(typeof(RecordingTokenService), "CreateToken", configuration,
        new TestRequest("http://localhost/oauth-tokens").WithJson("{\"grant_type\":\"implicit\"}"));

      Assert.Equal(HttpStatusCode.OK, issued.StatusCode);
      Assert.Equal("from-password", Assert.IsType<AccessToken>(issued.Content).access_token);
      // The unsupported grant type becomes a 400 whose error field carries the OAuth code instead
      // of an exception.
      Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
      Assert.Equal("unsupported_grant_type", Http.ErrorOf(refused));

      var expired = Http.Run(typeof(RecordingTokenService), "CreateToken", configuration,
        new TestRequest("http://localhost/oauth-tokens").WithJson("{\"grant_type\":\"authorization_code\",\"code\":\"expired\"}"));
      Assert.Equal(HttpStatusCode.BadRequest, expired.StatusCode);
      Assert.Equal("invalid_grant", Http.ErrorOf(expired));
    }

    [Fact]
    public void Authorize_RedirectsWithCodeAndState()
    {
      var service = new CodeIssuingService();

      // The state from the query is copied onto the redirect beside the issued code.
      var location = Location(Authorize(service, "response_type=code&client_id=app1&" + Callback + "&scope=read&state=xyz"));

      Assert.Equal("http://client.example/cb?code=C0DE&state=xyz", location);
      Assert.Equal("code", service.Seen.ResponseType);
      Assert.Equal("app1", service.Seen.ClientId);
      Assert.Equal("http://client.example/cb/", service.Seen.RedirectUri);
      Assert.Equal("read", service.Seen.Scope);
      Assert.Equal("xyz", service.Seen.State);

      // Without a state parameter the redirect carries only the code; with a callback that already
      // has a query (app=1), the code is appended after it with &.
      Assert.Equal("http://client.example/cb?code=C0DE", Location(Authorize(new CodeIssuingService(), "response_type=code&client_id=app1&" + Callback)));
      Assert.Equal("http://client.example/cb?app=1&code=C0DE", Location(Authorize(new CodeIssuingService(), "response_type=code&client_id=app1&redirect_uri=http%3A%2F%2Fclient.example%2Fcb%3Fapp%3D1")));
    }

    [Fact]
    public void Authorize_WithoutRedirectUri_Answers400()
    {
      var service = new CodeIssuingService();

      // Without redirect_uri there is nowhere to send the client, so the answer is a plain 400
      // with no Location header, and the service is never called.
      var response = Authorize(service, "response_type=code&client_id=app1&state=xyz");

      Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
      Assert.Empty(response.ResponseHeaders);
      Assert.Null(service.Seen);
    }

    [Fact]
    public void Authorize_Failures_RedirectWithTheirError()
    {
      // The OAuth exception's code, message and URI are expected as error, error_description and
      // error_uri in the redirect query; ParseQueryString decodes them for comparison.
      var scopeError = new InvalidScopeException("http://auth.local/docs/scope");
      var invalidScope = HttpUtility.ParseQueryString(new Uri(Location(Authorize(
        new CodeIssuingService { Throw = scopeError }, "response_type=code&client_id=app1&" + Callback))).Query);
      Assert.Equal("invalid_scope", invalidScope["error"]);
      Assert.Equal(scopeError.Message, invalidScope["error_description"]);
      Assert.Equal("http://auth.local/docs/scope", invalidScope["error_uri"]);

      // An exception that isn't an OAuth one is still redirected to the client, as server_error
      // with the default ServerErrorException message and no error_uri.
      var unexpected = Location(Authorize(new CodeIssuingService { Throw = new InvalidOperationException("boom") }, "response_type=code&client_id=app1&" + Callback));
      Assert.StartsWith("http://client.example/cb?", unexpected);
      var serverError = HttpUtility.ParseQueryString(new Uri(unexpected).Query);
      Assert.Equal("server_error", serverError["error"]);
      Assert.Equal(new ServerErrorException().Message, serverError["error_description"]);
      Assert.Null(serverError["error_uri"]);
    }

    [Fact]
    public void Authorize_WithoutClientId_AnswersWithoutRedirecting()
    {
      var service = new CodeIssuingService();

      // With no client_id the answer is 401 without a redirect, and the service is not reached.
      var denied = Authorize(service, "response_type=code&" + Callback);

      Assert.Equal(HttpStatusCode.Unauthorized, denied.StatusCode);
      Assert.Empty(denied.ResponseHeaders);
      Assert.Null(service.Seen);
    }
  }
}
