using System;
using System.Globalization;

namespace SelreRia.Utilities
{
    /// <summary>
    /// Culture-free text of the values that the program stores and sends.
    /// </summary>
    public static class StringUtils
    {
        /// <summary>
        /// The invariant text of <paramref name="value"/>.
        /// </summary>
        public static string GetInvariantString(this int value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The invariant text of <paramref name="value"/>.
        /// </summary>
        public static string GetInvariantString(this long value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The invariant text of <paramref name="value"/>: "True" or "False".
        /// </summary>
        public static string GetInvariantString(this bool value)
        {
            // A bool ignores the culture, but the overload keeps every call site the same.
            return value.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The invariant text of <paramref name="value"/>, which parses back to the same number.
        /// </summary>
        public static string GetInvariantString(this double value)
        {
            // "R" keeps every digit that is needed, so double.Parse with the invariant culture
            // gives back the same value, where the default format could round it.
            return value.ToString("R", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The invariant round-trip text of <paramref name="value"/> (ISO 8601, with its kind).
        /// </summary>
        public static string GetInvariantString(this DateTime value)
        {
            // "o" writes the Kind: UTC ends in "Z", Local carries its offset and Unspecified has
            // neither.
            return value.ToString("o", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Text is already culture-free: <paramref name="value"/> itself.
        /// </summary>
        public static string GetInvariantString(this string value)
        {
            // A null text stays null.
            return value;
        }
    }
}
