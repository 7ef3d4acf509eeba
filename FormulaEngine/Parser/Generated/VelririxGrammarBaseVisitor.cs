namespace FormulaEngine.Parser.Generated
{
    using System;
    using Antlr4.Runtime.Misc;
    using Antlr4.Runtime.Tree;
    using DFA = Antlr4.Runtime.Dfa.DFA;
    using System.CodeDom.Compiler;

    /// <summary>
    /// This class provides an empty implementation of <see cref="IVelririxGrammarVisitor{Result}"/>,
    /// which can be extended to create a visitor which only needs to handle a subset
    /// of the available methods.
    /// </summary>
    /// <typeparam name="Result">The return type of the visit operation.</typeparam>
    [System.CodeDom.Compiler.GeneratedCode("ANTLR", "4.6.6")]
    [System.CLSCompliant(false)]
    public class VelririxGrammarBaseVisitor<Result> : AbstractParseTreeVisitor<Result>, IVelririxGrammarVisitor<Result> {
        /// <summary>
        /// Visit a parse tree produced by the <c>expression</c>
        /// labeled alternative.
        /// <para>
        /// The default implementation returns the result of calling
        /// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
        /// </para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        public virtual Result VisitExpression([NotNull] VelririxGrammarParser.ExpressionContext context) { return VisitChildren(context); }
        /// <summary>
        /// Visit a parse tree produced by the <c>parenthesisExpression</c>
        /// labeled alternative in <see cref="VelririxGrammarParser.expression"/>.
        /// <para>
        /// The default implementation returns the result of calling
        /// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
        /// </para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        public virtual Result VisitParenthesisExpression([NotNull] VelririxGrammarParser.ParenthesisExpressionContext context) { return VisitChildren(context); }
        /// <summary>
        /// Visit a parse tree produced by the <c>literalExpression</c>
        /// labeled alternative in <see cref="VelririxGrammarParser.expression"/>.
        /// <para>
        /// The default implementation returns the result of calling
        /// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
        /// </para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        public virtual Result VisitLiteralExpression([NotNull] VelririxGrammarParser.LiteralExpressionContext context) { return VisitChildren(context); }
        /// <summary>
        /// Visit a parse tree produced by the <c>accessorExpression</c>
        /// labeled alternative in <see cref="VelririxGrammarParser.expression"/>.
        /// <para>
        /// The default implementation returns the result of calling
        /// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
        /// </para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        public virtual Result VisitAccessorExpression([NotNull] VelririxGrammarParser.AccessorExpressionContext context) { return VisitChildren(context); }
        /// <summary>
        /// Visit a parse tree produced by <see cref="VelririxGrammarParser.accessorExpr"/>.
        /// <para>
        /// The default implementation returns the result of calling
        /// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
        /// </para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        public virtual Result VisitAccessorExpr([NotNull] VelririxGrammarParser.AccessorExprContext context) { return VisitChildren(context); }
        /// <summary>
        /// Visit a parse tree produced by the <c>functionAccessorExpr</c>
        /// labeled alternative in <see cref="VelririxGrammarParser.functionAccessorExpr"/>.
        /// <para>
        /// The default implementation returns the result of calling
        /// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
        /// </para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        public virtual Result VisitFunctionAccessorExpr([NotNull] VelririxGrammarParser.FunctionAccessorExprContext context) { return VisitChildren(context); }
        /// <summary>
        /// Visit a parse tree produced by <see cref="VelririxGrammarParser.accessorComponent1"/>.
        /// <para>
        /// The default implementation returns the result of calling
        /// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
        /// </para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        public virtual Result VisitAccessorComponent1([NotNull] VelririxGrammarParser.AccessorComponent1Context context) { return VisitChildren(context); }
        /// <summary>
        /// Visit a parse tree produced by <see cref="VelririxGrammarParser.accessorComponent2"/>.
        /// <para>
        /// The default implementation returns the result of calling
        /// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
        /// </para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        public virtual Result VisitAccessorComponent2([NotNull] VelririxGrammarParser.AccessorComponent2Context context) { return VisitChildren(context); }
        /// <summary>
        /// Visit a parse tree produced by the <c>emptyFunction</c>
        /// labeled alternative in <see cref="VelririxGrammarParser.function"/>.
        /// <para>
        /// The default implementation returns the result of calling
        /// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
        /// </para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        public virtual Result VisitEmptyFunction([NotNull] VelririxGrammarParser.EmptyFunctionContext context) { return VisitChildren(context); }
        /// <summary>
        /// Visit a parse tree produced by the <c>parameterizedFunction</c>
        /// labeled alternative in <see cref="VelririxGrammarParser.function"/>.
        /// <para>
        /// The default implementation returns the result of calling
        /// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
        /// </para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        public virtual Result VisitParameterizedFunction([NotNull] VelririxGrammarParser.ParameterizedFunctionContext context) { return VisitChildren(context); }
        /// <summary>
        /// Visit a parse tree produced by <see cref="VelririxGrammarParser.booleanExpression"/>.
        /// <para>
        /// The default implementation returns the result of calling
        /// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
        /// </para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        public virtual Result VisitBooleanExpression([NotNull] VelririxGrammarParser.BooleanExpressionContext context) { return VisitChildren(context); }
        /// <summary>
        /// Visit a parse tree produced by the <c>nullExpression</c>
        /// labeled alternative in <see cref="VelririxGrammarParser.literal"/>.
        /// <para>
        /// The default implementation returns the result of calling
        /// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
        /// </para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        public virtual Result VisitNullExpression([NotNull] VelririxGrammarParser.NullExpressionContext context) { return VisitChildren(context); }
        /// <summary>
        /// Visit a parse tree produced by the <c>numberExpression</c>
        /// labeled alternative in <see cref="VelririxGrammarParser.literal"/>.
        /// <para>
        /// The default implementation returns the result of calling
        /// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
        /// </para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        public virtual Result VisitNumberExpression([NotNull] VelririxGrammarParser.NumberExpressionContext context) { return VisitChildren(context); }
        /// <summary>
        /// Visit a parse tree produced by the <c>textExpression</c>
        /// labeled alternative in <see cref="VelririxGrammarParser.literal"/>.
        /// <para>
        /// The default implementation returns the result of calling
        /// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
        /// </para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        public virtual Result VisitTextExpression([NotNull] VelririxGrammarParser.TextExpressionContext context) { return VisitChildren(context); }
        /// <summary>
        /// Visit a parse tree produced by <see cref="VelririxGrammarParser.concatenationExpression1"/>.
        /// <para>
        /// The default implementation returns the result of calling
        /// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
        /// </para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        public virtual Result VisitConcatenationExpression1([NotNull] VelririxGrammarParser.ConcatenationExpression1Context context) { return VisitChildren(context); }
        /// <summary>
        /// Visit a parse tree produced by <see cref="VelririxGrammarParser.concatenationExpression"/>.
        /// <para>
        /// The default implementation returns the result of calling
        /// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
        /// </para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        public virtual Result VisitConcatenationExpression([NotNull] VelririxGrammarParser.ConcatenationExpressionContext context) { return VisitChildren(context); }
        /// <summary>
        /// Visit a parse tree produced by <see cref="VelririxGrammarParser.andExpression1"/>.
        /// <para>
        /// The default implementation returns the result of calling
        /// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
        /// </para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        public virtual Result VisitAndExpression1([NotNull] VelririxGrammarParser.AndExpression1Context context) { return VisitChildren(context); }
        /// <summary>
        /// Visit a parse tree produced by <see cref="VelririxGrammarParser.andExpression"/>.
        /// <para>
        /// The default implementation returns the result of calling
        /// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
        /// </para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        public virtual Result VisitAndExpression([NotNull] VelririxGrammarParser.AndExpressionContext context) { return VisitChildren(context); }
        /// <summary>
        /// Visit a parse tree produced by <see cref="VelririxGrammarParser.orExpression1"/>.
        /// <para>
        /// The default implementation returns the result of calling
        /// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
        /// </para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        public virtual Result VisitOrExpression1([NotNull] VelririxGrammarParser.OrExpression1Context context) { return VisitChildren(context); }
        /// <summary>
        /// Visit a parse tree produced by <see cref="VelririxGrammarParser.orExpression"/>.
        /// <para>
        /// The default implementation returns the result of calling
        /// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
        /// </para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        public virtual Result VisitOrExpression([NotNull] VelririxGrammarParser.OrExpressionContext context) { return VisitChildren(context); }
        /// <summary>
        /// Visit a parse tree produced by <see cref="VelririxGrammarParser.equalityExpression1"/>.
        /// <para>
        /// The default implementation returns the result of calling
        /// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
        /// </para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        public virtual Result VisitEqualityExpression1([NotNull] VelririxGrammarParser.EqualityExpression1Context context) { return VisitChildren(context); }
        /// <summary>
        /// Visit a parse tree produced by <see cref="VelririxGrammarParser.equalityExpression"/>.
        /// <para>
        /// The default implementation returns the result of calling
        /// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
        /// </para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        public virtual Result VisitEqualityExpression([NotNull] VelririxGrammarParser.EqualityExpressionContext context) { return VisitChildren(context); }
        /// <summary>
        /// Visit a parse tree produced by <see cref="VelririxGrammarParser.comparisonExpression1"/>.
        /// <para>
        /// The default implementation returns the result of calling
        /// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
        /// </para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        public virtual Result VisitComparisonExpression1([NotNull] VelririxGrammarParser.ComparisonExpression1Context context) { return VisitChildren(context); }
        /// <summary>
        /// Visit a parse tree produced by <see cref="VelririxGrammarParser.comparisonExpression"/>.
        /// <para>
        /// The default implementation returns the result of calling
        /// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
        /// </para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        public virtual Result VisitComparisonExpression([NotNull] VelririxGrammarParser.ComparisonExpressionContext context) { return VisitChildren(context); }
        /// <summary>
        /// Visit a parse tree produced by <see cref="VelririxGrammarParser.additionSubtractionExpression1"/>.
        /// <para>
        /// The default implementation returns the result of calling
        /// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
        /// </para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        public virtual Result VisitAdditionSubtractionExpression1([NotNull] VelririxGrammarParser.AdditionSubtractionExpression1Context context) { return VisitChildren(context); }
        /// <summary>
        /// Visit a parse tree produced by <see cref="VelririxGrammarParser.additionSubtractionExpression"/>.
        /// <para>
        /// The default implementation returns the result of calling
        /// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
        /// </para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        public virtual Result VisitAdditionSubtractionExpression([NotNull] VelririxGrammarParser.AdditionSubtractionExpressionContext context) { return VisitChildren(context); }
        /// <summary>
        /// Visit a parse tree produced by <see cref="VelririxGrammarParser.exponentiationExpression1"/>.
        /// <para>
        /// The default implementation returns the result of calling
        /// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
        /// </para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        public virtual Result VisitExponentiationExpression1([NotNull] VelririxGrammarParser.ExponentiationExpression1Context context) { return VisitChildren(context); }
        /// <summary>
        /// Visit a parse tree produced by <see cref="VelririxGrammarParser.exponentiationExpression"/>.
        /// <para>
        /// The default implementation returns the result of calling
        /// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
        /// </para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        public virtual Result VisitExponentiationExpression([NotNull] VelririxGrammarParser.ExponentiationExpressionContext context) { return VisitChildren(context); }
        /// <summary>
        /// Visit a parse tree produced by <see cref="VelririxGrammarParser.multiplicationDivisionExpression1"/>.
        /// <para>
        /// The default implementation returns the result of calling
        /// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
        /// </para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        public virtual Result VisitMultiplicationDivisionExpression1([NotNull] VelririxGrammarParser.MultiplicationDivisionExpression1Context context) { return VisitChildren(context); }
        /// <summary>
        /// Visit a parse tree produced by <see cref="VelririxGrammarParser.multiplicationDivisionExpression"/>.
        /// <para>
        /// The default implementation returns the result of calling
        /// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
        /// </para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        public virtual Result VisitMultiplicationDivisionExpression([NotNull] VelririxGrammarParser.MultiplicationDivisionExpressionContext context) { return VisitChildren(context); }
        /// <summary>
        /// Visit a parse tree produced by <see cref="VelririxGrammarParser.positiveNumber"/>.
        /// <para>
        /// The default implementation returns the result of calling
        /// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
        /// </para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        public virtual Result VisitPositiveNumber([NotNull] VelririxGrammarParser.PositiveNumberContext context) { return VisitChildren(context); }
        /// <summary>
        /// Visit a parse tree produced by <see cref="VelririxGrammarParser.negativeNumber"/>.
        /// <para>
        /// The default implementation returns the result of calling
        /// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
        /// </para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        public virtual Result VisitNegativeNumber([NotNull] VelririxGrammarParser.NegativeNumberContext context) { return VisitChildren(context); }
        /// <summary>
        /// Visit a parse tree produced by <see cref="VelririxGrammarParser.evaluate"/>.
        /// <para>
        /// The default implementation returns the result of calling
        /// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
        /// </para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        public virtual Result VisitEvaluate([NotNull] VelririxGrammarParser.EvaluateContext context) { return VisitChildren(context); }
        /// <summary>
        /// Visit a parse tree produced by <see cref="VelririxGrammarParser.expr"/>.
        /// <para>
        /// The default implementation returns the result of calling
        /// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
        /// </para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        public virtual Result VisitExpr([NotNull] VelririxGrammarParser.ExprContext context) { return VisitChildren(context); }
        /// <summary>
        /// Visit a parse tree produced by <see cref="VelririxGrammarParser.nonInfixExpr"/>.
        /// <para>
        /// The default implementation returns the result of calling
        /// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
        /// </para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        public virtual Result VisitNonInfixExpr([NotNull] VelririxGrammarParser.NonInfixExprContext context) { return VisitChildren(context); }
        /// <summary>
        /// Visit a parse tree produced by <see cref="VelririxGrammarParser.accessor"/>.
        /// <para>
        /// The default implementation returns the result of calling
        /// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
        /// </para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        public virtual Result VisitAccessor([NotNull] VelririxGrammarParser.AccessorContext context) { return VisitChildren(context); }
        /// <summary>
        /// Visit a parse tree produced by <see cref="VelririxGrammarParser.accessorComponent"/>.
        /// <para>
        /// The default implementation returns the result of calling
        /// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
        /// </para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        public virtual Result VisitAccessorComponent([NotNull] VelririxGrammarParser.AccessorComponentContext context) { return VisitChildren(context); }
        /// <summary>
        /// Visit a parse tree produced by <see cref="VelririxGrammarParser.function"/>.
        /// <para>
        /// The default implementation returns the result of calling
        /// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
        /// </para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        public virtual Result VisitFunction([NotNull] VelririxGrammarParser.FunctionContext context) { return VisitChildren(context); }
        /// <summary>
        /// Visit a parse tree produced by <see cref="VelririxGrammarParser.literal"/>.
        /// <para>
        /// The default implementation returns the result of calling
        /// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
        /// </para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        public virtual Result VisitLiteral([NotNull] VelririxGrammarParser.LiteralContext context) { return VisitChildren(context); }
        /// <summary>
        /// Visit a parse tree produced by <see cref="VelririxGrammarParser.concatenationExpr"/>.
        /// <para>
        /// The default implementation returns the result of calling
        /// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
        /// </para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        public virtual Result VisitConcatenationExpr([NotNull] VelririxGrammarParser.ConcatenationExprContext context) { return VisitChildren(context); }
        /// <summary>
        /// Visit a parse tree produced by <see cref="VelririxGrammarParser.andExpr"/>.
        /// <para>
        /// The default implementation returns the result of calling
        /// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
        /// </para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        public virtual Result VisitAndExpr([NotNull] VelririxGrammarParser.AndExprContext context) { return VisitChildren(context); }
        /// <summary>
        /// Visit a parse tree produced by <see cref="VelririxGrammarParser.orExpr"/>.
        /// <para>
        /// The default implementation returns the result of calling
        /// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
        /// </para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        public virtual Result VisitOrExpr([NotNull] VelririxGrammarParser.OrExprContext context) { return VisitChildren(context); }
        /// <summary>
        /// Visit a parse tree produced by <see cref="VelririxGrammarParser.equalityExpr"/>.
        /// <para>
        /// The default implementation returns the result of calling
        /// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
        /// </para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        public virtual Result VisitEqualityExpr([NotNull] VelririxGrammarParser.EqualityExprContext context) { return VisitChildren(context); }
        /// <summary>
        /// Visit a parse tree produced by <see cref="VelririxGrammarParser.comparisonExpr"/>.
        /// <para>
        /// The default implementation returns the result of calling
        /// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
        /// </para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        public virtual Result VisitComparisonExpr([NotNull] VelririxGrammarParser.ComparisonExprContext context) { return VisitChildren(context); }
        /// <summary>
        /// Visit a parse tree produced by <see cref="VelririxGrammarParser.addExpr"/>.
        /// <para>
        /// The default implementation returns the result of calling
        /// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
        /// </para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        public virtual Result VisitAddExpr([NotNull] VelririxGrammarParser.AddExprContext context) { return VisitChildren(context); }
        /// <summary>
        /// Visit a parse tree produced by <see cref="VelririxGrammarParser.exponentiationExpr"/>.
        /// <para>
        /// The default implementation returns the result of calling
        /// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
        /// </para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        public virtual Result VisitExponentiationExpr([NotNull] VelririxGrammarParser.ExponentiationExprContext context) { return VisitChildren(context); }
        /// <summary>
        /// Visit a parse tree produced by <see cref="VelririxGrammarParser.multExpr"/>.
        /// <para>
        /// The default implementation returns the result of calling
        /// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
        /// </para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        public virtual Result VisitMultExpr([NotNull] VelririxGrammarParser.MultExprContext context) { return VisitChildren(context); }
        /// <summary>
        /// Visit a parse tree produced by <see cref="VelririxGrammarParser.numberExpr"/>.
        /// <para>
        /// The default implementation returns the result of calling
        /// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
        /// </para>
        /// </summary>
        /// <param name="context">The parse tree.</param>
        /// <return>The visitor result.</return>
        public virtual Result VisitNumberExpr([NotNull] VelririxGrammarParser.NumberExprContext context) { return VisitChildren(context); }
    }
} // namespace FormulaEngine.Parser.Generated
