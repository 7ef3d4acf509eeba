/*
 * Implements ISNEW. It takes no arguments and answers from the formula context's mode: true in
 * Create mode and false in Edit and Read. Any other mode returns a text result holding a message.
 */
using Antlr4.Runtime;

namespace FormulaEngine.Engine.Function.Object
{
    internal class IsNew : VelririxFunction
    {
        public IsNew() : base("ISNEW", 0) { }

        protected override Result Execute(VelririxExpressionVisitor visitor)
        {
            switch (visitor.FormulaContext.Mode)
            {
                case Mode.Create:
                    return Result.FromValue(true);
                case Mode.Edit:
                case Mode.Read:
                    return Result.FromValue(false);
                default:
                    return Result.FromValue("IsNew() can not be determined because mode is unknown");
            }
        }
    }
}
