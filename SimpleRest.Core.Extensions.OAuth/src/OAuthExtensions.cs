using System;
using System.Linq;
using SimpleRest.Core.Extensions.OAuth.Exceptions;
using SimpleRest.Core.Routing;

namespace SimpleRest.Core.Extensions.OAuth
{
  /// <summary>
  /// Holds extension methods used to enabled oAuth 2.0 functionality.
  /// </summary>
  public static class OAuthExtensions
  {
    public static void AppendOAuthErrorHandling(this Configuration config)
    {
      // Combining keeps any handlers already set, or works when none is set yet, and runs this one
      // last, so its body replaces content set earlier. Each call adds another copy.
      config.ErrorHandler = config.ErrorHandler + ErrorHandler;
    }

    private static void ErrorHandler(ErrorHandlerEventArgs e)
    {
      // Only exceptions implementing IOAuthException are rewritten, and others keep the response
      // earlier handlers produced. An empty OAuthMessage also leaves the content unchanged.
      if (e.Exception.GetType().GetInterface(typeof(IOAuthException).FullName) != null)
      {
        var ex = e.Exception as IOAuthException;
        if (ex != null)
        {
          if (!string.IsNullOrEmpty(ex.OAuthMessage))
          {
            e.ResponseMessage.Content = new OAuthErrorResponse { error = ex.OAuthMessage };
          }
        }
      }
    }

    /// <summary>
    /// Apply the OAuthWorkflow message and error handler overrides to the workflow.
    /// </summary>
    public static void ApplyOAuthWorkflow(this Configuration config, bool applyOAuthResponseOverride = true)
    {
      ApplyOAuthWorkflow(config, null, applyOAuthResponseOverride);
    }

    /// <summary>
    /// Apply the OAuthWorkflow message and error handler overrides to the workflow.
    /// </summary>
    public static void ApplyOAuthWorkflow(this Configuration config, IAuthorizationAuthority authorizationService, bool applyOAuthResponseOverride = true)
    {
      if (config.MessageHandlers == null)
      {
        config.MessageHandlers = new System.Collections.Generic.List<IHttpMessageHandler>();
      }

      // The list is created when absent. This type check stops a second call from adding another
      // OAuthMessageHandler, so the first authority passed is the one kept.
      if (!config.MessageHandlers.Any(d => d is OAuthMessageHandler))
      {
        config.MessageHandlers.Add(new OAuthMessageHandler(authorizationService));
      }

      if (applyOAuthResponseOverride)
      {
        config.AppendOAuthErrorHandling();
      }
    }

    /// <summary>
    /// Apply the OAuthWorkflow message and error handler overrides to the workflow.
    /// </summary>
    public static void ApplyOAuthWorkflow<T>(this Configuration config, bool applyOAuthResponseOverride = true) where T: IAuthorizationAuthority, new()
    {
      if (config.MessageHandlers == null)
      {
        config.MessageHandlers = new System.Collections.Generic.List<IHttpMessageHandler>();
      }

      if (!config.MessageHandlers.Any(d => d is OAuthMessageHandler))
      {
        config.MessageHandlers.Add(new OAuthMessageHandler<T>());
      }

      if (applyOAuthResponseOverride)
      {
        config.AppendOAuthErrorHandling();
      }
    }
  }
}
