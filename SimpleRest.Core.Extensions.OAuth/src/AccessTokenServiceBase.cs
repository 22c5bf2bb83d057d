/*
 * Serves the oAuth 2.0 token endpoint by routing each request, according to its grant_type, to one
 * of four virtual hooks: two CreateAccessToken overloads, ReIssueAccessToken and
 * GrantAnonymousAccessToken. Every hook throws NotImplementedException unless a subclass overrides
 * it, so a deriving service must implement each grant it intends to support. T is the token type
 * the endpoint returns; it must derive from AccessToken and have a parameterless constructor. The
 * non-generic AccessTokenServiceBase fixes T to AccessToken. Unrecognised grants, including a
 * missing one, end in UnsupportedGrantTypeException.
 */
using System;
using System.Net;
using HttpStatusCode = System.Net.HttpStatusCode;
using SimpleRest.Core.Extensions.Documentation;
using SimpleRest.Core.Extensions.OAuth.Exceptions;

namespace SimpleRest.Core.Extensions.OAuth
{
  [GeneralDescription("Endpoint allowing oAuth 2.0 access tokens to be created.")]
  [LinkDescription("http://tools.ietf.org/html/rfc6749", Description = "oAuth RFC 6749, issued October 2012.")]
  public abstract class AccessTokenServiceBase<T> : 
    ServiceBase
    where T : AccessToken, new()
  {
    /// <summary>
    ///   Create an oAuth 2.0 access token.  Requests made to this endpoint should always be done 'server to server' and never 'client to server'.  Upon successfully requesting an access token the access token issued should be secured and never visible to client's.  A successful response should yield an oAuth 2.0 compliant access token.
    /// </summary>
    /// <returns>The server response to this request.</returns>
    [GeneralDescription("Create an oAuth 2.0 access token.  Requests made to this endpoint should always be done 'server to server' and never 'client to server'.  Upon successfully requesting an access token the access token issued should be secured and never visible to client's.  A successful response should yield an oAuth 2.0 compliant access token.")]
    [WebPost(UriTemplate = "")]
    [StatusCodeDescription(ErrorCode = "unsupported_grant_type", StatusCode = HttpStatusCode.BadRequest, Description = "Returned when a grant_type was received and is not supported.")]
    [StatusCodeDescription(ErrorCode = "invalid_scope", StatusCode = HttpStatusCode.BadRequest, Description = "Returned when a scope value was received and is not supported.")]
    [StatusCodeDescription(ErrorCode = "access_denied", StatusCode = HttpStatusCode.BadRequest, Description = "Returned when the request is denied.")]
    [StatusCodeDescription(ErrorCode = "unauthorized", StatusCode = HttpStatusCode.Unauthorized, Description = "Returned when the request is not authorized.")]
    [ParameterDescription("code", typeof(string), true, Description = "Located in the content body, this field is optional in all cases except for when the grant_type parameter is set to authorization_code.  This value should contain a valid and non-expired authorization code obtained by this system.")]
    [ParameterDescription("redirect_uri", typeof(string), true, Description = "Located in the content body, this field is optional in all cases except for when the grant_type parameter is set to authorization_code.  This value should contain the redirect_uri value provided in the authorization code request made to this system.")]
    [ParameterDescription("client_id", typeof(string), true, Description = "Located in the content body, this field is optional in all cases except for when the grant_type parameter is set to authorization_code.  This value should contain the client_id parameter given to the consumer by this system.")]
    [ParameterDescription("username", typeof(string), true, Description = "Located in the content body, this field is optional in all cases except for when the grant_type parameter is set to password.  This value should contain the resource owner username given to the consumer by this system.")]
    [ParameterDescription("password", typeof(string), true, Description = "Located in the content body, this field is optional in all cases except for when the grant_type parameter is set to password.  This value should contain the resource owner password given to the consumer by this system.")]
    [ParameterDescription("refresh_token", typeof(string), true, Description = "Located in the content body, this field is optional in all cases and only honored when the grant_type parameter is set to refresh_token.  This value should contain the refresh token issued to the client on a previous successful access token request.")]
    [ParameterDescription("scope", typeof(string[]), true, Description = "Located in the content body, this field is optional in all cases and only honored when the grant_type parameter is set to either client_credentials, password, or refresh_token.  This value should contain a list of space-delimited, case-sensitive strings.  The strings are defined by the authorization server owned by this system.")]
    [ParameterDescription("client_secret", typeof(string), true, Description = "Located in the content body, this field is optional in all cases and only honored when the grant_type parameter is set to refresh_token.  This value should contain the client secret issued to them by this system.")]
    [ParameterDescription("grant_type", typeof(string), false, Description = "Located in the content body, this field specifies the type of access token request grant type which can be one of the following: authorization_code, refresh_token, password, or client_credentials.  Each of these grant types are described in the oAuth 2.0 RFC documentation.")]
    [LinkDescription("http://tools.ietf.org/html/rfc6749#section-4.1.3", Description = "Access Token Request: authorization_code")]
    [LinkDescription("http://tools.ietf.org/html/rfc6749#section-4.3.2", Description = "Access Token Request: password")]
    [LinkDescription("http://tools.ietf.org/html/rfc6749#section-4.4.2", Description = "Access Token Request: client_credentials")]
    [LinkDescription("http://tools.ietf.org/html/rfc6749#section-6", Description = "Access Token Request: refresh_token")]
    [LinkDescription("http://tools.ietf.org/html/rfc6749#section-3.3", Description = "Access Token Scope")]
    public T CreateToken([HttpBody]AccessTokenRequest request)
    {
      // An empty or missing grant_type is rejected here, before the ToLower calls below, so it
      // surfaces as unsupported_grant_type and not as a null dereference.
      if (string.IsNullOrEmpty(request.grant_type))
      {
        throw new UnsupportedGrantTypeException();
      }
      // Matching uses lowercased comparison, so "Authorization_Code" and "AUTHORIZATION_CODE" both
      // take this branch.
      if (request.grant_type.ToLower() == "authorization_code")
      {
        // Only code, redirect_uri and client_id are forwarded; client_secret and scope are not
        // passed to this overload.
        return CreateAccessToken(request.code, request.redirect_uri, request.client_id);
      }
      if (request.grant_type.ToLower() == "refresh_token")
      {
        // scope is forwarded as received and may be null, which matches the hook's default value.
        return ReIssueAccessToken(request.refresh_token, request.client_id, request.client_secret, request.scope);
      }
      if (request.grant_type.ToLower() == "password")
      {
        // The password grant packs username, password and scope into Credentials and calls the
        // one-argument overload.
        return CreateAccessToken(new Credentials
        {
          Username = request.username,
          Password = request.password,
          Scope = request.scope
        });
      }
      // Case-insensitive like the branches above.
      if (request.grant_type.ToLower() == "client_credentials")
      {
        // No request field reaches this hook; client_id and client_secret are not passed on.
        return GrantAnonymousAccessToken();
      }
      // Any other value, for example "implicit", falls through to this throw.
      throw new UnsupportedGrantTypeException();
    }

    /// <summary>
    /// Create an access token using an authorization code.
    /// </summary>
    public virtual T CreateAccessToken(string authorizationCode, string redirectUri, string clientId)
    {
      // Hook for the authorization_code grant; without an override, such a request ends in
      // NotImplementedException.
      throw new NotImplementedException();
    }

    /// <summary>
    ///   Create an access token using resource owner credentials.
    /// </summary>
    public virtual T CreateAccessToken(Credentials credentials)
    {
      // Hook for the password grant; without an override, such a request ends in
      // NotImplementedException.
      throw new NotImplementedException();
    }

    /// <summary>
    /// Hook for the refresh_token grant; scope is optional and defaults to null.
    /// </summary>
    public virtual T ReIssueAccessToken(string refreshToken, string clientId, string clientSecret, string scope = null)
    {
      throw new NotImplementedException();
    }

    /// <summary>
    /// Hook for the client_credentials grant; it receives no request data, so any client checks
    /// must come from elsewhere.
    /// </summary>
    public virtual T GrantAnonymousAccessToken()
    {
      throw new NotImplementedException();
    }
  }

  /// <summary>
  /// Access token service base class.
  /// </summary>
  public abstract class AccessTokenServiceBase : AccessTokenServiceBase<AccessToken>
  {
  }
}
