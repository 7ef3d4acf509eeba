/*
 * MONTH(date): the month number, 1 to 12.
 */
namespace FormulaEngine.Engine.Function.Date
{
    internal class Month : DatePart
    {
        public Month() : base("MONTH") { }

        protected override int Part(System.DateTime date) => date.Month;
    }
}
