/*
 * YEAR(date): the four-digit calendar year.
 */
namespace FormulaEngine.Engine.Function.Date
{
    internal class Year : DatePart
    {
        public Year() : base("YEAR") { }

        protected override int Part(System.DateTime date) => date.Year;
    }
}
