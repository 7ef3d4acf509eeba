using SelreRia.Utilities;
using Xunit;

namespace SelreRia.Tests.SelreRia
{
    /// <summary>
    /// velririx:// links: which kind each one is, and its query parameters.
    /// </summary>
    public class ProtocolUtilsTests
    {
        /// <summary>
        /// Scheme and host match in any case, and a trailing slash is optional, but the path must
        /// match whole: loginpage is not login, and auth/other is not the callback. Other schemes,
        /// text that is not a link, and null give false for all three.
        /// </summary>
        [Theory]
        [InlineData("velririx://login/?domain=acme.my.salesforce.com&version=2", true, false, false)]
        [InlineData("VELRIRIX://login?domain=acme.my.salesforce.com", true, false, false)]
        [InlineData("velririx://auth/callback?code=aPrx4sgoM2Nd", false, true, false)]
        [InlineData("velririx://auth/callback/?error=access_denied", false, true, false)]
        [InlineData("velririx://assistant", false, false, true)]
        [InlineData("velririx://auth/other?code=1", false, false, false)]
        [InlineData("https://login/?domain=acme", false, false, false)]
        [InlineData("velririx://loginpage/", false, false, false)]
        [InlineData("not a link", false, false, false)]
        [InlineData(null, false, false, false)]
        public void TellsWhatALinkAsksFor(string url, bool login, bool authCallback, bool assistant)
        {
            Assert.Equal(login, ProtocolUtils.IsLogin(url));
            Assert.Equal(authCallback, ProtocolUtils.IsAuthCallback(url));
            Assert.Equal(assistant, ProtocolUtils.IsAssistant(url));
        }

        [Fact]
        public void ReadsTheLoginParameters()
        {
            var query = ProtocolUtils.GetQueryParams("velririx://login/?domain=acme.my.salesforce.com&version=2");

            Assert.Equal("acme.my.salesforce.com", query["domain"]);
            Assert.Equal("2", query["version"]);
        }

        [Fact]
        public void DecodesTheAuthCallbackParameters()
        {
            // Percent escapes are decoded, so %20 becomes a space, and a name absent from the
            // query reads as null rather than throwing.
            var query = ProtocolUtils.GetQueryParams("velririx://auth/callback?error=access_denied&error_description=end-user%20denied%20authorization");

            Assert.Null(query["code"]);
            Assert.Equal("access_denied", query["error"]);
            Assert.Equal("end-user denied authorization", query["error_description"]);
        }

        [Fact]
        public void LinkWithoutQueryHasNoParameters()
        {
            // A link with no query string yields an empty collection, not null.
            Assert.Empty(ProtocolUtils.GetQueryParams("velririx://assistant"));
        }
    }
}
