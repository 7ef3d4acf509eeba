using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace SelreRia.Utilities
{
    /// <summary>
    /// Encrypts text with a key (AES-256 with a random IV, the key hashed with SHA-256) into Base64, and back.
    /// </summary>
    public static class StringProtector
    {
        /// <summary>
        /// Encrypts <paramref name="plain"/> with <paramref name="key"/>: Base64 of the IV followed by the cipher text.
        /// </summary>
        public static string Base64Encrypt(this string plain, string key)
        {
            if (plain == null)
            {
                return null;
            }

            using (var aes = CreateAes(key))
            {
                // A new IV on every call, so the same text and key give a different output each
                // time. It goes in front of the cipher text because decryption reads it from
                // there.
                aes.GenerateIV();
                using (var output = new MemoryStream())
                {
                    output.Write(aes.IV, 0, aes.IV.Length);
                    // The CryptoStream writes its last padded block only when it is disposed, so
                    // the output must not be read inside this block.
                    using (var crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        var bytes = Encoding.UTF8.GetBytes(plain);
                        crypto.Write(bytes, 0, bytes.Length);
                    }

                    // ToArray still returns the bytes after the CryptoStream has closed the
                    // MemoryStream.
                    return Convert.ToBase64String(output.ToArray());
                }
            }
        }

        /// <summary>
        /// Decrypts what <see cref="Base64Encrypt"/> made of a text with the same <paramref name="key"/>.
        /// </summary>
        public static string DecryptBase64(this string encrypted, string key)
        {
            if (encrypted == null)
            {
                return null;
            }

            var data = Convert.FromBase64String(encrypted);
            using (var aes = CreateAes(key))
            {
                // The IV is one block: a BlockSize of 128 bits gives 16 bytes. Data shorter than
                // that makes Array.Copy throw.
                var iv = new byte[aes.BlockSize / 8];
                Array.Copy(data, iv, iv.Length);
                aes.IV = iv;
                using (var decryptor = aes.CreateDecryptor())
                {
                    // Only the bytes after the IV are decrypted. A wrong key usually fails here on
                    // the padding.
                    var plain = decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length);
                    return Encoding.UTF8.GetString(plain);
                }
            }
        }

        private static Aes CreateAes(string key)
        {
            var aes = Aes.Create();
            using (var sha = SHA256.Create())
            {
                // A null key is hashed like an empty one. SHA-256 always gives 32 bytes, so a key
                // of any length becomes an AES-256 key.
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(key ?? string.Empty));
            }

            return aes;
        }
    }
}
