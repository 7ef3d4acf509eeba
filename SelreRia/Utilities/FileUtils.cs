using System;
using System.IO;
using System.Security.Cryptography;

namespace SelreRia.Utilities
{
    /// <summary>
    /// File helpers.
    /// </summary>
    public static class FileUtils
    {
        /// <summary>
        /// The MD5 hash of the file at <paramref name="path"/>, as lower-case hex.
        /// </summary>
        public static string GetMd5Hash(string path)
        {
            using (var md5 = MD5.Create())
            using (var stream = File.OpenRead(path))
            {
                // The 16-byte hash prints as "0A-1B-...". Dropping the dashes and lowering the
                // case gives 32 hex characters.
                return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", string.Empty).ToLowerInvariant();
            }
        }
    }
}
