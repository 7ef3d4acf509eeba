/*
 * Earliest and latest dates that the views allow for display.
 */
using System;

namespace Views
{
    public static class UiUtils
    {
        public static DateTime MaxDisplayDate { get; } = new DateTime(4000, 12, 31);
        public static DateTime MinDisplayDate { get; } = new DateTime(1700, 1, 1);
    }
}
