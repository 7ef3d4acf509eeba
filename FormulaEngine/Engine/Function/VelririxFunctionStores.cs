/*
 * Maps function names to VelririxFunction instances and defines the base class through which each
 * function is validated and run. The registry merges operators, standard functions and custom
 * functions into one dictionary keyed by lowercased name. That dictionary is built lazily on the
 * first access to Instance, and Add forces a rebuild by replacing the lazy loader. Evaluate checks
 * the argument count, visits each argument expression and validates the results. It then reaches
 * the most specific Execute overload that the function overrides.
 */
using System.Collections.Generic;
using System.Linq;
using Antlr4.Runtime;

using FormulaEngine.Engine.Function.Conditional;
using FormulaEngine.Engine.Function.Logical;
using FormulaEngine.Engine.Function.Math;
using FormulaEngine.Engine.Function.Text;
using FormulaEngine.Engine.Function.Object;
using FormulaEngine.Engine.Function.Date;

using FormulaEngine.Parser.Generated;

namespace FormulaEngine.Engine.Function
{
    public class VelririxFunctionStore
    {
        /// <summary>
        /// Merged first, so a standard or custom function with the same lowercased name replaces an
        /// entry from here.
        /// </summary>
        private static readonly Dictionary<string, VelririxFunction> Operators = new Dictionary<string, VelririxFunction>();

        /// <summary>
        /// Only the values are used; the builder re-keys each function by its lowercased
        /// FunctionName.
        /// </summary>
        private static readonly Dictionary<string, VelririxFunction> StandardFunctions =
            new Dictionary<string, VelririxFunction>
            {
                {"IF", new If()},
                {"CASE", new Case()},
                {"AND", new And()},
                {"OR", new Or()},
                {"NOT", new Not()},
                {"TEXT", new Text.Text()},
                {"BEGINS", new Begins()},
                {"CONTAINS", new Contains()},
                {"REGEX", new RegEx()},
                {"ISPICKVAL", new IsPickval()},
                {"ABS", new Abs()},
                {"CEILING", new Ceiling()},
                {"FLOOR", new Floor()},
                {"MOD", new Mod()},
                {"ISBLANK", new IsBlank()},
                {"ISNULL", new IsNull()},
                {"ISNUMBER", new IsNumber()},
                {"BLANKVALUE", new BlankValue()},
                {"NULLVALUE", new NullValue()},
                {"ISNEW", new IsNew()},
                {"ISCHANGED", new IsChanged()},
                {"PRIORVALUE", new PriorValue()},
                {"TODAY", new Today()},
                {"NOW", new Now()},
                {"DAY", new Day()},
                {"MONTH", new Month()},
                {"YEAR", new Year()},
                {"DATE", new Date.Date()},
                {"DATEVALUE", new DateValue()},
                {"DATETIMEVALUE", new DateTimeValue()}
            };

        /// <summary>
        /// Merged last, so a custom function whose lowercased name matches a standard one overrides
        /// it in the built store.
        /// </summary>
        private static readonly Dictionary<string, VelririxFunction> CustomFunctions = new Dictionary<string, VelririxFunction>();

        private readonly Dictionary<string, VelririxFunction> _store;

        private VelririxFunctionStore(Dictionary<string, VelririxFunction> store)
        {
            _store = store;
        }

        /// <summary>
        /// The factory reads all three dictionaries only when Value is first accessed, so the store
        /// includes whatever custom functions were registered by then.
        /// </summary>
        private static System.Lazy<VelririxFunctionStore> LazyLoader()
        {
            return new System.Lazy<VelririxFunctionStore>(() =>
            {
                var builder = new Builder();

                foreach (var function in Operators.Values)
                {
                    builder.Add(function);
                }

                foreach (var function in StandardFunctions.Values)
                {
                    builder.Add(function);
                }

                foreach (var function in CustomFunctions.Values)
                {
                    builder.Add(function);
                }

                return builder.Build();
            });
        }

        public static VelririxFunctionStore Instance => Lazy.Value;

        internal VelririxFunction Get(string functionName)
        {
            // The lookup lowercases the name, so "if" and "If" resolve alike. An unknown name
            // yields an UnsupportedFunction instead of null.
            return !_store.TryGetValue(functionName.ToLower(), out var value) ? new UnsupportedFunction(functionName) : value;
        }

        /// <summary>
        /// Registers functions by lowercased name and ignores a name that is already registered, so
        /// the first registration wins. Reset then drops the built store so the next access to
        /// Instance includes the additions.
        /// </summary>
        public static void Add(params VelririxFunction[] functions)
        {
            foreach (var function in functions)
            {
                var key = function.FunctionName.ToLower();
                if (!CustomFunctions.ContainsKey(key))
                {
                    CustomFunctions.Add(key, function);
                }
            }

            Reset();
        }

        /// <summary>
        /// This does not call Reset, so a store that was already built keeps the cleared functions
        /// until Reset runs.
        /// </summary>
        internal static void Clear()
        {
            CustomFunctions.Clear();
        }

        internal static void Reset()
        {
            Lazy = LazyLoader();
        }

        private class Builder
        {
            private readonly Dictionary<string, VelririxFunction> _functions = new Dictionary<string, VelririxFunction>();

            public Builder Add(VelririxFunction function)
            {
                _functions[function.FunctionName.ToLower()] = function;
                return this;
            }

            public VelririxFunctionStore Build()
            {
                return new VelririxFunctionStore(_functions);
            }
        }

        private static System.Lazy<VelririxFunctionStore> Lazy = LazyLoader();
    }

    /// <summary>
    /// Base for formula functions: a subclass passes a name and either an exact argument count or
    /// one of the negative markers, then overrides an Execute overload.
    /// </summary>
    public abstract class VelririxFunction
    {

        /// <summary>
        /// The markers are negative so they cannot clash with real counts: -1 allows any count, -2
        /// an even count and -3 an odd count.
        /// </summary>
        protected const int VariableArgumentCount = -1;
        protected const int EvenArgumentCount = -2;
        protected const int OddArgumentCount = -3;

        protected VelririxFunction(string functionName, int argumentCount = 0)
        {
            FunctionName = functionName;
            ArgumentCount = argumentCount;
        }

        /// <summary>
        /// The overloads forward from most to fewest parameters, so a subclass overrides only the
        /// one it needs. A function that overrides none returns "Not implemented."
        /// </summary>
        protected virtual Result Execute(VelririxExpressionVisitor visitor, ParserRuleContext context, List<Result> results)
        {
            return Execute(visitor, results);
        }

        protected virtual Result Execute(VelririxExpressionVisitor visitor, List<Result> results)
        {
            return Execute(visitor);
        }

        protected virtual Result Execute(VelririxExpressionVisitor visitor)
        {
            return Result.FromError("Not implemented.");
        }

        public Result Evaluate(VelririxExpressionVisitor visitor, ParserRuleContext context)
        {
            return context is VelririxGrammarParser.ParameterizedFunctionContext pfc ? ValidateAndExecuteFunction(visitor, pfc) : Execute(visitor);
        }

        protected virtual Result ValidateAndExecuteFunction(VelririxExpressionVisitor visitor, VelririxGrammarParser.ParameterizedFunctionContext context)
        {
            var expressions = context.expr();
            // Arity is checked before any argument is visited, so a call with the wrong count
            // evaluates none of its arguments.
            if (!ValidateArgumentCount(expressions.Length))
            {
                return Result.FromError("Too many or less arguments for " + FunctionName + " function");
            }

            // Every argument is evaluated eagerly and in order before Execute sees the results.
            var results = expressions.Select(visitor.Visit).ToList();
            return !ValidateArguments(results, out var result) ? result : Execute(visitor, context, results);
        }

        protected bool ValidateArgumentCount(int argumentCount)
        {
            if (ArgumentCount == argumentCount)
            {
                return true;
            }

            switch (ArgumentCount)
            {
                case VariableArgumentCount:
                    return true;

                case EvenArgumentCount:
                    // With EvenArgumentCount, 4 arguments pass and 3 fail; zero also counts as
                    // even.
                    return argumentCount % 2 == 0;

                case OddArgumentCount:
                    return argumentCount % 2 == 1;

                default:
                    return false;
            }
        }

        protected virtual bool ValidateArguments(List<Result> results, out Result outResult)
        {
            // The first invalid argument result is returned as it is, so an argument's error
            // propagates without being wrapped.
            var failure = results.Where(result => !result.IsValid());
            foreach (var result in failure)
            {
                outResult = result;
                return false;
            }

            outResult = null;
            return true;
        }

        public readonly string FunctionName;
        public readonly int ArgumentCount;
    }

    /// <summary>
    /// Returned by Get for names that are not in the store. A parameterized call returns an error
    /// naming the function without evaluating its arguments, while other contexts reach the base
    /// parameterless Execute.
    /// </summary>
    internal class UnsupportedFunction : VelririxFunction
    {
        public UnsupportedFunction(string functionName) : base(functionName)
        {
        }

        protected override Result ValidateAndExecuteFunction(VelririxExpressionVisitor visitor, VelririxGrammarParser.ParameterizedFunctionContext context)
        {
            return Result.FromError("Unsupported function: " + FunctionName);
        }
    }
}
