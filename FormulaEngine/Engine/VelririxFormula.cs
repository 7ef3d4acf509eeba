/*
 * Evaluates one formula string. The private constructor stores the text and a flag, so From is the
 * only way to create an instance. Evaluate builds a fresh ANTLR lexer and parser on every call. A
 * private listener collects syntax errors reported during parsing and turns them into an
 * InvalidFormulaError result. Otherwise an expression visitor walks the parse tree using the given
 * context and the shared function store. EvaluateAsync runs the same work on the thread pool.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Antlr4.Runtime;
using Antlr4.Runtime.Misc;
using FormulaEngine.Engine.Error;
using FormulaEngine.Engine.Function;
using FormulaEngine.Parser.Generated;

namespace FormulaEngine.Engine
{
    public class VelririxFormula
    {
        private VelririxFormula(string formula, bool errorLoggingEnabled)
        {
            _formula = formula;
            _errorLoggingEnabled = errorLoggingEnabled;
        }

        private readonly bool _errorLoggingEnabled;

        private readonly string _formula;

        public Result Evaluate(IFormulaContext formulaContext)
        {
            // Null or empty text returns an empty-string value without parsing, but
            // whitespace-only text such as "  " goes on and is parsed as empty input.
            if (string.IsNullOrEmpty(_formula))
            {
                return Result.FromValue("");
            }
            var parseErrorListener = new VelririxParseErrorListener();
            var velririxGrammarParser = BuildParser(_formula, _errorLoggingEnabled);
            // The listener must be attached before evaluate() runs, because syntax errors are
            // reported during the parse itself.
            velririxGrammarParser.AddErrorListener(parseErrorListener);
            VelririxGrammarParser.EvaluateContext evaluateContext = velririxGrammarParser.evaluate();
            // A single reported error makes the whole formula invalid, even though evaluate()
            // still returned a tree.
            if (parseErrorListener.HasErrors())
            {
                return Result.FromError(new InvalidFormulaError(parseErrorListener.Errors));
            }
            return new VelririxExpressionVisitor(formulaContext, VelririxFunctionStore.Instance)
                .Visit(evaluateContext);
        }

        public async Task<Result> EvaluateAsync(IFormulaContext formulaContext)
        {
            // Each call builds its own parser, so concurrent calls share only the readonly fields
            // and the function store instance.
            return await Task.Run(() => Evaluate(formulaContext));
        }

        public static VelririxFormula From(string formula, bool errorLoggingEnabled = false)
        {
            return new VelririxFormula(formula, errorLoggingEnabled);
        }

        private static VelririxGrammarParser BuildParser(string formula, bool errorLoggingEnabled)
        {
            // Null or whitespace-only text becomes an empty input stream.
            var input = new AntlrInputStream(string.IsNullOrWhiteSpace(formula) ? "" : formula);
            var lexer = new VelririxGrammarLexer(input);
            if (errorLoggingEnabled)
            {
                lexer.RemoveErrorListener(ConsoleErrorListener<int>.Instance);
            }
            var commonTokenStream = new CommonTokenStream(lexer);
            return new VelririxGrammarParser(commonTokenStream);
        }

        private class VelririxParseErrorListener : IAntlrErrorListener<object>
        {
            /// <summary>
            /// Builds a new list of message strings on each access.
            /// </summary>
            public List<string> Errors => _parseErrors.Select(e => e.ToString()).ToList();

            public void SyntaxError(IRecognizer recognizer, object offendingSymbol, int line, int charPositionInLine, string msg,
                RecognitionException e)
            {
                _parseErrors.Add(new ParseError(recognizer, offendingSymbol, line, charPositionInLine, msg, e));
            }

            public bool HasErrors()
            {
                return _parseErrors.Any();
            }

            private readonly List<ParseError> _parseErrors = new List<ParseError>();
        }

        private class ParseError
        {
            private readonly string _message;

            public ParseError(IRecognizer recognizer, object offendingSymbol, int line, int charPositionInLine, string message,
                RecognitionException recognitionException)
            {
                // Only the message is kept; the recognizer, symbol, position and exception are
                // dropped.
                _message = message;
            }

            public override string ToString()
            {
                return _message;
            }
        }
    }
}
