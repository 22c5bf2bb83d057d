/*
 * Guards requests whose target method or service carries ProtectedResourceAttribute. It reads the
 * Authorization header, splits the scheme from the credential, and asks an IAuthorizationAuthority
 * whether that credential may reach the attribute's ResourceKey. The authority is the one given to
 * the constructor; if none was given, it is a new instance of the first registered non-abstract
 * AuthorizationServiceBase route, looked up on every request. A failure is signalled by throwing
 * UnAuthorizedException or InvalidRequestException, while success and unprotected requests both
 * return null. The generic subclass supplies its authority through new T().
 */
using System;
using System.Linq;
using System.Reflection;
using SimpleRest.Core.Extensions.OAuth.Exceptions;
using SimpleRest.Core.Routing;

namespace SimpleRest.Core.Extensions.OAuth
{
  /// <summary>
  /// Message handler supporting oAuth 2.0 workflow.
  /// </summary>
  public class OAuthMessageHandler : IHttpMessageHandler
  {
    /// <summary>
    /// Null when the parameterless constructor is used, which sends Execute into the per-request
    /// route lookup.
    /// </summary>
    protected readonly IAuthorizationAuthority AuthorizationAuthority;

    public OAuthMessageHandler()
    {
    }

    public OAuthMessageHandler(IAuthorizationAuthority authorizationAuthority)
      : this()
    { AuthorizationAuthority = authorizationAuthority; }

    public ExecuteResponseHandler Execute(MessageHandlerContext requestContext)
    {
      ProtectedResourceAttribute prAttr = null;
      // Requests with no resolved target method are not checked.
      if (requestContext.TargetOperation == null || requestContext.TargetOperation.TargetMethod == null)
      {
        return null;
      }
      // A method-level attribute takes precedence over the service-level one.
      prAttr = GetProtectedResourceAttribute(requestContext.TargetOperation.TargetMethod);

      if (prAttr == null)
      {
        prAttr = GetProtectedResourceAttribute(requestContext.TargetService);
        if (prAttr == null)
        {
          return null;
        }
      }

      // The header name is matched case-insensitively, and only the first matching header is used.
      var authHeader = requestContext.Request.Headers.FirstOrDefault(d => d.Key.ToLower().Equals("authorization"));

      string authHeaderValue = null;

      if (authHeader != null && !string.IsNullOrEmpty(authHeader.Value))
      {
        authHeaderValue = authHeader.Value;
      }

      if (authHeaderValue == null)
      {
        throw new UnAuthorizedException();
      }

      // Splitting on single spaces means "Bearer abc" gives a scheme and a credential, while
      // "Bearer" alone gives one part and ends in invalid_request.
      var authParts = authHeaderValue.Split(new[] { ' ' });

      if (authParts.Length < 2)
      {
        throw new InvalidRequestException();
      }

      var schemeType = authParts[0].Trim();
      
      authHeaderValue = "";

      // Rejoins everything after the scheme, so 'MAC id="a", ts="1"' yields the scheme MAC and the
      // credential 'id="a", ts="1"'.
      for (var indx = 1; indx < authParts.Length; indx++)
      {
        authHeaderValue += authParts[indx] + " ";
      }
      authHeaderValue = authHeaderValue.Trim();

      ServiceRoute authSvcRoute = null;
      IAuthorizationAuthority service = null;

      if (AuthorizationAuthority == null)
      {
        // Picks the first registered service type that derives from AuthorizationServiceBase and
        // is not abstract.
        authSvcRoute = RouteUtility.GetRegisteredServices().FirstOrDefault(d => typeof(AuthorizationServiceBase).IsAssignableFrom(d.ServiceType) && !d.ServiceType.IsAbstract);

        if (authSvcRoute == null)
        {
          throw new UnAuthorizedException();
        }

        service = authSvcRoute.Configuration.CreateServiceInstance(authSvcRoute.ServiceType) as AuthorizationServiceBase;
      }
      else
      {
        service = AuthorizationAuthority;
      }

      bool isValid = false;

      // The scheme is compared case-insensitively, so "Bearer" and "BEARER" take the same branch.
      switch (schemeType.ToLower())
      {
        case ("bearer"):
          isValid = service.IsAuthorized(new BearerToken { Value = authHeaderValue }, prAttr.ResourceKey, requestContext.TargetOperation);
          break;
        case ("mac"):
          var id = "";
          var nonce = "";
          var mac = "";
          var ts = "";
          var ext = "";
          // The MAC credential is a comma-separated list of key=value pairs; empty entries between
          // commas are dropped.
          var tokens = authHeaderValue.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
          for (var indx = 0; indx < tokens.Length; indx++)
          {
            var token = tokens[indx];
            // The split happens only at the first '=', so 'nonce="b=c"' gives the key nonce and
            // the value b=c.
            var parts = token.Split(new[] { '=' }, 2, StringSplitOptions.RemoveEmptyEntries);

            // An entry consisting only of '=' splits into nothing and is skipped.
            if (parts.Length <= 0)
            {
              continue;
            }
            // Trimming removes the space left after each comma; keys are then compared in lower
            // case, unknown keys are ignored, and a repeated key keeps its last value.
            var tokenId = parts[0].Trim();
            var tokenValue = "";
            if (parts.Length > 1)
            {
              // Surrounding quotes and spaces are removed, so '"a"' becomes a, and a key without
              // '=' gets an empty value.
              tokenValue = parts[1].Trim(new[] { ' ', '"' });
            }

            if (tokenId.ToLower() == "id")
            {
              id = tokenValue;
            }

            if (tokenId.ToLower() == "nonce")
            {
              nonce = tokenValue;
            }

            if (tokenId.ToLower() == "mac")
            {
              mac = tokenValue;
            }

            if (tokenId.ToLower() == "ext")
            {
              ext = tokenValue;
            }

            if (tokenId.ToLower() == "ts")
            {
              ts = tokenValue;
            }
          }

          isValid = service.IsAuthorized(new MacToken { ext = ext, id = id, mac = mac, nonce = nonce, ts = ts }, prAttr.ResourceKey, requestContext.TargetOperation);
          break;
        default:
          throw new InvalidRequestException();
      }

      // A false answer from the authority becomes a 401.
      if (!isValid)
      {
        throw new UnAuthorizedException();
      }

      // Null here means the request passed the check.
      return null;
    }

    /// <summary>
    /// Includes inherited attributes and returns the first ProtectedResourceAttribute found, or
    /// null if there is none.
    /// </summary>
    private ProtectedResourceAttribute GetProtectedResourceAttribute(Type type)
    {
      foreach (var customAttr in type.GetCustomAttributes(true))
      {
        if (customAttr is ProtectedResourceAttribute)
        {
          return customAttr as ProtectedResourceAttribute;
        }
      }
      return null;
    }

    /// <summary>
    /// Same search as the type overload, applied to the target method.
    /// </summary>
    private ProtectedResourceAttribute GetProtectedResourceAttribute(MethodInfo method)
    {
      foreach (var customAttr in method.GetCustomAttributes(true))
      {
        if (customAttr is ProtectedResourceAttribute)
        {
          return customAttr as ProtectedResourceAttribute;
        }
      }
      return null;
    }
  }


  /// <summary>
  /// Represent a message handler implementation of <see cref="OAuthMessageHandler"/>.
  /// </summary>
  public class OAuthMessageHandler<T> : OAuthMessageHandler
    where T : IAuthorizationAuthority, new()
  {
    /// <summary>
    /// A single T is created per handler instance and reused for every request.
    /// </summary>
    public OAuthMessageHandler()
      : base(new T())
    {
    }
  }
}
