/*
 * Equality helpers used for value comparisons that handle nulls and compare strings and integers
 * against a list.
 */
namespace Shared.Utils
{
    using System.Collections;

    internal static class CompareUtils
    {
        /// <summary>
        /// Only string and int arguments are searched, and each uses the element's Equals. The
        /// string "5" therefore never matches the int 5, and a long, a double or null always
        /// returns false.
        /// </summary>
        public static bool ContainsIntegerOrString(ArrayList items, object obj)
        {
            switch (obj)
            {
                case string _:
                    foreach (var item in items)
                    {
                        if (item.Equals((string)obj))
                        {
                            return true;
                        }
                    }
                    break;
                case int _:
                    foreach (var item in items)
                    {
                        if (item.Equals((int)obj))
                        {
                            return true;
                        }
                    }
                    break;
            }

            return false;
        }
        /// <summary>
        /// Two nulls are equal and a single null is unequal; otherwise the result is
        /// obj1.Equals(obj2), so the comparison follows the first object's Equals.
        /// </summary>
        public static bool CompareObjects(object obj1, object obj2)
        {
            if (obj1 == null && obj2 == null)
            {
                return true;
            }

            if (obj1 == null || obj2 == null)
            {
                return false;
            }

            return obj1.Equals(obj2);
        }
    }
}
