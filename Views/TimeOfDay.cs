/*
 * Picks a greeting word for the current local hour.
 */
using System;

namespace Views
{
    public static class TimeOfDay
    {
        private static readonly string[] Periods = { "morning", "afternoon", "evening" };

        public static string HourOfDayDescription()
        {
            var now = DateTime.Now;
            var greeting = Periods[0];
            // Because the test is strictly greater than 12, hours 0–12 give "morning" (12:45
            // included), 13–17 "afternoon" and 18–23 "evening".
            if (now.Hour > 12)
            {
                greeting = now.Hour < 18 ? Periods[1] : Periods[2];
            }

            return greeting;
        }
    }
}
