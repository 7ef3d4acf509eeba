/*
 * NOW(): the current date and time in UTC, not local time, typed as DateTime.
 */
namespace FormulaEngine.Engine.Function.Date
{
    internal class Now : VelririxFunction
    {
        public Now() : base("NOW") { }

        protected override Result Execute(VelririxExpressionVisitor visitor)
        {
            return Result.FromValue(System.DateTime.UtcNow, FormulaFieldType.DateTime);
        }
    }
}
