/*
 * Formula function that combines a date argument and an "HH:mm" time string into one DateTime. The
 * date may be a DateTime or epoch milliseconds; any other type, or a time that does not parse,
 * yields an error result.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using FormulaEngine.Engine;

namespace Shared.Salesflow.Formula.Function
{
    public class VelririxDateTime : SalesflowAwareFunction
    {
        // VelririxDateTime(dateCalendarField, timeField)
        public VelririxDateTime() : base(nameof(VelririxDateTime), argumentCount: 2)
        {
        }

        protected override Result Execute(SalesflowFormulaContext formulaContext, List<Result> results)
        {
            var dateResult = results[0].Value;
            DateTime finalDate;
            switch (dateResult)
            {
                case DateTime date:
                    finalDate = date.Date;
                    break;
                // A long is read as Unix epoch milliseconds and converted through UTC, so the
                // calendar day taken is the UTC day.
                case long unixTimeMilliseconds:
                    finalDate = DateTimeOffset.FromUnixTimeMilliseconds(unixTimeMilliseconds).UtcDateTime;
                    break;
                default:
                    return Result.FromError($"Unsupported date component in function: {FunctionName}");
            }


            var timeString = results[1].Value as String;
            if (timeString != null &&
                DateTime.TryParseExact(timeString, "HH:mm", CultureInfo.InvariantCulture, DateTimeStyles.None,
                    out var time))
            {
                // Seconds are always zero; for example, the time string "09:30" gives hour 9 and
                // minute 30 on the date's year, month and day.
                var finalTime = new DateTime(finalDate.Year, finalDate.Month, finalDate.Day, time.Hour, time.Minute, 0);
                return Result.FromValue(finalTime, FormulaFieldType.DateTime);
            }

            return Result.FromError("Couldn't parse time component in function: " + FunctionName);
        }
    }
}
