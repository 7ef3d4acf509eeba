using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Support;

namespace SelreRia.Models
{
    /// <summary>
    /// The OAuth calls of the auth server, on WebFactory's Auth client: the login code exchanged for tokens, and a
    /// refresh token exchanged for new ones.
    /// </summary>
    public class OAuth
    {
        private const string TokenPath = "/oauth/token";

        /// <summary>
        /// Exchanges the code that the login page handed to velririx://auth/callback for the user's tokens.
        /// </summary>
        /// <param name="code">The authorization code.</param>
        /// <param name="domain">The login domain, or null for the default one.</param>
        /// <param name="authVersion">The version of the login flow the page was opened with.</param>
        /// <returns>The access and refresh tokens.</returns>
        public Task<AuthToken> ExchangeCode(string code, string domain, int authVersion)
        {
            if (string.IsNullOrEmpty(code))
            {
                // An empty code is refused the same way as null.
                throw new ArgumentNullException(nameof(code));
            }

            return RequestToken(new Dictionary<string, string>
            {
                ["grant_type"] = "authorization_code",
                ["code"] = code,
                ["redirect_uri"] = AppConstants.VelririxAuthRedirectUri,
                ["version"] = authVersion.ToString(System.Globalization.CultureInfo.InvariantCulture),
            }, domain);
        }

        /// <summary>
        /// Exchanges a refresh token for new tokens.
        /// </summary>
        /// <param name="refreshToken">The user's refresh token.</param>
        /// <param name="domain">The user's login domain, or null.</param>
        /// <returns>The new access and refresh tokens.</returns>
        /// <exception cref="TokenExpiredException">The refresh token no longer works: the user signs in again, or
        /// is logged out when the server says the session is gone.</exception>
        public Task<AuthToken> RefreshToken(string refreshToken, string domain)
        {
            if (string.IsNullOrEmpty(refreshToken))
            {
                // With no refresh token the user has to sign in again. The false means this is not
                // treated as a lost session.
                throw new TokenExpiredException(false);
            }

            return RequestToken(new Dictionary<string, string>
            {
                ["grant_type"] = "refresh_token",
                ["refresh_token"] = refreshToken,
            }, domain);
        }

        private static async Task<AuthToken> RequestToken(Dictionary<string, string> form, string domain)
        {
            if (!string.IsNullOrEmpty(domain))
            {
                // The domain is sent only when one is given. It is added to the caller's
                // dictionary, which both callers create fresh.
                form["domain"] = domain;
            }

            var client = ServiceContext.Instance.WebFactory.GetClient(WebFactory.Target.Auth);
            using (var response = await client.PostAsync(TokenPath, new FormUrlEncodedContent(form)))
            {
                // The body is read before the status check so a refusal can be examined.
                var data = await response.Content.ReadAsStringAsync();
                // Both 400 and 401 count as a refused token. Any other failure status throws
                // HttpRequestException from EnsureSuccessStatusCode.
                if (response.StatusCode == System.Net.HttpStatusCode.BadRequest || response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    throw new TokenExpiredException(IsSessionGone(data));
                }

                response.EnsureSuccessStatusCode();
                return Parse(data);
            }
        }

        /// <summary>
        /// Reads the tokens of a token response ({access_token, refresh_token, expires_in}).
        /// </summary>
        /// <param name="data">The response's JSON.</param>
        /// <returns>The tokens; the expiry is now plus expires_in seconds (an hour when the server leaves it out).</returns>
        internal static AuthToken Parse(string data)
        {
            var json = JObject.Parse(data);
            var accessToken = json.Value<string>("access_token");
            if (string.IsNullOrEmpty(accessToken))
            {
                throw new HttpRequestException("The auth server answered without an access token");
            }

            // E.g. expires_in 1800 gives an expiry 30 minutes from now, in UTC. A missing value
            // gives 3600.
            var expiresIn = json.Value<double?>("expires_in") ?? 3600;
            return new AuthToken
            {
                AccessToken = accessToken,
                RefreshToken = json.Value<string>("refresh_token"),
                Expiry = DateTime.UtcNow.AddSeconds(expiresIn),
            };
        }

        /// <summary>
        /// Whether a refused refresh says the session is gone for good (invalid token, signed in elsewhere: the codes
        /// VelririxServer logs out on) rather than expired (the user signs in again).
        /// </summary>
        /// <param name="data">The refused response's body.</param>
        internal static bool IsSessionGone(string data)
        {
            try
            {
                var code = JObject.Parse(data).Value<string>("error_code");
                // Only these two error codes mean the session is gone. A body that is not a JSON
                // object, such as an empty one, gives false.
                return code == "704" || code == "710";
            }
            catch (Newtonsoft.Json.JsonException)
            {
                return false;
            }
        }
    }
}
