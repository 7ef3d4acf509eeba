using System.Security.Cryptography;
using SelreRia.Utilities;
using Xunit;

namespace SelreRia.Tests.SelreRia
{
    /// <summary>
    /// The encryption of the key store and the stored tokens.
    /// </summary>
    public class StringProtectorTests
    {
        [Fact]
        public void DecryptsWithTheSameKeyOnly()
        {
            const string plain = "{\"DB\":\"0f8fad5b-d9cb-469f-a165-70867728950e\"}";

            var encrypted = plain.Base64Encrypt("app-id-1");

            Assert.NotEqual(plain, encrypted);
            Assert.Equal(plain, encrypted.DecryptBase64("app-id-1"));
            Assert.NotEqual(encrypted, plain.Base64Encrypt("app-id-1"));
            Assert.NotEqual(plain, DecryptOrNull(encrypted, "app-id-2"));
        }

        private static string DecryptOrNull(string encrypted, string key)
        {
            try
            {
                return encrypted.DecryptBase64(key);
            }
            catch (CryptographicException)
            {
                return null;
            }
        }
    }
}
