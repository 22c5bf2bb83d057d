namespace SimpleRest.Core.Extensions.OAuth
{
  /// <summary>
  /// Represents an authorization request.
  /// </summary>
  public sealed class AuthorizationRequest
  {
    /// <summary>
    /// Initializes a new instance of <see cref="AuthorizationRequest"/>.
    /// </summary>
    internal AuthorizationRequest(string responseType, string clientId, string redirectUri, string state, string scope)
    {
      // Values are stored as given, with no checks. Only code in this assembly can construct a
      // request, but any caller may still change every property through the public setters.
      ResponseType = responseType;
      ClientId = clientId;
      RedirectUri = redirectUri;
      State = state;
      Scope = scope;
    }

    /// <summary>
    /// Hoklds the response_type paramter as received from the client.
    /// </summary>
    public string ResponseType { get; set; }

    /// <summary>
    /// Holds the client_id paramter as received from the client.
    /// </summary>
    public string ClientId { get; set; }

    /// <summary>
    /// Holds the redirect_uri paramter as received from the client.
    /// </summary>
    public string RedirectUri { get; set; }

    /// <summary>
    /// Holds the state paramter as received from the client.
    /// </summary>
    public string State { get; set; }

    /// <summary>
    /// Holds the scope paramter as received from the client.
    /// </summary>
    public string Scope { get; set; }
  }
}
