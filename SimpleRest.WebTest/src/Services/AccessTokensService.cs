/*
 * Issues bearer access tokens for a single hard-coded username and password pair. Each token is
 * stored with an expiry time sixty seconds ahead in a shared static dictionary, which
 * AuthorizationService reads and prunes. Any other credentials raise UnAuthorizedException.
 */
using System.Collections.Generic;
using System;
using SimpleRest.Core.Extensions.OAuth;
using SimpleRest.Core.Extensions.OAuth.Exceptions;

namespace SimpleRest.WebTest.Services
{
    [SimpleRest.Core.Service("accesstokens")]
    public class AccessTokensService : AccessTokenServiceBase<SpecialAccesstoken>
    {

        internal static Dictionary<SpecialAccesstoken, DateTime> AccessTokens = new Dictionary<SpecialAccesstoken, DateTime>();

        public override SpecialAccesstoken CreateAccessToken(Credentials credentials)
        {

            //Example of generating an access token.
            if (credentials.Username == "demo_user" && credentials.Password == "DEMO_PASSWORD_PLACEHOLDER")
            {
                // Local time is used here, matching the DateTime.Now comparison in
                // AuthorizationService, and expires_in below reports the same 60 seconds to the
                // client.
                var expireDt = DateTime.Now.AddSeconds(60.0);

                // access_token is a fresh GUID string, so each successful login yields a new value
                // that the bearer check can match.
                var token = new SpecialAccesstoken
                {
                    expires_in = 60,
                    refresh_token = null,
                    scope = "something",
                    OtherValuesIWant = "something else here",
                    token_type = "bearer",
                    access_token = Guid.NewGuid().ToString()
                };

                // Keyed by the token object itself, so lookups by string must scan the entries, as
                // AuthorizationService does, under the same lock on the dictionary.
                lock (AccessTokens)
                    AccessTokens.Add(token, expireDt);

                return token;
            }
            else
                throw new UnAuthorizedException();
        }


    }


    /// <summary>
    /// Extends the base AccessToken with one extra string property that travels with the issued
    /// token.
    /// </summary>
    public class SpecialAccesstoken : AccessToken
    {

        string otherValuesIWant;

        public string OtherValuesIWant
        {
            get { return otherValuesIWant; }
            set { otherValuesIWant = value; }
        }
    }

}
