using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Shared.Models
{
    public static class ModelHelper
    {
        /// <summary>
        /// Matches a decoded record id: optional digits, a colon, then at least one character, e.g.
        /// "5:abc" or ":abc".
        /// </summary>
        private static readonly Regex VirtualIdRegex = new Regex(@"^\d*:.+$", RegexOptions.Compiled | RegexOptions.IgnoreCase);

        public static bool ContainsUnicodeCharacter(string input)
        {
            return input.Any(c => c > 255);
        }

        /// <summary>
        /// Encodes "{sourceId}:{remoteId}" as UTF-8 Base64, with nothing before the colon when
        /// sourceId is null. Example: (5, "abc") gives "5:abc", then "NTphYmM=".
        /// </summary>
        public static string GenerateRecordId(int? sourceId, string remoteId)
        {
            return $"{(sourceId == null ? string.Empty : $"{sourceId.Value}")}:{remoteId}".ToBase64(Encoding.UTF8).Replace(@"\/", string.Empty);
        }

        public static string GenerateVirtualId()
        {
            //NOTE: technically we do not need this loop because GUID are unique and counter clash is insignificant, but lets
            //      be more careful about it, a collision would be VERY VERY BAD
            string tempId;

            // Retries until IsVirtualId accepts the value, so a generated id is never taken for a
            // record id.
            do
            {
                tempId = Guid.NewGuid().ToString();
            } while (!IsVirtualId(tempId));

            return tempId;
        }

        public static bool IsBase64String(this string s)
        {
            s = s.Trim();
            // Length must be a multiple of four; up to three '=' may trail.
            return (s.Length % 4 == 0) && System.Text.RegularExpressions.Regex.IsMatch(s, @"^[a-zA-Z0-9\+/]*={0,3}$", RegexOptions.None);
        }

        /// <summary>
        /// True for anything that is not Base64 of "{digits}:{text}"; null counts as not virtual.
        /// </summary>
        public static bool IsVirtualId(string recordId)
        {
            if (recordId == null)
            {
                return false;
            }

            // If the string isn't Base64, or it contains a unicode (i.e. is an emoji),
            // we know it cannot be our format -> virtual ID -> true.
            if (!recordId.IsBase64String() || ContainsUnicodeCharacter(recordId))
            {
                return true;
            }

            // Base64 decode the string
            var decoded = Convert.FromBase64String(recordId);
            string decodedString;
            try
            {
                decodedString = Encoding.UTF8.GetString(decoded);
            }
            catch (Exception)
            {
                return true; // Invalid UTF8 characters -> virtual ID
            }

            // If after decoding the string it seems invalid, there's something wrong
            // and we'll default to "virtual" just to be safe.
            if (string.IsNullOrWhiteSpace(decodedString))
            {
                return true;
            }

            // Now let's check with regex that the id has the format of {SourceId}:{Id}.
            var matches = VirtualIdRegex.Matches(decodedString);
            return matches.Count == 0;
        }

        public static string ToBase64(this string text, Encoding encoding)
        {
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }

            return Convert.ToBase64String(encoding.GetBytes(text));
        }
    }
}
