/*
 * Tests UriDictionary's query helpers. ParseQueryString splits on '&' and '=' and percent-decodes
 * names and values. CreateQueryString builds an escaped query that ParseQueryString turns back
 * into the same dictionary.
 */
using System.Collections.Generic;
using global::Views;
using Xunit;

namespace SelreRia.Tests.Views
{
    public class UriDictionaryTests
    {
        [Fact]
        public void ParsesAQueryWithOrWithoutItsQuestionMark()
        {
            var withMark = UriDictionary.ParseQueryString("?response_type=code&client_id=abc&redirect_uri=velririx%3A%2F%2Fauth%2Fcallback");
            var without = UriDictionary.ParseQueryString("response_type=code&client_id=abc&redirect_uri=velririx%3A%2F%2Fauth%2Fcallback");

            Assert.Equal("code", withMark["response_type"]);
            Assert.Equal("abc", withMark["client_id"]);
            Assert.Equal("velririx://auth/callback", withMark["redirect_uri"]);
            // The leading '?' is optional: both inputs produce equal dictionaries.
            Assert.Equal(withMark, without);
        }

        [Fact]
        public void LaterNameReplacesEarlierAndBareNameIsEmpty()
        {
            // The empty segment between "&&" is skipped, "b" with no '=' maps to an empty string,
            // the second "a" overwrites the first, and '+' decodes to a space, which leaves two
            // entries.
            var query = UriDictionary.ParseQueryString("a=1&&b&a=two+words");

            Assert.Equal(2, query.Count);
            Assert.Equal("two words", query["a"]);
            Assert.Equal(string.Empty, query["b"]);
        }

        [Fact]
        public void CreatesAnEscapedQueryThatParsesBack()
        {
            var values = new Dictionary<string, string> { ["login_hint"] = "a b@example.com", ["prompt"] = "login" };

            var query = UriDictionary.CreateQueryString(values);

            // Space becomes %20 and '@' becomes %40, the pairs keep insertion order joined by '&',
            // and the string starts with '?'.
            Assert.Equal("?login_hint=a%20b%40example.com&prompt=login", query);
            Assert.Equal(values, UriDictionary.ParseQueryString(query));
            // An empty dictionary gives an empty string, with no '?'.
            Assert.Equal(string.Empty, UriDictionary.CreateQueryString(new Dictionary<string, string>()));
        }
    }
}
