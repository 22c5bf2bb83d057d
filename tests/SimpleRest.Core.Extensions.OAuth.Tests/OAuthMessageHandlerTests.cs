/*
 * Drives Pipeline.ExecuteOperation directly, with in-memory requests and no routing, against
 * sample services set up through ApplyOAuthWorkflow. The tests check the status, the content and
 * what the authorization authority received. Parallel runs are turned off for the assembly because
 * one test changes a static RouteUtility flag and registers a service through
 * ServiceDiscoveryFactory. That state outlives the test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using SimpleRest.Core.Extensions.Media;
using SimpleRest.Core.Extensions.OAuth.Exceptions;
using SimpleRest.Core.Routing;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SimpleRest.Core.Extensions.OAuth.Tests
{
  /// <summary>
  /// A GET request with no body, no route data and a fixed client address, so only the
  /// Authorization header can vary between runs.
  /// </summary>
  internal class TestRequest : IHttpRequestMessage
  {
    public TestRequest(string uri, string authorization = null)
    {
      Uri = uri;
      Headers = new List<Header>();
      // An empty string still adds the header, with an empty value; that is distinct from passing
      // no header.
      if (authorization != null)
        Headers.Add(new Header("Authorization", authorization));
    }

    public Stream Content { get; set; }
    public List<Header> Headers { get; set; }
    public string Uri { get; set; }
    public string Verb { get; set; } = "GET";
    public List<Cookie> Cookies { get; set; } = new List<Cookie>();
    public string UserHostAddress => "127.0.0.1";
    public RouteInformation RouteInformation => null;

    public TestRequest WithJson(string json)
    {
      Verb = "POST";
      Headers.Add(new Header("Content-Type", "application/json"));
      Content = new MemoryStream(Encoding.UTF8.GetBytes(json));
      return this;
    }
  }

  internal static class Http
  {
    public static IHttpResponseMessage Run(Type service, string method, Configuration configuration, IHttpRequestMessage request)
    {
      // No route information is given, and the method is found by name alone, so operation names
      // on the sample services must be unique.
      return new Pipeline(service).ExecuteOperation(service.GetMethod(method), request, null, configuration);
    }

    public static IHttpResponseMessage Run(Type service, string method, Configuration configuration, string authorization = null)
    {
      // The fixed uri has no query string, so no parameter is bound from the query.
      return Run(service, method, configuration, new TestRequest("http://localhost/test", authorization));
    }

    public static string ErrorOf(IHttpResponseMessage response)
    {
      // The test fails unless the content is exactly an OAuthErrorResponse; its error field is
      // returned for comparison.
      var body = Assert.IsType<OAuthErrorResponse>(response.Content);
      return body.error;
    }
  }

  /// <summary>
  /// Keeps the arguments of the last call, overwritten on each call. Accept decides the answer for
  /// both token kinds, so a test can tell which overload ran from which field was set.
  /// </summary>
  internal class RecordingAuthority : IAuthorizationAuthority
  {
    public bool Accept;
    public BearerToken Bearer;
    public MacToken Mac;
    public string Resource;
    public Operation Operation;

    public bool IsAuthorized(BearerToken bearerToken, string protectedResource, Operation targetOperation)
    {
      Bearer = bearerToken; Resource = protectedResource; Operation = targetOperation;
      return Accept;
    }

    public bool IsAuthorized(MacToken token, string protectedResource, Operation targetOperation)
    {
      Mac = token; Resource = protectedResource; Operation = targetOperation;
      return Accept;
    }
  }

  /// <summary>
  /// Only Secret is protected, under "orders". Scope throws an OAuth error and Plain throws an
  /// ordinary exception, so the error mapping can be compared.
  /// </summary>
  [Service("oauth-handler-orders")]
  public class OrdersService : ServiceBase
  {
    [WebGet(UriTemplate = "secret"), ProtectedResource(ResourceKey = "orders")]
    public string Secret() { return "secret"; }

    [WebGet(UriTemplate = "open")]
    public string Open() { return "open"; }

    [WebGet(UriTemplate = "scope")]
    public string Scope() { throw new InvalidScopeException(); }

    [WebGet(UriTemplate = "plain")]
    public string Plain() { throw new InvalidOperationException("not oauth"); }
  }

  /// <summary>
  /// The protection sits on the class and not on the method, and the tests show it still applies to
  /// Get with the key "vault".
  /// </summary>
  [Service("oauth-handler-vault"), ProtectedResource(ResourceKey = "vault")]
  public class VaultService : ServiceBase
  {
    [WebGet(UriTemplate = "")]
    public string Get() { return "vault"; }
  }

  [Service("oauth-handler-authority")]
  public class RegisteredAuthorizationService : AuthorizationServiceBase
  {
    /// <summary>
    /// This accepts only the token "good", and only for the "orders" resource.
    /// </summary>
    public override bool IsAuthorized(BearerToken bearerToken, string protectedResource, Operation targetOperation)
    {
      return bearerToken.Value == "good" && protectedResource == "orders";
    }
  }

  public class OAuthMessageHandlerTests
  {
    private static Configuration Configure(IAuthorizationAuthority authority, bool errorBody = true)
    {
      var configuration = new Configuration();
      // The errorBody flag decides whether OAuth errors get a body; with false the content stays
      // null, as shown at the end of the file.
      configuration.ApplyOAuthWorkflow(authority, errorBody);
      return configuration;
    }

    [Fact]
    public void UnprotectedOperation_RunsWithoutAuthorizationHeader()
    {
      var authority = new RecordingAuthority();
      var response = Http.Run(typeof(OrdersService), "Open", Configure(authority));

      Assert.Equal(HttpStatusCode.OK, response.StatusCode);
      Assert.Equal("open", response.Content);
      // The authority is never consulted for an unprotected operation.
      Assert.Null(authority.Bearer);
    }

    [Fact]
    public void ProtectedOperationOrService_WithoutAuthorizationValue_Answers401()
    {
      var authority = new RecordingAuthority { Accept = true };
      var configuration = Configure(authority);

      Assert.Equal(HttpStatusCode.Unauthorized, Http.Run(typeof(OrdersService), "Secret", configuration).StatusCode);
      Assert.Equal(HttpStatusCode.Unauthorized, Http.Run(typeof(VaultService), "Get", configuration).StatusCode);
      // An empty Authorization value is treated like a missing header and answers 401, not 400.
      Assert.Equal(HttpStatusCode.Unauthorized, Http.Run(typeof(OrdersService), "Secret", configuration, "").StatusCode);
      Assert.Null(authority.Bearer);
    }

    [Fact]
    public void HeaderWithoutValueOrWithUnknownScheme_Answers400()
    {
      var authority = new RecordingAuthority { Accept = true };
      var configuration = Configure(authority);

      var noValue = Http.Run(typeof(OrdersService), "Secret", configuration, "Bearer");
      // A scheme name with no token and an unknown scheme both answer 400 before the authority is
      // asked.
      var unknown = Http.Run(typeof(OrdersService), "Secret", configuration, "Basic dXNlcjpwYXNz");

      Assert.Equal(HttpStatusCode.BadRequest, noValue.StatusCode);
      Assert.Equal(HttpStatusCode.BadRequest, unknown.StatusCode);
      Assert.Equal("invalid_request", Http.ErrorOf(unknown));
      Assert.Null(authority.Bearer);
    }

    [Fact]
    public void BearerToken_IsJudgedByTheHandedAuthority()
    {
      var authority = new RecordingAuthority { Accept = true };
      var configuration = Configure(authority);

      // The scheme name is matched without case, so "bearer" works as "Bearer" does.
      var accepted = Http.Run(typeof(OrdersService), "Secret", configuration, "bearer abc123");
      Assert.Equal(HttpStatusCode.OK, accepted.StatusCode);
      Assert.Equal("secret", accepted.Content);
      Assert.Equal("abc123", authority.Bearer.Value);
      Assert.Equal("orders", authority.Resource);
      Assert.Equal(typeof(OrdersService).GetMethod("Secret"), authority.Operation.TargetMethod);

      Assert.Equal(HttpStatusCode.OK, Http.Run(typeof(VaultService), "Get", configuration, "Bearer v1").StatusCode);
      // A key from the class-level attribute reaches the authority in the same way as a key from
      // the method.
      Assert.Equal("vault", authority.Resource);

      authority.Accept = false;
      var refused = Http.Run(typeof(OrdersService), "Secret", configuration, "Bearer abc123");
      Assert.Equal(HttpStatusCode.Unauthorized, refused.StatusCode);
    }

    [Fact]
    public void BearerToken_WithoutHandedAuthority_IsJudgedByRegisteredAuthorizationService()
    {
      // The flag is switched off and the service registered before the call; both are static,
      // which is why parallel runs are disabled.
      RouteUtility.IsNativeRouteRegistrationEnabled = false;
      ServiceDiscoveryFactory.RegisterService(typeof(RegisteredAuthorizationService), new Configuration());
      var configuration = new Configuration();
      // No authority is passed here, and the results show the registered AuthorizationServiceBase
      // doing the judging.
      configuration.ApplyOAuthWorkflow();

      var accepted = Http.Run(typeof(OrdersService), "Secret", configuration, "Bearer good");
      var refused = Http.Run(typeof(OrdersService), "Secret", configuration, "Bearer bad");

      Assert.Equal(HttpStatusCode.OK, accepted.StatusCode);
      Assert.Equal("secret", accepted.Content);
      Assert.Equal(HttpStatusCode.Unauthorized, refused.StatusCode);
    }

    [Fact]
    public void MacHeader_FieldsAreParsedForTheAuthority()
    {
      var authority = new RecordingAuthority { Accept = true };
      var header = "MAC id=\"h480djs93hd8\", nonce=\"264095:dj83hs9s\", mac=\"SLDJd4mg43cjQfElUs3Qub4L6xE=\", ts=\"1336363200\", ext=\"extra\"";

      var response = Http.Run(typeof(OrdersService), "Secret", Configure(authority), header);

      Assert.Equal(HttpStatusCode.OK, response.StatusCode);
      Assert.Null(authority.Bearer);
      // Each quoted field of the MAC header arrives without its quotes, and the bearer overload is
      // not called.
      Assert.Equal("h480djs93hd8", authority.Mac.id);
      Assert.Equal("264095:dj83hs9s", authority.Mac.nonce);
      Assert.Equal("SLDJd4mg43cjQfElUs3Qub4L6xE=", authority.Mac.mac);
      Assert.Equal("1336363200", authority.Mac.ts);
      Assert.Equal("extra", authority.Mac.ext);
      Assert.Equal("orders", authority.Resource);
    }

    [Fact]
    public void OAuthError_ResponseBodyCarriesTheOAuthMessage()
    {
      var configuration = Configure(new RecordingAuthority());

      var scope = Http.Run(typeof(OrdersService), "Scope", configuration);
      Assert.Equal(HttpStatusCode.BadRequest, scope.StatusCode);
      Assert.Equal("invalid_scope", Http.ErrorOf(scope));
      var json = new StreamReader(new JsonMediaTypeFormatter().Serialize(scope.Content)).ReadToEnd();
      // The serialized body holds only the error member.
      Assert.Equal("{\"error\":\"invalid_scope\"}", json);

      // A protected call without a header also carries an OAuth body, here with error
      // "unauthorized".
      Assert.Equal("unauthorized", Http.ErrorOf(Http.Run(typeof(OrdersService), "Secret", configuration)));

      var plain = Http.Run(typeof(OrdersService), "Plain", configuration);
      // A non-OAuth exception keeps the pipeline's default handling: 500 and null content.
      Assert.Equal(HttpStatusCode.InternalServerError, plain.StatusCode);
      Assert.Null(plain.Content);

      var withoutOverride = Http.Run(typeof(OrdersService), "Scope", Configure(new RecordingAuthority(), errorBody: false));
      Assert.Equal(HttpStatusCode.BadRequest, withoutOverride.StatusCode);
      // With the error body turned off, the OAuth status still comes through but the content stays
      // null.
      Assert.Null(withoutOverride.Content);
    }
  }
}
