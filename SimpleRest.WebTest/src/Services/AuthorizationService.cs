/*
 * Authorizes bearer tokens by finding them among the tokens AccessTokensService stored and
 * comparing their expiry with the current time, removing an expired entry when found. MAC tokens
 * are passed straight to the base class.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using SimpleRest.Core.Extensions.OAuth;
using SimpleRest.Core.Extensions.OAuth.Exceptions;
using SimpleRest.Core;

namespace SimpleRest.WebTest.Services
{
    [Service("authorization")]
    public class AuthorizationService : AuthorizationServiceBase
    {
        public override bool IsAuthorized(BearerToken bearerToken, string protectedResource, Operation targetOperation)
        {
            // A null or empty value is rejected before the shared dictionary is locked.
            if (string.IsNullOrEmpty(bearerToken.Value))
                return false;

            try
            {
                lock (AccessTokensService.AccessTokens)
                {
                    // With no match, FirstOrDefault yields a default pair whose Value is
                    // DateTime.MinValue and whose Key is null, so the expiry test below is true
                    // for unknown tokens too.
                    var token = AccessTokensService.AccessTokens.FirstOrDefault(d => d.Key.access_token == bearerToken.Value);

                    //Remove access tokens that have expired.
                    if (token.Value <= DateTime.Now)
                    {
                        // For an unknown token the key is null, and Dictionary.Remove throws
                        // ArgumentNullException, which the catch turns into false.
                        AccessTokensService.AccessTokens.Remove(token.Key);
                        return false;
                    }
                }
            }
            catch
            {
                // Any exception during lookup or removal denies access rather than letting the
                // call fail.
                return false;
            }

            // Reached only when a matching token's expiry is still later than now.
            return true;
        }

        public override bool IsAuthorized(MacToken token, string protectedResource, Operation targetOperation)
        {
            return base.IsAuthorized(token, protectedResource, targetOperation);
        }
    }
}
