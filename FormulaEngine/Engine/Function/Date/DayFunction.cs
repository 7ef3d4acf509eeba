/*
 * DAY(date): the day of the month, 1 to 31.
 */
namespace FormulaEngine.Engine.Function.Date
{
    internal class Day : DatePart
    {
        public Day() : base("DAY") { }

        protected override int Part(System.DateTime date) => date.Day;
    }
}
