/*
 * TODAY(): midnight of the current UTC date, so near midnight it can differ from the local date.
 */
namespace FormulaEngine.Engine.Function.Date
{
    internal class Today : VelririxFunction
    {
        public Today() : base("TODAY") { }

        protected override Result Execute(VelririxExpressionVisitor visitor)
        {
            return Result.FromValue(System.DateTime.UtcNow.Date, FormulaFieldType.Date);
        }
    }
}
