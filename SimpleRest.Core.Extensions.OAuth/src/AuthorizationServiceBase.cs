using System;
using SimpleRest.Core.Extensions.Documentation;
using SimpleRest.Core.Extensions.OAuth.Exceptions;
using System.Net;
using HttpStatusCode = System.Net.HttpStatusCode;
namespace SimpleRest.Core.Extensions.OAuth
{
  /// <summary>
  /// Represents a base class for service endpoints dedicated to oAuth 2.0 authorization_code and implicit grant authorization requests.
  /// </summary>
  [LinkDescription("http://tools.ietf.org/html/rfc6749", Description = "oAuth RFC 6749, issued October 2012.")]
  [GeneralDescription("Create an authorization code indicating a successful log in.")]
  public abstract class AuthorizationServiceBase : 
    ServiceBase, 
    IAuthorizationAuthority
  {
    /// <summary>
    /// Create an authorization code by providing appropriate oAuth 2.0 request parameters.  Upon submission of a successful request this endpoint will respond with a 302 redirect to the appropriate redirect_url with the appropriate response parameters contained within the redirect url provided.
    /// </summary>
    [GeneralDescription("Create an authorization code by providing appropriate oAuth 2.0 request parameters.  Upon submission of a successful request this endpoint will respond with a 302 redirect to the appropriate redirect_url with the appropriate response parameters contained within the redirect url provided.")]
    [WebGet(UriTemplate = "?response_type={responseType}&client_id={clientId}&redirect_uri={redirectUri}&scope={scope}&state={state}")]
    [ParameterDescription("response_type", typeof(string), false, Description="Located in the uri, this field indicates the type of authorization request that should be executed.  Possible response_type values include: code and token.")]
    [ParameterDescription("client_id", typeof(string), false, Description="Located in the uri, this field should contain the client_id issued by this system.")]
    [ParameterDescription("redirect_uri", typeof(string), true, Description="Located in the uri, this field should contain the absolute uri that should be redirected to upon execution of a successful request.")]
    [ParameterDescription("scope", typeof(string[]), true, Description="Located in the uri, this field should contain the scope of the request.  This value should contain a list of space-delimited, case-sensitive strings.  The strings are defined by the authorization server owned by this system.")]
    [ParameterDescription("state", typeof(string), true, Description="Located in the uri, this field is recommended but not required.  This value should be an opaque value used by the client to maintain the state between the request and the callback.  Upon execution of a successful request the response should contain this value which is used to help for preventing cross-site request forgery.")]
    [StatusCodeDescription(ErrorCode="access_denied", Description="Access denied.", StatusCode=HttpStatusCode.Unauthorized)]
    [StatusCodeDescription(ErrorCode="invalid_scope", Description="Scope value was received and is not supported.", StatusCode=HttpStatusCode.BadRequest)]
    [StatusCodeDescription(ErrorCode="server_error", Description="An internal server has occured.", StatusCode=HttpStatusCode.InternalServerError)]
    [StatusCodeDescription(ErrorCode="temporarily_unavailable", Description="Service is temporarily unavailable.", StatusCode=HttpStatusCode.ServiceUnavailable)]
    [StatusCodeDescription(ErrorCode="unauthorized_client", Description="Requesting client is not authorized.", StatusCode=HttpStatusCode.Unauthorized)]
    [StatusCodeDescription(ErrorCode="unsupported_response_type", Description="response_type provided is not supported", StatusCode=HttpStatusCode.BadRequest)]
    [LinkDescription("http://tools.ietf.org/html/rfc6749#section-4.1.1", Description="Authorization Request: code")]
    [LinkDescription("http://tools.ietf.org/html/rfc6749#section-4.2.1", Description="Authorization Request: token")]
    [LinkDescription("http://tools.ietf.org/html/rfc6749#section-3.3", Description="Scope")]

    public OperationResponse Authorize(string responseType, string clientId, string redirectUri, string scope, string state)
    {
      var errorCode = "";
      string errorUri = null, errorDescription = "";
      
      if (string.IsNullOrEmpty(redirectUri))
      {
        return new OperationResponse(HttpStatusCode.BadRequest);
      }

      if (string.IsNullOrEmpty(responseType) || string.IsNullOrEmpty(clientId) || Request.Uri.ToLower().Contains(redirectUri.Replace("http://", "").Replace("https://", "").ToLower()))
      {
        throw new AccessDeniedException();
      }
      else
      {
        try
        {
          var authorizationCode = CreateAuthorizationCode(new AuthorizationRequest(responseType, clientId, redirectUri, state, scope));

          //https://tools.ietf.org/html/rfc6749#section-4.1.2

          var redirectTo = (redirectUri.TrimEnd(new[] {'/', '\\'})) + (redirectUri.Contains("?") ? "&" : "?") + string.Format("code={0}", authorizationCode);

          if (!string.IsNullOrEmpty(state))
            redirectTo += string.Format("&state={0}", Uri.EscapeDataString(state));

          return OperationResponse.Redirect(redirectTo);
        }
        catch (AccessDeniedException adEx)
        {
          errorCode = "access_denied";

          if (!string.IsNullOrEmpty(adEx.ErrorUri))
            errorUri = adEx.ErrorUri;

          errorDescription = adEx.Message;
        }
        catch (InvalidScopeException isEx)
        {
          errorCode = "invalid_scope";

          if (!string.IsNullOrEmpty(isEx.ErrorUri))
            errorUri = isEx.ErrorUri;

          errorDescription = isEx.Message;
        }
        catch (ServerErrorException serverEx)
        {
          errorCode = "server_error";

          if (!string.IsNullOrEmpty(serverEx.ErrorUri))
            errorUri = serverEx.ErrorUri;

          errorDescription = serverEx.Message;
        }
        catch (TemporarilyUnavailableException tmpEx)
        {
          errorCode = "temporarily_unavailable";

          if (!string.IsNullOrEmpty(tmpEx.ErrorUri))
            errorUri = tmpEx.ErrorUri;

          errorDescription = tmpEx.Message;
        }
        catch (UnAuthorizedClientException unAuthEx)
        {
          errorCode = "unauthorized_client";

          if (!string.IsNullOrEmpty(unAuthEx.ErrorUri))
            errorUri = unAuthEx.ErrorUri;

          errorDescription = unAuthEx.Message;
        }
        catch (UnsupportedResponseTypeException unsuppEx)
        {
          errorCode = "unsupported_response_type";

          if (!string.IsNullOrEmpty(unsuppEx.ErrorUri))
            errorUri = unsuppEx.ErrorUri;

          errorDescription = unsuppEx.Message;
        }
        catch (Exception)
        {
          errorCode = "server_error";
          errorDescription = new ServerErrorException().Message;
        }
      }
      var redirectToFail = (redirectUri.TrimEnd(new[] {'/', '\\'})) + (redirectUri.Contains("?") ? "&" : "?") + string.Format("error={0}&error_description={1}", errorCode, Uri.EscapeDataString(errorDescription));
      
      if (!string.IsNullOrEmpty(errorUri))
        redirectToFail += string.Format("&error_uri={0}", Uri.EscapeDataString(errorUri));

      return OperationResponse.Redirect(redirectToFail);
    }

    /// <summary>
    /// Create an authorization code to be submitted back in response to an authorization code request.
    /// </summary>
    public virtual string CreateAuthorizationCode(AuthorizationRequest authorizeRequest)
    {
      throw new NotImplementedException();
    }

    /// <summary>
    /// Determine if the system is authorized to grant a resource to the requesting user.
    /// </summary>
    /// <param name="bearerToken">Hold your bearer token that is being analyzed for access via a protected resource.</param>
    /// <param name="protectedResource">Holds the protected resource being requested.</param>
    /// <param name="targetOperation">Holds the operation associated with the request.</param>
    /// <returns>A value indicating true will carry the request forward normally, while a value of false will fail the request with a 401 response.</returns>
    public virtual bool IsAuthorized(BearerToken bearerToken, string protectedResource, Operation targetOperation)
    {
      throw new NotImplementedException();
    }

    /// <summary>
    /// Determine if the system is authorized to grant a resource to the requesting user.
    /// </summary>
    /// <param name="token">Holds the passed mac token used to authenticate against the system.</param>
    /// <param name="protectedResource">Hold the protected resource being requested.</param>
    /// <param name="targetOperation">Holds the operation associated with the request.</param>
    /// <returns>A value indicating true will carry the request forward normally, while a value of false will fail the request with a 401 response.</returns>
    public virtual bool IsAuthorized(MacToken token, string protectedResource, Operation targetOperation)
    {
      throw new NotImplementedException();
    }
  }
}
