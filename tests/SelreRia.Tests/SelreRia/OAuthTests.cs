/*
 * Feeds OAuth.Parse sample token bodies and checks the tokens, the expiry it computes from the
 * current time, and the HttpRequestException for a body without access_token. IsSessionGone is
 * checked against sample error bodies.
 */
using System;
using System.Net.Http;
using SelreRia.Models;
using Xunit;

namespace SelreRia.Tests.SelreRia
{
    /// <summary>
    /// The auth server's token answers: the tokens and their expiry, and which refusals end the session for good.
    /// </summary>
    public class OAuthTests
    {
        [Fact]
        public void ReadsTheTokensAndTheirExpiry()
        {
            // Parse reads the clock itself, so Expiry must fall between before and now, each
            // shifted by the lifetime.
            var before = DateTime.UtcNow;

            var token = OAuth.Parse("{\"access_token\":\"a1\",\"refresh_token\":\"r1\",\"expires_in\":7200}");

            Assert.Equal("a1", token.AccessToken);
            Assert.Equal("r1", token.RefreshToken);
            Assert.InRange(token.Expiry, before.AddSeconds(7200), DateTime.UtcNow.AddSeconds(7200));
        }

        [Fact]
        public void GivesAnHourWhenTheServerLeavesTheExpiryOut()
        {
            var before = DateTime.UtcNow;

            // No expires_in means a one-hour lifetime and no refresh token.
            var token = OAuth.Parse("{\"access_token\":\"a1\"}");

            Assert.Null(token.RefreshToken);
            Assert.InRange(token.Expiry, before.AddHours(1), DateTime.UtcNow.AddHours(1));
        }

        [Fact]
        public void RefusesAnAnswerWithoutAccessToken()
        {
            Assert.Throws<HttpRequestException>(() => OAuth.Parse("{\"refresh_token\":\"r1\"}"));
        }

        /// <summary>
        /// Only error codes 704 and 710 end the session. 709, an OAuth error field or a body that
        /// is not JSON do not.
        /// </summary>
        [Theory]
        [InlineData("{\"error_code\":\"704\"}", true)]
        [InlineData("{\"error_code\":\"710\"}", true)]
        [InlineData("{\"error_code\":\"709\"}", false)]
        [InlineData("{\"error\":\"invalid_grant\"}", false)]
        [InlineData("not json", false)]
        public void EndsTheSessionOnlyWhenTheServerSaysItIsGone(string body, bool gone)
        {
            Assert.Equal(gone, OAuth.IsSessionGone(body));
        }
    }
}
