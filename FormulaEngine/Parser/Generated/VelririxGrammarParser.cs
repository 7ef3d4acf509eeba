using System;
using Antlr4.Runtime;
using Antlr4.Runtime.Atn;
using Antlr4.Runtime.Misc;
using Antlr4.Runtime.Tree;
using DFA = Antlr4.Runtime.Dfa.DFA;

namespace FormulaEngine.Parser.Generated {
[System.CodeDom.Compiler.GeneratedCode("ANTLR", "4.6.6")]
[System.CLSCompliant(false)]
public class VelririxGrammarParser : Antlr4.Runtime.Parser {
	public const int
		T__0=1, T__1=2, TEXT=3, NUMBER=4, NULL=5, BOOLEAN=6, IDENTIFIER=7, SQUOTE=8,
		DQUOTE=9, ACCESSOR=10, PROPERTY_ACCESSOR=11, LPAREN=12, RPAREN=13, CONCATINATOR=14,
		ADD=15, SUB=16, MUL=17, DIV=18, POW=19, AND=20, OR=21, NOT=22, GT=23, GE=24,
		LT=25, LE=26, EQ=27, EQEQ=28, NTEQ1=29, NTEQ2=30, WS=31;
	public const int
		RULE_evaluate = 0, RULE_expr = 1, RULE_nonInfixExpr = 2, RULE_accessor = 3,
		RULE_accessorComponent = 4, RULE_function = 5, RULE_literal = 6, RULE_concatenationExpr = 7,
		RULE_andExpr = 8, RULE_orExpr = 9, RULE_equalityExpr = 10, RULE_comparisonExpr = 11,
		RULE_addExpr = 12, RULE_exponentiationExpr = 13, RULE_multExpr = 14, RULE_numberExpr = 15;
	public static readonly string[] ruleNames = {
		"evaluate", "expr", "nonInfixExpr", "accessor", "accessorComponent", "function",
		"literal", "concatenationExpr", "andExpr", "orExpr", "equalityExpr", "comparisonExpr",
		"addExpr", "exponentiationExpr", "multExpr", "numberExpr"
	};

	private static readonly string[] _LiteralNames = {
		null, "':'", "','", null, null, null, null, null, "'''", "'\"'", "'$'",
		"'.'", "'('", "')'", "'&'", "'+'", "'-'", "'*'", "'/'", "'^'", "'&&'",
		"'||'", "'!'", "'>'", "'>='", "'<'", "'<='", "'='", "'=='", "'!='", "'<>'"
	};
	private static readonly string[] _SymbolicNames = {
		null, null, null, "TEXT", "NUMBER", "NULL", "BOOLEAN", "IDENTIFIER", "SQUOTE",
		"DQUOTE", "ACCESSOR", "PROPERTY_ACCESSOR", "LPAREN", "RPAREN", "CONCATINATOR",
		"ADD", "SUB", "MUL", "DIV", "POW", "AND", "OR", "NOT", "GT", "GE", "LT",
		"LE", "EQ", "EQEQ", "NTEQ1", "NTEQ2", "WS"
	};
	public static readonly IVocabulary DefaultVocabulary = new Vocabulary(_LiteralNames, _SymbolicNames);

	[Obsolete("Use Vocabulary instead.")]
	public static readonly string[] tokenNames = GenerateTokenNames(DefaultVocabulary, _SymbolicNames.Length);

	private static string[] GenerateTokenNames(IVocabulary vocabulary, int length) {
		string[] tokenNames = new string[length];
		for (int i = 0; i < tokenNames.Length; i++) {
			tokenNames[i] = vocabulary.GetLiteralName(i);
			if (tokenNames[i] == null) {
				tokenNames[i] = vocabulary.GetSymbolicName(i);
			}
			if (tokenNames[i] == null) {
				tokenNames[i] = "<INVALID>";
			}
		}
		return tokenNames;
	}

	[Obsolete("Use IRecognizer.Vocabulary instead.")]
	public override string[] TokenNames
	{
		get
		{
			return tokenNames;
		}
	}

	[NotNull]
	public override IVocabulary Vocabulary
	{
		get
		{
			return DefaultVocabulary;
		}
	}

	public override string GrammarFileName { get { return "VelririxGrammar.g4"; } }

	public override string[] RuleNames { get { return ruleNames; } }

	public override string SerializedAtn { get { return _serializedATN; } }

	public VelririxGrammarParser(ITokenStream input)
		: base(input)
	{
		_interp = new ParserATNSimulator(this, _ATN);
	}

	public class EvaluateContext : ParserRuleContext {
		public EvaluateContext(ParserRuleContext parent, int invokingState) : base(parent, invokingState) { }
		public override int RuleIndex { get { return RULE_evaluate; } }
		public EvaluateContext() { }
		public virtual void CopyFrom(EvaluateContext context) {
			base.CopyFrom(context);
		}
	}
	public class ExpressionContext : EvaluateContext {
		public ExprContext expr() {
			return GetRuleContext<ExprContext>(0);
		}
		public ExpressionContext(EvaluateContext context) { CopyFrom(context); }
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			IVelririxGrammarVisitor<TResult> typedVisitor = visitor as IVelririxGrammarVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitExpression(this);
			else return visitor.VisitChildren(this);
		}
	}

	[RuleVersion(0)]
	public EvaluateContext evaluate() {
		EvaluateContext _localctx = new EvaluateContext(_ctx, State);
		EnterRule(_localctx, 0, RULE_evaluate);
		try {
			_localctx = new ExpressionContext(_localctx);
			EnterOuterAlt(_localctx, 1);
			State = 32; expr();
		}
		catch (RecognitionException re) {
			_localctx.exception = re;
			_errHandler.ReportError(this, re);
			_errHandler.Recover(this, re);
		}
		finally {
			ExitRule();
		}
		return _localctx;
	}

	public class ExprContext : ParserRuleContext {
		public ConcatenationExprContext concatenationExpr() {
			return GetRuleContext<ConcatenationExprContext>(0);
		}
		public ExprContext(ParserRuleContext parent, int invokingState) : base(parent, invokingState) { }
		public override int RuleIndex { get { return RULE_expr; } }
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			IVelririxGrammarVisitor<TResult> typedVisitor = visitor as IVelririxGrammarVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitExpr(this);
			else return visitor.VisitChildren(this);
		}
	}

	[RuleVersion(0)]
	public ExprContext expr() {
		ExprContext _localctx = new ExprContext(_ctx, State);
		EnterRule(_localctx, 2, RULE_expr);
		try {
			EnterOuterAlt(_localctx, 1);
			State = 34; concatenationExpr(0);
		}
		catch (RecognitionException re) {
			_localctx.exception = re;
			_errHandler.ReportError(this, re);
			_errHandler.Recover(this, re);
		}
		finally {
			ExitRule();
		}
		return _localctx;
	}

	public class NonInfixExprContext : ParserRuleContext {
		public NonInfixExprContext(ParserRuleContext parent, int invokingState) : base(parent, invokingState) { }
		public override int RuleIndex { get { return RULE_nonInfixExpr; } }
		public NonInfixExprContext() { }
		public virtual void CopyFrom(NonInfixExprContext context) {
			base.CopyFrom(context);
		}
	}
	public class ParenthesisExpressionContext : NonInfixExprContext {
		public ITerminalNode LPAREN() { return GetToken(VelririxGrammarParser.LPAREN, 0); }
		public ExprContext expr() {
			return GetRuleContext<ExprContext>(0);
		}
		public ITerminalNode RPAREN() { return GetToken(VelririxGrammarParser.RPAREN, 0); }
		public ParenthesisExpressionContext(NonInfixExprContext context) { CopyFrom(context); }
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			IVelririxGrammarVisitor<TResult> typedVisitor = visitor as IVelririxGrammarVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitParenthesisExpression(this);
			else return visitor.VisitChildren(this);
		}
	}
	public class LiteralExpressionContext : NonInfixExprContext {
		public LiteralContext literal() {
			return GetRuleContext<LiteralContext>(0);
		}
		public LiteralExpressionContext(NonInfixExprContext context) { CopyFrom(context); }
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			IVelririxGrammarVisitor<TResult> typedVisitor = visitor as IVelririxGrammarVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitLiteralExpression(this);
			else return visitor.VisitChildren(this);
		}
	}
	public class AccessorExpressionContext : NonInfixExprContext {
		public AccessorContext accessor() {
			return GetRuleContext<AccessorContext>(0);
		}
		public AccessorExpressionContext(NonInfixExprContext context) { CopyFrom(context); }
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			IVelririxGrammarVisitor<TResult> typedVisitor = visitor as IVelririxGrammarVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitAccessorExpression(this);
			else return visitor.VisitChildren(this);
		}
	}

	[RuleVersion(0)]
	public NonInfixExprContext nonInfixExpr() {
		NonInfixExprContext _localctx = new NonInfixExprContext(_ctx, State);
		EnterRule(_localctx, 4, RULE_nonInfixExpr);
		try {
			State = 42;
			_errHandler.Sync(this);
			switch (_input.La(1)) {
			case LPAREN:
				_localctx = new ParenthesisExpressionContext(_localctx);
				EnterOuterAlt(_localctx, 1);
				State = 36; Match(LPAREN);
				State = 37; expr();
				State = 38; Match(RPAREN);
				break;
			case TEXT:
			case NUMBER:
			case NULL:
			case BOOLEAN:
			case SUB:
				_localctx = new LiteralExpressionContext(_localctx);
				EnterOuterAlt(_localctx, 2);
				State = 40; literal();
				break;
			case IDENTIFIER:
			case ACCESSOR:
				_localctx = new AccessorExpressionContext(_localctx);
				EnterOuterAlt(_localctx, 3);
				State = 41; accessor();
				break;
			default:
				throw new NoViableAltException(this);
			}
		}
		catch (RecognitionException re) {
			_localctx.exception = re;
			_errHandler.ReportError(this, re);
			_errHandler.Recover(this, re);
		}
		finally {
			ExitRule();
		}
		return _localctx;
	}

	public class AccessorContext : ParserRuleContext {
		public AccessorContext(ParserRuleContext parent, int invokingState) : base(parent, invokingState) { }
		public override int RuleIndex { get { return RULE_accessor; } }
		public AccessorContext() { }
		public virtual void CopyFrom(AccessorContext context) {
			base.CopyFrom(context);
		}
	}
	public class AccessorExprContext : AccessorContext {
		public ITerminalNode ACCESSOR() { return GetToken(VelririxGrammarParser.ACCESSOR, 0); }
		public AccessorComponentContext[] accessorComponent() {
			return GetRuleContexts<AccessorComponentContext>();
		}
		public AccessorComponentContext accessorComponent(int i) {
			return GetRuleContext<AccessorComponentContext>(i);
		}
		public ITerminalNode[] PROPERTY_ACCESSOR() { return GetTokens(VelririxGrammarParser.PROPERTY_ACCESSOR); }
		public ITerminalNode PROPERTY_ACCESSOR(int i) {
			return GetToken(VelririxGrammarParser.PROPERTY_ACCESSOR, i);
		}
		public AccessorExprContext(AccessorContext context) { CopyFrom(context); }
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			IVelririxGrammarVisitor<TResult> typedVisitor = visitor as IVelririxGrammarVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitAccessorExpr(this);
			else return visitor.VisitChildren(this);
		}
	}
	public class FunctionAccessorExprContext : AccessorContext {
		public FunctionContext function() {
			return GetRuleContext<FunctionContext>(0);
		}
		public ITerminalNode[] PROPERTY_ACCESSOR() { return GetTokens(VelririxGrammarParser.PROPERTY_ACCESSOR); }
		public ITerminalNode PROPERTY_ACCESSOR(int i) {
			return GetToken(VelririxGrammarParser.PROPERTY_ACCESSOR, i);
		}
		public AccessorComponentContext[] accessorComponent() {
			return GetRuleContexts<AccessorComponentContext>();
		}
		public AccessorComponentContext accessorComponent(int i) {
			return GetRuleContext<AccessorComponentContext>(i);
		}
		public FunctionAccessorExprContext(AccessorContext context) { CopyFrom(context); }
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			IVelririxGrammarVisitor<TResult> typedVisitor = visitor as IVelririxGrammarVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitFunctionAccessorExpr(this);
			else return visitor.VisitChildren(this);
		}
	}

	[RuleVersion(0)]
	public AccessorContext accessor() {
		AccessorContext _localctx = new AccessorContext(_ctx, State);
		EnterRule(_localctx, 6, RULE_accessor);
		try {
			int _alt;
			State = 64;
			_errHandler.Sync(this);
			switch (Interpreter.AdaptivePredict(_input, 4, _ctx)) {
			case 1:
				_localctx = new AccessorExprContext(_localctx);
				EnterOuterAlt(_localctx, 1);
				State = 47;
				_errHandler.Sync(this);
				switch (_input.La(1)) {
				case ACCESSOR:
					State = 44; Match(ACCESSOR);
					State = 45; accessorComponent();
					break;
				case IDENTIFIER:
					State = 46; accessorComponent();
					break;
				default:
					throw new NoViableAltException(this);
				}
				State = 53;
				_errHandler.Sync(this);
				_alt = Interpreter.AdaptivePredict(_input, 2, _ctx);
				while (_alt != 2 && _alt != ATN.InvalidAltNumber) {
					if (_alt == 1) {
						State = 49; Match(PROPERTY_ACCESSOR);
						State = 50; accessorComponent();
					}
					State = 55;
					_errHandler.Sync(this);
					_alt = Interpreter.AdaptivePredict(_input, 2, _ctx);
				}
				break;
			case 2:
				_localctx = new FunctionAccessorExprContext(_localctx);
				EnterOuterAlt(_localctx, 2);
				State = 56; function();
				State = 61;
				_errHandler.Sync(this);
				_alt = Interpreter.AdaptivePredict(_input, 3, _ctx);
				while (_alt != 2 && _alt != ATN.InvalidAltNumber) {
					if (_alt == 1) {
						State = 57; Match(PROPERTY_ACCESSOR);
						State = 58; accessorComponent();
					}
					State = 63;
					_errHandler.Sync(this);
					_alt = Interpreter.AdaptivePredict(_input, 3, _ctx);
				}
				break;
			}
		}
		catch (RecognitionException re) {
			_localctx.exception = re;
			_errHandler.ReportError(this, re);
			_errHandler.Recover(this, re);
		}
		finally {
			ExitRule();
		}
		return _localctx;
	}

	public class AccessorComponentContext : ParserRuleContext {
		public AccessorComponentContext(ParserRuleContext parent, int invokingState) : base(parent, invokingState) { }
		public override int RuleIndex { get { return RULE_accessorComponent; } }
		public AccessorComponentContext() { }
		public virtual void CopyFrom(AccessorComponentContext context) {
			base.CopyFrom(context);
		}
	}
	public class AccessorComponent1Context : AccessorComponentContext {
		public ITerminalNode[] IDENTIFIER() { return GetTokens(VelririxGrammarParser.IDENTIFIER); }
		public ITerminalNode IDENTIFIER(int i) {
			return GetToken(VelririxGrammarParser.IDENTIFIER, i);
		}
		public AccessorComponent1Context(AccessorComponentContext context) { CopyFrom(context); }
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			IVelririxGrammarVisitor<TResult> typedVisitor = visitor as IVelririxGrammarVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitAccessorComponent1(this);
			else return visitor.VisitChildren(this);
		}
	}
	public class AccessorComponent2Context : AccessorComponentContext {
		public ITerminalNode IDENTIFIER() { return GetToken(VelririxGrammarParser.IDENTIFIER, 0); }
		public AccessorComponent2Context(AccessorComponentContext context) { CopyFrom(context); }
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			IVelririxGrammarVisitor<TResult> typedVisitor = visitor as IVelririxGrammarVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitAccessorComponent2(this);
			else return visitor.VisitChildren(this);
		}
	}

	[RuleVersion(0)]
	public AccessorComponentContext accessorComponent() {
		AccessorComponentContext _localctx = new AccessorComponentContext(_ctx, State);
		EnterRule(_localctx, 8, RULE_accessorComponent);
		try {
			State = 70;
			_errHandler.Sync(this);
			switch (Interpreter.AdaptivePredict(_input, 5, _ctx)) {
			case 1:
				_localctx = new AccessorComponent1Context(_localctx);
				EnterOuterAlt(_localctx, 1);
				State = 66; Match(IDENTIFIER);
				State = 67; Match(T__0);
				State = 68; Match(IDENTIFIER);
				break;
			case 2:
				_localctx = new AccessorComponent2Context(_localctx);
				EnterOuterAlt(_localctx, 2);
				State = 69; Match(IDENTIFIER);
				break;
			}
		}
		catch (RecognitionException re) {
			_localctx.exception = re;
			_errHandler.ReportError(this, re);
			_errHandler.Recover(this, re);
		}
		finally {
			ExitRule();
		}
		return _localctx;
	}

	public class FunctionContext : ParserRuleContext {
		public FunctionContext(ParserRuleContext parent, int invokingState) : base(parent, invokingState) { }
		public override int RuleIndex { get { return RULE_function; } }
		public FunctionContext() { }
		public virtual void CopyFrom(FunctionContext context) {
			base.CopyFrom(context);
		}
	}
	public class EmptyFunctionContext : FunctionContext {
		public IToken functionName;
		public ITerminalNode LPAREN() { return GetToken(VelririxGrammarParser.LPAREN, 0); }
		public ITerminalNode RPAREN() { return GetToken(VelririxGrammarParser.RPAREN, 0); }
		public ITerminalNode IDENTIFIER() { return GetToken(VelririxGrammarParser.IDENTIFIER, 0); }
		public EmptyFunctionContext(FunctionContext context) { CopyFrom(context); }
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			IVelririxGrammarVisitor<TResult> typedVisitor = visitor as IVelririxGrammarVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitEmptyFunction(this);
			else return visitor.VisitChildren(this);
		}
	}
	public class ParameterizedFunctionContext : FunctionContext {
		public IToken functionName;
		public ITerminalNode LPAREN() { return GetToken(VelririxGrammarParser.LPAREN, 0); }
		public ExprContext[] expr() {
			return GetRuleContexts<ExprContext>();
		}
		public ExprContext expr(int i) {
			return GetRuleContext<ExprContext>(i);
		}
		public ITerminalNode RPAREN() { return GetToken(VelririxGrammarParser.RPAREN, 0); }
		public ITerminalNode IDENTIFIER() { return GetToken(VelririxGrammarParser.IDENTIFIER, 0); }
		public ParameterizedFunctionContext(FunctionContext context) { CopyFrom(context); }
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			IVelririxGrammarVisitor<TResult> typedVisitor = visitor as IVelririxGrammarVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitParameterizedFunction(this);
			else return visitor.VisitChildren(this);
		}
	}

	[RuleVersion(0)]
	public FunctionContext function() {
		FunctionContext _localctx = new FunctionContext(_ctx, State);
		EnterRule(_localctx, 10, RULE_function);
		int _la;
		try {
			State = 87;
			_errHandler.Sync(this);
			switch (Interpreter.AdaptivePredict(_input, 7, _ctx)) {
			case 1:
				_localctx = new EmptyFunctionContext(_localctx);
				EnterOuterAlt(_localctx, 1);
				State = 72; ((EmptyFunctionContext)_localctx).functionName = Match(IDENTIFIER);
				State = 73; Match(LPAREN);
				State = 74; Match(RPAREN);
				break;
			case 2:
				_localctx = new ParameterizedFunctionContext(_localctx);
				EnterOuterAlt(_localctx, 2);
				State = 75; ((ParameterizedFunctionContext)_localctx).functionName = Match(IDENTIFIER);
				State = 76; Match(LPAREN);
				State = 77; expr();
				State = 82;
				_errHandler.Sync(this);
				_la = _input.La(1);
				while (_la == T__1) {
					State = 78; Match(T__1);
					State = 79; expr();
					State = 84;
					_errHandler.Sync(this);
					_la = _input.La(1);
				}
				State = 85; Match(RPAREN);
				break;
			}
		}
		catch (RecognitionException re) {
			_localctx.exception = re;
			_errHandler.ReportError(this, re);
			_errHandler.Recover(this, re);
		}
		finally {
			ExitRule();
		}
		return _localctx;
	}

	public class LiteralContext : ParserRuleContext {
		public LiteralContext(ParserRuleContext parent, int invokingState) : base(parent, invokingState) { }
		public override int RuleIndex { get { return RULE_literal; } }
		public LiteralContext() { }
		public virtual void CopyFrom(LiteralContext context) {
			base.CopyFrom(context);
		}
	}
	public class BooleanExpressionContext : LiteralContext {
		public ITerminalNode BOOLEAN() { return GetToken(VelririxGrammarParser.BOOLEAN, 0); }
		public BooleanExpressionContext(LiteralContext context) { CopyFrom(context); }
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			IVelririxGrammarVisitor<TResult> typedVisitor = visitor as IVelririxGrammarVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitBooleanExpression(this);
			else return visitor.VisitChildren(this);
		}
	}
	public class NullExpressionContext : LiteralContext {
		public ITerminalNode NULL() { return GetToken(VelririxGrammarParser.NULL, 0); }
		public NullExpressionContext(LiteralContext context) { CopyFrom(context); }
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			IVelririxGrammarVisitor<TResult> typedVisitor = visitor as IVelririxGrammarVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitNullExpression(this);
			else return visitor.VisitChildren(this);
		}
	}
	public class NumberExpressionContext : LiteralContext {
		public NumberExprContext numberExpr() {
			return GetRuleContext<NumberExprContext>(0);
		}
		public NumberExpressionContext(LiteralContext context) { CopyFrom(context); }
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			IVelririxGrammarVisitor<TResult> typedVisitor = visitor as IVelririxGrammarVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitNumberExpression(this);
			else return visitor.VisitChildren(this);
		}
	}
	public class TextExpressionContext : LiteralContext {
		public ITerminalNode TEXT() { return GetToken(VelririxGrammarParser.TEXT, 0); }
		public TextExpressionContext(LiteralContext context) { CopyFrom(context); }
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			IVelririxGrammarVisitor<TResult> typedVisitor = visitor as IVelririxGrammarVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitTextExpression(this);
			else return visitor.VisitChildren(this);
		}
	}

	[RuleVersion(0)]
	public LiteralContext literal() {
		LiteralContext _localctx = new LiteralContext(_ctx, State);
		EnterRule(_localctx, 12, RULE_literal);
		try {
			State = 93;
			_errHandler.Sync(this);
			switch (_input.La(1)) {
			case BOOLEAN:
				_localctx = new BooleanExpressionContext(_localctx);
				EnterOuterAlt(_localctx, 1);
				State = 89; Match(BOOLEAN);
				break;
			case NULL:
				_localctx = new NullExpressionContext(_localctx);
				EnterOuterAlt(_localctx, 2);
				State = 90; Match(NULL);
				break;
			case NUMBER:
			case SUB:
				_localctx = new NumberExpressionContext(_localctx);
				EnterOuterAlt(_localctx, 3);
				State = 91; numberExpr();
				break;
			case TEXT:
				_localctx = new TextExpressionContext(_localctx);
				EnterOuterAlt(_localctx, 4);
				State = 92; Match(TEXT);
				break;
			default:
				throw new NoViableAltException(this);
			}
		}
		catch (RecognitionException re) {
			_localctx.exception = re;
			_errHandler.ReportError(this, re);
			_errHandler.Recover(this, re);
		}
		finally {
			ExitRule();
		}
		return _localctx;
	}

	public class ConcatenationExprContext : ParserRuleContext {
		public ConcatenationExprContext(ParserRuleContext parent, int invokingState) : base(parent, invokingState) { }
		public override int RuleIndex { get { return RULE_concatenationExpr; } }
		public ConcatenationExprContext() { }
		public virtual void CopyFrom(ConcatenationExprContext context) {
			base.CopyFrom(context);
		}
	}
	public class ConcatenationExpression1Context : ConcatenationExprContext {
		public AndExprContext andExpr() {
			return GetRuleContext<AndExprContext>(0);
		}
		public ConcatenationExpression1Context(ConcatenationExprContext context) { CopyFrom(context); }
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			IVelririxGrammarVisitor<TResult> typedVisitor = visitor as IVelririxGrammarVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitConcatenationExpression1(this);
			else return visitor.VisitChildren(this);
		}
	}
	public class ConcatenationExpressionContext : ConcatenationExprContext {
		public ConcatenationExprContext left;
		public AndExprContext right;
		public ITerminalNode CONCATINATOR() { return GetToken(VelririxGrammarParser.CONCATINATOR, 0); }
		public ConcatenationExprContext concatenationExpr() {
			return GetRuleContext<ConcatenationExprContext>(0);
		}
		public AndExprContext andExpr() {
			return GetRuleContext<AndExprContext>(0);
		}
		public ConcatenationExpressionContext(ConcatenationExprContext context) { CopyFrom(context); }
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			IVelririxGrammarVisitor<TResult> typedVisitor = visitor as IVelririxGrammarVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitConcatenationExpression(this);
			else return visitor.VisitChildren(this);
		}
	}

	[RuleVersion(0)]
	public ConcatenationExprContext concatenationExpr() {
		return concatenationExpr(0);
	}

	private ConcatenationExprContext concatenationExpr(int _p) {
		ParserRuleContext _parentctx = _ctx;
		int _parentState = State;
		ConcatenationExprContext _localctx = new ConcatenationExprContext(_ctx, _parentState);
		ConcatenationExprContext _prevctx = _localctx;
		int _startState = 14;
		EnterRecursionRule(_localctx, 14, RULE_concatenationExpr, _p);
		try {
			int _alt;
			EnterOuterAlt(_localctx, 1);
			_localctx = new ConcatenationExpression1Context(_localctx);
			_ctx = _localctx;
			_prevctx = _localctx;
			State = 96; andExpr(0);
			_ctx.stop = _input.Lt(-1);
			State = 103;
			_errHandler.Sync(this);
			_alt = Interpreter.AdaptivePredict(_input, 9, _ctx);
			while (_alt != 2 && _alt != ATN.InvalidAltNumber) {
				if (_alt == 1) {
					if (_parseListeners != null) TriggerExitRuleEvent();
					_prevctx = _localctx;
					_localctx = new ConcatenationExpressionContext(new ConcatenationExprContext(_parentctx, _parentState));
					((ConcatenationExpressionContext)_localctx).left = _prevctx;
					PushNewRecursionContext(_localctx, _startState, RULE_concatenationExpr);
					State = 98;
					if (!(Precpred(_ctx, 1))) throw new FailedPredicateException(this, "Precpred(_ctx, 1)");
					State = 99; Match(CONCATINATOR);
					State = 100; ((ConcatenationExpressionContext)_localctx).right = andExpr(0);
				}
				State = 105;
				_errHandler.Sync(this);
				_alt = Interpreter.AdaptivePredict(_input, 9, _ctx);
			}
		}
		catch (RecognitionException re) {
			_localctx.exception = re;
			_errHandler.ReportError(this, re);
			_errHandler.Recover(this, re);
		}
		finally {
			UnrollRecursionContexts(_parentctx);
		}
		return _localctx;
	}

	public class AndExprContext : ParserRuleContext {
		public AndExprContext(ParserRuleContext parent, int invokingState) : base(parent, invokingState) { }
		public override int RuleIndex { get { return RULE_andExpr; } }
		public AndExprContext() { }
		public virtual void CopyFrom(AndExprContext context) {
			base.CopyFrom(context);
		}
	}
	public class AndExpression1Context : AndExprContext {
		public OrExprContext orExpr() {
			return GetRuleContext<OrExprContext>(0);
		}
		public AndExpression1Context(AndExprContext context) { CopyFrom(context); }
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			IVelririxGrammarVisitor<TResult> typedVisitor = visitor as IVelririxGrammarVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitAndExpression1(this);
			else return visitor.VisitChildren(this);
		}
	}
	public class AndExpressionContext : AndExprContext {
		public AndExprContext left;
		public OrExprContext right;
		public ITerminalNode AND() { return GetToken(VelririxGrammarParser.AND, 0); }
		public AndExprContext andExpr() {
			return GetRuleContext<AndExprContext>(0);
		}
		public OrExprContext orExpr() {
			return GetRuleContext<OrExprContext>(0);
		}
		public AndExpressionContext(AndExprContext context) { CopyFrom(context); }
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			IVelririxGrammarVisitor<TResult> typedVisitor = visitor as IVelririxGrammarVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitAndExpression(this);
			else return visitor.VisitChildren(this);
		}
	}

	[RuleVersion(0)]
	public AndExprContext andExpr() {
		return andExpr(0);
	}

	private AndExprContext andExpr(int _p) {
		ParserRuleContext _parentctx = _ctx;
		int _parentState = State;
		AndExprContext _localctx = new AndExprContext(_ctx, _parentState);
		AndExprContext _prevctx = _localctx;
		int _startState = 16;
		EnterRecursionRule(_localctx, 16, RULE_andExpr, _p);
		try {
			int _alt;
			EnterOuterAlt(_localctx, 1);
			_localctx = new AndExpression1Context(_localctx);
			_ctx = _localctx;
			_prevctx = _localctx;
			State = 107; orExpr(0);
			_ctx.stop = _input.Lt(-1);
			State = 114;
			_errHandler.Sync(this);
			_alt = Interpreter.AdaptivePredict(_input, 10, _ctx);
			while (_alt != 2 && _alt != ATN.InvalidAltNumber) {
				if (_alt == 1) {
					if (_parseListeners != null) TriggerExitRuleEvent();
					_prevctx = _localctx;
					_localctx = new AndExpressionContext(new AndExprContext(_parentctx, _parentState));
					((AndExpressionContext)_localctx).left = _prevctx;
					PushNewRecursionContext(_localctx, _startState, RULE_andExpr);
					State = 109;
					if (!(Precpred(_ctx, 1))) throw new FailedPredicateException(this, "Precpred(_ctx, 1)");
					State = 110; Match(AND);
					State = 111; ((AndExpressionContext)_localctx).right = orExpr(0);
				}
				State = 116;
				_errHandler.Sync(this);
				_alt = Interpreter.AdaptivePredict(_input, 10, _ctx);
			}
		}
		catch (RecognitionException re) {
			_localctx.exception = re;
			_errHandler.ReportError(this, re);
			_errHandler.Recover(this, re);
		}
		finally {
			UnrollRecursionContexts(_parentctx);
		}
		return _localctx;
	}

	public class OrExprContext : ParserRuleContext {
		public OrExprContext(ParserRuleContext parent, int invokingState) : base(parent, invokingState) { }
		public override int RuleIndex { get { return RULE_orExpr; } }
		public OrExprContext() { }
		public virtual void CopyFrom(OrExprContext context) {
			base.CopyFrom(context);
		}
	}
	public class OrExpression1Context : OrExprContext {
		public EqualityExprContext equalityExpr() {
			return GetRuleContext<EqualityExprContext>(0);
		}
		public OrExpression1Context(OrExprContext context) { CopyFrom(context); }
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			IVelririxGrammarVisitor<TResult> typedVisitor = visitor as IVelririxGrammarVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitOrExpression1(this);
			else return visitor.VisitChildren(this);
		}
	}
	public class OrExpressionContext : OrExprContext {
		public OrExprContext left;
		public EqualityExprContext right;
		public ITerminalNode OR() { return GetToken(VelririxGrammarParser.OR, 0); }
		public OrExprContext orExpr() {
			return GetRuleContext<OrExprContext>(0);
		}
		public EqualityExprContext equalityExpr() {
			return GetRuleContext<EqualityExprContext>(0);
		}
		public OrExpressionContext(OrExprContext context) { CopyFrom(context); }
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			IVelririxGrammarVisitor<TResult> typedVisitor = visitor as IVelririxGrammarVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitOrExpression(this);
			else return visitor.VisitChildren(this);
		}
	}

	[RuleVersion(0)]
	public OrExprContext orExpr() {
		return orExpr(0);
	}

	private OrExprContext orExpr(int _p) {
		ParserRuleContext _parentctx = _ctx;
		int _parentState = State;
		OrExprContext _localctx = new OrExprContext(_ctx, _parentState);
		OrExprContext _prevctx = _localctx;
		int _startState = 18;
		EnterRecursionRule(_localctx, 18, RULE_orExpr, _p);
		try {
			int _alt;
			EnterOuterAlt(_localctx, 1);
			_localctx = new OrExpression1Context(_localctx);
			_ctx = _localctx;
			_prevctx = _localctx;
			State = 118; equalityExpr(0);
			_ctx.stop = _input.Lt(-1);
			State = 125;
			_errHandler.Sync(this);
			_alt = Interpreter.AdaptivePredict(_input, 11, _ctx);
			while (_alt != 2 && _alt != ATN.InvalidAltNumber) {
				if (_alt == 1) {
					if (_parseListeners != null) TriggerExitRuleEvent();
					_prevctx = _localctx;
					_localctx = new OrExpressionContext(new OrExprContext(_parentctx, _parentState));
					((OrExpressionContext)_localctx).left = _prevctx;
					PushNewRecursionContext(_localctx, _startState, RULE_orExpr);
					State = 120;
					if (!(Precpred(_ctx, 1))) throw new FailedPredicateException(this, "Precpred(_ctx, 1)");
					State = 121; Match(OR);
					State = 122; ((OrExpressionContext)_localctx).right = equalityExpr(0);
				}
				State = 127;
				_errHandler.Sync(this);
				_alt = Interpreter.AdaptivePredict(_input, 11, _ctx);
			}
		}
		catch (RecognitionException re) {
			_localctx.exception = re;
			_errHandler.ReportError(this, re);
			_errHandler.Recover(this, re);
		}
		finally {
			UnrollRecursionContexts(_parentctx);
		}
		return _localctx;
	}

	public class EqualityExprContext : ParserRuleContext {
		public EqualityExprContext(ParserRuleContext parent, int invokingState) : base(parent, invokingState) { }
		public override int RuleIndex { get { return RULE_equalityExpr; } }
		public EqualityExprContext() { }
		public virtual void CopyFrom(EqualityExprContext context) {
			base.CopyFrom(context);
		}
	}
	public class EqualityExpression1Context : EqualityExprContext {
		public ComparisonExprContext comparisonExpr() {
			return GetRuleContext<ComparisonExprContext>(0);
		}
		public EqualityExpression1Context(EqualityExprContext context) { CopyFrom(context); }
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			IVelririxGrammarVisitor<TResult> typedVisitor = visitor as IVelririxGrammarVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitEqualityExpression1(this);
			else return visitor.VisitChildren(this);
		}
	}
	public class EqualityExpressionContext : EqualityExprContext {
		public EqualityExprContext left;
		public ComparisonExprContext right;
		public EqualityExprContext equalityExpr() {
			return GetRuleContext<EqualityExprContext>(0);
		}
		public ITerminalNode EQEQ() { return GetToken(VelririxGrammarParser.EQEQ, 0); }
		public ITerminalNode EQ() { return GetToken(VelririxGrammarParser.EQ, 0); }
		public ITerminalNode NTEQ1() { return GetToken(VelririxGrammarParser.NTEQ1, 0); }
		public ITerminalNode NTEQ2() { return GetToken(VelririxGrammarParser.NTEQ2, 0); }
		public ComparisonExprContext comparisonExpr() {
			return GetRuleContext<ComparisonExprContext>(0);
		}
		public EqualityExpressionContext(EqualityExprContext context) { CopyFrom(context); }
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			IVelririxGrammarVisitor<TResult> typedVisitor = visitor as IVelririxGrammarVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitEqualityExpression(this);
			else return visitor.VisitChildren(this);
		}
	}

	[RuleVersion(0)]
	public EqualityExprContext equalityExpr() {
		return equalityExpr(0);
	}

	private EqualityExprContext equalityExpr(int _p) {
		ParserRuleContext _parentctx = _ctx;
		int _parentState = State;
		EqualityExprContext _localctx = new EqualityExprContext(_ctx, _parentState);
		EqualityExprContext _prevctx = _localctx;
		int _startState = 20;
		EnterRecursionRule(_localctx, 20, RULE_equalityExpr, _p);
		int _la;
		try {
			int _alt;
			EnterOuterAlt(_localctx, 1);
			_localctx = new EqualityExpression1Context(_localctx);
			_ctx = _localctx;
			_prevctx = _localctx;
			State = 129; comparisonExpr();
			_ctx.stop = _input.Lt(-1);
			State = 136;
			_errHandler.Sync(this);
			_alt = Interpreter.AdaptivePredict(_input, 12, _ctx);
			while (_alt != 2 && _alt != ATN.InvalidAltNumber) {
				if (_alt == 1) {
					if (_parseListeners != null) TriggerExitRuleEvent();
					_prevctx = _localctx;
					_localctx = new EqualityExpressionContext(new EqualityExprContext(_parentctx, _parentState));
					((EqualityExpressionContext)_localctx).left = _prevctx;
					PushNewRecursionContext(_localctx, _startState, RULE_equalityExpr);
					State = 131;
					if (!(Precpred(_ctx, 1))) throw new FailedPredicateException(this, "Precpred(_ctx, 1)");
					State = 132;
					_la = _input.La(1);
					if (!(((_la) & ~0x3f) == 0 && ((1L << _la) & ((1L << EQ) | (1L << EQEQ) | (1L << NTEQ1) | (1L << NTEQ2))) != 0)) {
						_errHandler.RecoverInline(this);
					}
					else {
						if (_input.La(1) == TokenConstants.Eof) {
							matchedEOF = true;
						}
						_errHandler.ReportMatch(this);
						Consume();
					}
					State = 133; ((EqualityExpressionContext)_localctx).right = comparisonExpr();
				}
				State = 138;
				_errHandler.Sync(this);
				_alt = Interpreter.AdaptivePredict(_input, 12, _ctx);
			}
		}
		catch (RecognitionException re) {
			_localctx.exception = re;
			_errHandler.ReportError(this, re);
			_errHandler.Recover(this, re);
		}
		finally {
			UnrollRecursionContexts(_parentctx);
		}
		return _localctx;
	}

	public class ComparisonExprContext : ParserRuleContext {
		public ComparisonExprContext(ParserRuleContext parent, int invokingState) : base(parent, invokingState) { }
		public override int RuleIndex { get { return RULE_comparisonExpr; } }
		public ComparisonExprContext() { }
		public virtual void CopyFrom(ComparisonExprContext context) {
			base.CopyFrom(context);
		}
	}
	public class ComparisonExpression1Context : ComparisonExprContext {
		public AddExprContext addExpr() {
			return GetRuleContext<AddExprContext>(0);
		}
		public ComparisonExpression1Context(ComparisonExprContext context) { CopyFrom(context); }
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			IVelririxGrammarVisitor<TResult> typedVisitor = visitor as IVelririxGrammarVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitComparisonExpression1(this);
			else return visitor.VisitChildren(this);
		}
	}
	public class ComparisonExpressionContext : ComparisonExprContext {
		public AddExprContext left;
		public AddExprContext right;
		public AddExprContext[] addExpr() {
			return GetRuleContexts<AddExprContext>();
		}
		public AddExprContext addExpr(int i) {
			return GetRuleContext<AddExprContext>(i);
		}
		public ITerminalNode LT() { return GetToken(VelririxGrammarParser.LT, 0); }
		public ITerminalNode LE() { return GetToken(VelririxGrammarParser.LE, 0); }
		public ITerminalNode GT() { return GetToken(VelririxGrammarParser.GT, 0); }
		public ITerminalNode GE() { return GetToken(VelririxGrammarParser.GE, 0); }
		public ComparisonExpressionContext(ComparisonExprContext context) { CopyFrom(context); }
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			IVelririxGrammarVisitor<TResult> typedVisitor = visitor as IVelririxGrammarVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitComparisonExpression(this);
			else return visitor.VisitChildren(this);
		}
	}

	[RuleVersion(0)]
	public ComparisonExprContext comparisonExpr() {
		ComparisonExprContext _localctx = new ComparisonExprContext(_ctx, State);
		EnterRule(_localctx, 22, RULE_comparisonExpr);
		int _la;
		try {
			State = 144;
			_errHandler.Sync(this);
			switch (Interpreter.AdaptivePredict(_input, 13, _ctx)) {
			case 1:
				_localctx = new ComparisonExpression1Context(_localctx);
				EnterOuterAlt(_localctx, 1);
				State = 139; addExpr(0);
				break;
			case 2:
				_localctx = new ComparisonExpressionContext(_localctx);
				EnterOuterAlt(_localctx, 2);
				State = 140; ((ComparisonExpressionContext)_localctx).left = addExpr(0);
				State = 141;
				_la = _input.La(1);
				if (!(((_la) & ~0x3f) == 0 && ((1L << _la) & ((1L << GT) | (1L << GE) | (1L << LT) | (1L << LE))) != 0)) {
					_errHandler.RecoverInline(this);
				}
				else {
					if (_input.La(1) == TokenConstants.Eof) {
						matchedEOF = true;
					}
					_errHandler.ReportMatch(this);
					Consume();
				}
				State = 142; ((ComparisonExpressionContext)_localctx).right = addExpr(0);
				break;
			}
		}
		catch (RecognitionException re) {
			_localctx.exception = re;
			_errHandler.ReportError(this, re);
			_errHandler.Recover(this, re);
		}
		finally {
			ExitRule();
		}
		return _localctx;
	}

	public class AddExprContext : ParserRuleContext {
		public AddExprContext(ParserRuleContext parent, int invokingState) : base(parent, invokingState) { }
		public override int RuleIndex { get { return RULE_addExpr; } }
		public AddExprContext() { }
		public virtual void CopyFrom(AddExprContext context) {
			base.CopyFrom(context);
		}
	}
	public class AdditionSubtractionExpression1Context : AddExprContext {
		public ExponentiationExprContext exponentiationExpr() {
			return GetRuleContext<ExponentiationExprContext>(0);
		}
		public AdditionSubtractionExpression1Context(AddExprContext context) { CopyFrom(context); }
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			IVelririxGrammarVisitor<TResult> typedVisitor = visitor as IVelririxGrammarVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitAdditionSubtractionExpression1(this);
			else return visitor.VisitChildren(this);
		}
	}
	public class AdditionSubtractionExpressionContext : AddExprContext {
		public AddExprContext left;
		public IToken @operator;
		public ExponentiationExprContext right;
		public AddExprContext addExpr() {
			return GetRuleContext<AddExprContext>(0);
		}
		public ExponentiationExprContext exponentiationExpr() {
			return GetRuleContext<ExponentiationExprContext>(0);
		}
		public ITerminalNode ADD() { return GetToken(VelririxGrammarParser.ADD, 0); }
		public ITerminalNode SUB() { return GetToken(VelririxGrammarParser.SUB, 0); }
		public AdditionSubtractionExpressionContext(AddExprContext context) { CopyFrom(context); }
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			IVelririxGrammarVisitor<TResult> typedVisitor = visitor as IVelririxGrammarVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitAdditionSubtractionExpression(this);
			else return visitor.VisitChildren(this);
		}
	}

	[RuleVersion(0)]
	public AddExprContext addExpr() {
		return addExpr(0);
	}

	private AddExprContext addExpr(int _p) {
		ParserRuleContext _parentctx = _ctx;
		int _parentState = State;
		AddExprContext _localctx = new AddExprContext(_ctx, _parentState);
		AddExprContext _prevctx = _localctx;
		int _startState = 24;
		EnterRecursionRule(_localctx, 24, RULE_addExpr, _p);
		int _la;
		try {
			int _alt;
			EnterOuterAlt(_localctx, 1);
			_localctx = new AdditionSubtractionExpression1Context(_localctx);
			_ctx = _localctx;
			_prevctx = _localctx;
			State = 147; exponentiationExpr(0);
			_ctx.stop = _input.Lt(-1);
			State = 154;
			_errHandler.Sync(this);
			_alt = Interpreter.AdaptivePredict(_input, 14, _ctx);
			while (_alt != 2 && _alt != ATN.InvalidAltNumber) {
				if (_alt == 1) {
					if (_parseListeners != null) TriggerExitRuleEvent();
					_prevctx = _localctx;
					_localctx = new AdditionSubtractionExpressionContext(new AddExprContext(_parentctx, _parentState));
					((AdditionSubtractionExpressionContext)_localctx).left = _prevctx;
					PushNewRecursionContext(_localctx, _startState, RULE_addExpr);
					State = 149;
					if (!(Precpred(_ctx, 1))) throw new FailedPredicateException(this, "Precpred(_ctx, 1)");
					State = 150;
					((AdditionSubtractionExpressionContext)_localctx).@operator = _input.Lt(1);
					_la = _input.La(1);
					if (!(_la == ADD || _la == SUB)) {
						((AdditionSubtractionExpressionContext)_localctx).@operator = _errHandler.RecoverInline(this);
					}
					else {
						if (_input.La(1) == TokenConstants.Eof) {
							matchedEOF = true;
						}
						_errHandler.ReportMatch(this);
						Consume();
					}
					State = 151; ((AdditionSubtractionExpressionContext)_localctx).right = exponentiationExpr(0);
				}
				State = 156;
				_errHandler.Sync(this);
				_alt = Interpreter.AdaptivePredict(_input, 14, _ctx);
			}
		}
		catch (RecognitionException re) {
			_localctx.exception = re;
			_errHandler.ReportError(this, re);
			_errHandler.Recover(this, re);
		}
		finally {
			UnrollRecursionContexts(_parentctx);
		}
		return _localctx;
	}

	public class ExponentiationExprContext : ParserRuleContext {
		public ExponentiationExprContext(ParserRuleContext parent, int invokingState) : base(parent, invokingState) { }
		public override int RuleIndex { get { return RULE_exponentiationExpr; } }
		public ExponentiationExprContext() { }
		public virtual void CopyFrom(ExponentiationExprContext context) {
			base.CopyFrom(context);
		}
	}
	public class ExponentiationExpression1Context : ExponentiationExprContext {
		public MultExprContext multExpr() {
			return GetRuleContext<MultExprContext>(0);
		}
		public ExponentiationExpression1Context(ExponentiationExprContext context) { CopyFrom(context); }
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			IVelririxGrammarVisitor<TResult> typedVisitor = visitor as IVelririxGrammarVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitExponentiationExpression1(this);
			else return visitor.VisitChildren(this);
		}
	}
	public class ExponentiationExpressionContext : ExponentiationExprContext {
		public ExponentiationExprContext left;
		public MultExprContext right;
		public ITerminalNode POW() { return GetToken(VelririxGrammarParser.POW, 0); }
		public ExponentiationExprContext exponentiationExpr() {
			return GetRuleContext<ExponentiationExprContext>(0);
		}
		public MultExprContext multExpr() {
			return GetRuleContext<MultExprContext>(0);
		}
		public ExponentiationExpressionContext(ExponentiationExprContext context) { CopyFrom(context); }
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			IVelririxGrammarVisitor<TResult> typedVisitor = visitor as IVelririxGrammarVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitExponentiationExpression(this);
			else return visitor.VisitChildren(this);
		}
	}

	[RuleVersion(0)]
	public ExponentiationExprContext exponentiationExpr() {
		return exponentiationExpr(0);
	}

	private ExponentiationExprContext exponentiationExpr(int _p) {
		ParserRuleContext _parentctx = _ctx;
		int _parentState = State;
		ExponentiationExprContext _localctx = new ExponentiationExprContext(_ctx, _parentState);
		ExponentiationExprContext _prevctx = _localctx;
		int _startState = 26;
		EnterRecursionRule(_localctx, 26, RULE_exponentiationExpr, _p);
		try {
			int _alt;
			EnterOuterAlt(_localctx, 1);
			_localctx = new ExponentiationExpression1Context(_localctx);
			_ctx = _localctx;
			_prevctx = _localctx;
			State = 158; multExpr(0);
			_ctx.stop = _input.Lt(-1);
			State = 165;
			_errHandler.Sync(this);
			_alt = Interpreter.AdaptivePredict(_input, 15, _ctx);
			while (_alt != 2 && _alt != ATN.InvalidAltNumber) {
				if (_alt == 1) {
					if (_parseListeners != null) TriggerExitRuleEvent();
					_prevctx = _localctx;
					_localctx = new ExponentiationExpressionContext(new ExponentiationExprContext(_parentctx, _parentState));
					((ExponentiationExpressionContext)_localctx).left = _prevctx;
					PushNewRecursionContext(_localctx, _startState, RULE_exponentiationExpr);
					State = 160;
					if (!(Precpred(_ctx, 1))) throw new FailedPredicateException(this, "Precpred(_ctx, 1)");
					State = 161; Match(POW);
					State = 162; ((ExponentiationExpressionContext)_localctx).right = multExpr(0);
				}
				State = 167;
				_errHandler.Sync(this);
				_alt = Interpreter.AdaptivePredict(_input, 15, _ctx);
			}
		}
		catch (RecognitionException re) {
			_localctx.exception = re;
			_errHandler.ReportError(this, re);
			_errHandler.Recover(this, re);
		}
		finally {
			UnrollRecursionContexts(_parentctx);
		}
		return _localctx;
	}

	public class MultExprContext : ParserRuleContext {
		public MultExprContext(ParserRuleContext parent, int invokingState) : base(parent, invokingState) { }
		public override int RuleIndex { get { return RULE_multExpr; } }
		public MultExprContext() { }
		public virtual void CopyFrom(MultExprContext context) {
			base.CopyFrom(context);
		}
	}
	public class MultiplicationDivisionExpression1Context : MultExprContext {
		public NonInfixExprContext nonInfixExpr() {
			return GetRuleContext<NonInfixExprContext>(0);
		}
		public MultiplicationDivisionExpression1Context(MultExprContext context) { CopyFrom(context); }
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			IVelririxGrammarVisitor<TResult> typedVisitor = visitor as IVelririxGrammarVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitMultiplicationDivisionExpression1(this);
			else return visitor.VisitChildren(this);
		}
	}
	public class MultiplicationDivisionExpressionContext : MultExprContext {
		public MultExprContext left;
		public NonInfixExprContext right;
		public MultExprContext multExpr() {
			return GetRuleContext<MultExprContext>(0);
		}
		public ITerminalNode MUL() { return GetToken(VelririxGrammarParser.MUL, 0); }
		public ITerminalNode DIV() { return GetToken(VelririxGrammarParser.DIV, 0); }
		public NonInfixExprContext nonInfixExpr() {
			return GetRuleContext<NonInfixExprContext>(0);
		}
		public MultiplicationDivisionExpressionContext(MultExprContext context) { CopyFrom(context); }
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			IVelririxGrammarVisitor<TResult> typedVisitor = visitor as IVelririxGrammarVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitMultiplicationDivisionExpression(this);
			else return visitor.VisitChildren(this);
		}
	}

	[RuleVersion(0)]
	public MultExprContext multExpr() {
		return multExpr(0);
	}

	private MultExprContext multExpr(int _p) {
		ParserRuleContext _parentctx = _ctx;
		int _parentState = State;
		MultExprContext _localctx = new MultExprContext(_ctx, _parentState);
		MultExprContext _prevctx = _localctx;
		int _startState = 28;
		EnterRecursionRule(_localctx, 28, RULE_multExpr, _p);
		int _la;
		try {
			int _alt;
			EnterOuterAlt(_localctx, 1);
			_localctx = new MultiplicationDivisionExpression1Context(_localctx);
			_ctx = _localctx;
			_prevctx = _localctx;
			State = 169; nonInfixExpr();
			_ctx.stop = _input.Lt(-1);
			State = 176;
			_errHandler.Sync(this);
			_alt = Interpreter.AdaptivePredict(_input, 16, _ctx);
			while (_alt != 2 && _alt != ATN.InvalidAltNumber) {
				if (_alt == 1) {
					if (_parseListeners != null) TriggerExitRuleEvent();
					_prevctx = _localctx;
					_localctx = new MultiplicationDivisionExpressionContext(new MultExprContext(_parentctx, _parentState));
					((MultiplicationDivisionExpressionContext)_localctx).left = _prevctx;
					PushNewRecursionContext(_localctx, _startState, RULE_multExpr);
					State = 171;
					if (!(Precpred(_ctx, 1))) throw new FailedPredicateException(this, "Precpred(_ctx, 1)");
					State = 172;
					_la = _input.La(1);
					if (!(_la == MUL || _la == DIV)) {
						_errHandler.RecoverInline(this);
					}
					else {
						if (_input.La(1) == TokenConstants.Eof) {
							matchedEOF = true;
						}
						_errHandler.ReportMatch(this);
						Consume();
					}
					State = 173; ((MultiplicationDivisionExpressionContext)_localctx).right = nonInfixExpr();
				}
				State = 178;
				_errHandler.Sync(this);
				_alt = Interpreter.AdaptivePredict(_input, 16, _ctx);
			}
		}
		catch (RecognitionException re) {
			_localctx.exception = re;
			_errHandler.ReportError(this, re);
			_errHandler.Recover(this, re);
		}
		finally {
			UnrollRecursionContexts(_parentctx);
		}
		return _localctx;
	}

	public class NumberExprContext : ParserRuleContext {
		public NumberExprContext(ParserRuleContext parent, int invokingState) : base(parent, invokingState) { }
		public override int RuleIndex { get { return RULE_numberExpr; } }
		public NumberExprContext() { }
		public virtual void CopyFrom(NumberExprContext context) {
			base.CopyFrom(context);
		}
	}
	public class PositiveNumberContext : NumberExprContext {
		public ITerminalNode NUMBER() { return GetToken(VelririxGrammarParser.NUMBER, 0); }
		public PositiveNumberContext(NumberExprContext context) { CopyFrom(context); }
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			IVelririxGrammarVisitor<TResult> typedVisitor = visitor as IVelririxGrammarVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitPositiveNumber(this);
			else return visitor.VisitChildren(this);
		}
	}
	public class NegativeNumberContext : NumberExprContext {
		public ITerminalNode SUB() { return GetToken(VelririxGrammarParser.SUB, 0); }
		public ITerminalNode NUMBER() { return GetToken(VelririxGrammarParser.NUMBER, 0); }
		public NegativeNumberContext(NumberExprContext context) { CopyFrom(context); }
		public override TResult Accept<TResult>(IParseTreeVisitor<TResult> visitor) {
			IVelririxGrammarVisitor<TResult> typedVisitor = visitor as IVelririxGrammarVisitor<TResult>;
			if (typedVisitor != null) return typedVisitor.VisitNegativeNumber(this);
			else return visitor.VisitChildren(this);
		}
	}

	[RuleVersion(0)]
	public NumberExprContext numberExpr() {
		NumberExprContext _localctx = new NumberExprContext(_ctx, State);
		EnterRule(_localctx, 30, RULE_numberExpr);
		try {
			State = 182;
			_errHandler.Sync(this);
			switch (_input.La(1)) {
			case NUMBER:
				_localctx = new PositiveNumberContext(_localctx);
				EnterOuterAlt(_localctx, 1);
				State = 179; Match(NUMBER);
				break;
			case SUB:
				_localctx = new NegativeNumberContext(_localctx);
				EnterOuterAlt(_localctx, 2);
				State = 180; Match(SUB);
				State = 181; Match(NUMBER);
				break;
			default:
				throw new NoViableAltException(this);
			}
		}
		catch (RecognitionException re) {
			_localctx.exception = re;
			_errHandler.ReportError(this, re);
			_errHandler.Recover(this, re);
		}
		finally {
			ExitRule();
		}
		return _localctx;
	}

	public override bool Sempred(RuleContext _localctx, int ruleIndex, int predIndex) {
		switch (ruleIndex) {
		case 7: return concatenationExpr_sempred((ConcatenationExprContext)_localctx, predIndex);
		case 8: return andExpr_sempred((AndExprContext)_localctx, predIndex);
		case 9: return orExpr_sempred((OrExprContext)_localctx, predIndex);
		case 10: return equalityExpr_sempred((EqualityExprContext)_localctx, predIndex);
		case 12: return addExpr_sempred((AddExprContext)_localctx, predIndex);
		case 13: return exponentiationExpr_sempred((ExponentiationExprContext)_localctx, predIndex);
		case 14: return multExpr_sempred((MultExprContext)_localctx, predIndex);
		}
		return true;
	}
	private bool concatenationExpr_sempred(ConcatenationExprContext _localctx, int predIndex) {
		switch (predIndex) {
		case 0: return Precpred(_ctx, 1);
		}
		return true;
	}
	private bool andExpr_sempred(AndExprContext _localctx, int predIndex) {
		switch (predIndex) {
		case 1: return Precpred(_ctx, 1);
		}
		return true;
	}
	private bool orExpr_sempred(OrExprContext _localctx, int predIndex) {
		switch (predIndex) {
		case 2: return Precpred(_ctx, 1);
		}
		return true;
	}
	private bool equalityExpr_sempred(EqualityExprContext _localctx, int predIndex) {
		switch (predIndex) {
		case 3: return Precpred(_ctx, 1);
		}
		return true;
	}
	private bool addExpr_sempred(AddExprContext _localctx, int predIndex) {
		switch (predIndex) {
		case 4: return Precpred(_ctx, 1);
		}
		return true;
	}
	private bool exponentiationExpr_sempred(ExponentiationExprContext _localctx, int predIndex) {
		switch (predIndex) {
		case 5: return Precpred(_ctx, 1);
		}
		return true;
	}
	private bool multExpr_sempred(MultExprContext _localctx, int predIndex) {
		switch (predIndex) {
		case 6: return Precpred(_ctx, 1);
		}
		return true;
	}

	public static readonly string _serializedATN =
		"\x3\xAF6F\x8320\x479D\xB75C\x4880\x1605\x191C\xAB37\x3!\xBB\x4\x2\t\x2"+
		"\x4\x3\t\x3\x4\x4\t\x4\x4\x5\t\x5\x4\x6\t\x6\x4\a\t\a\x4\b\t\b\x4\t\t"+
		"\t\x4\n\t\n\x4\v\t\v\x4\f\t\f\x4\r\t\r\x4\xE\t\xE\x4\xF\t\xF\x4\x10\t"+
		"\x10\x4\x11\t\x11\x3\x2\x3\x2\x3\x3\x3\x3\x3\x4\x3\x4\x3\x4\x3\x4\x3\x4"+
		"\x3\x4\x5\x4-\n\x4\x3\x5\x3\x5\x3\x5\x5\x5\x32\n\x5\x3\x5\x3\x5\a\x5\x36"+
		"\n\x5\f\x5\xE\x5\x39\v\x5\x3\x5\x3\x5\x3\x5\a\x5>\n\x5\f\x5\xE\x5\x41"+
		"\v\x5\x5\x5\x43\n\x5\x3\x6\x3\x6\x3\x6\x3\x6\x5\x6I\n\x6\x3\a\x3\a\x3"+
		"\a\x3\a\x3\a\x3\a\x3\a\x3\a\a\aS\n\a\f\a\xE\aV\v\a\x3\a\x3\a\x5\aZ\n\a"+
		"\x3\b\x3\b\x3\b\x3\b\x5\b`\n\b\x3\t\x3\t\x3\t\x3\t\x3\t\x3\t\a\th\n\t"+
		"\f\t\xE\tk\v\t\x3\n\x3\n\x3\n\x3\n\x3\n\x3\n\a\ns\n\n\f\n\xE\nv\v\n\x3"+
		"\v\x3\v\x3\v\x3\v\x3\v\x3\v\a\v~\n\v\f\v\xE\v\x81\v\v\x3\f\x3\f\x3\f\x3"+
		"\f\x3\f\x3\f\a\f\x89\n\f\f\f\xE\f\x8C\v\f\x3\r\x3\r\x3\r\x3\r\x3\r\x5"+
		"\r\x93\n\r\x3\xE\x3\xE\x3\xE\x3\xE\x3\xE\x3\xE\a\xE\x9B\n\xE\f\xE\xE\xE"+
		"\x9E\v\xE\x3\xF\x3\xF\x3\xF\x3\xF\x3\xF\x3\xF\a\xF\xA6\n\xF\f\xF\xE\xF"+
		"\xA9\v\xF\x3\x10\x3\x10\x3\x10\x3\x10\x3\x10\x3\x10\a\x10\xB1\n\x10\f"+
		"\x10\xE\x10\xB4\v\x10\x3\x11\x3\x11\x3\x11\x5\x11\xB9\n\x11\x3\x11\x2"+
		"\x2\t\x10\x12\x14\x16\x1A\x1C\x1E\x12\x2\x2\x4\x2\x6\x2\b\x2\n\x2\f\x2"+
		"\xE\x2\x10\x2\x12\x2\x14\x2\x16\x2\x18\x2\x1A\x2\x1C\x2\x1E\x2 \x2\x2"+
		"\x6\x3\x2\x1D \x3\x2\x19\x1C\x3\x2\x11\x12\x3\x2\x13\x14\xBF\x2\"\x3\x2"+
		"\x2\x2\x4$\x3\x2\x2\x2\x6,\x3\x2\x2\x2\b\x42\x3\x2\x2\x2\nH\x3\x2\x2\x2"+
		"\fY\x3\x2\x2\x2\xE_\x3\x2\x2\x2\x10\x61\x3\x2\x2\x2\x12l\x3\x2\x2\x2\x14"+
		"w\x3\x2\x2\x2\x16\x82\x3\x2\x2\x2\x18\x92\x3\x2\x2\x2\x1A\x94\x3\x2\x2"+
		"\x2\x1C\x9F\x3\x2\x2\x2\x1E\xAA\x3\x2\x2\x2 \xB8\x3\x2\x2\x2\"#\x5\x4"+
		"\x3\x2#\x3\x3\x2\x2\x2$%\x5\x10\t\x2%\x5\x3\x2\x2\x2&\'\a\xE\x2\x2\'("+
		"\x5\x4\x3\x2()\a\xF\x2\x2)-\x3\x2\x2\x2*-\x5\xE\b\x2+-\x5\b\x5\x2,&\x3"+
		"\x2\x2\x2,*\x3\x2\x2\x2,+\x3\x2\x2\x2-\a\x3\x2\x2\x2./\a\f\x2\x2/\x32"+
		"\x5\n\x6\x2\x30\x32\x5\n\x6\x2\x31.\x3\x2\x2\x2\x31\x30\x3\x2\x2\x2\x32"+
		"\x37\x3\x2\x2\x2\x33\x34\a\r\x2\x2\x34\x36\x5\n\x6\x2\x35\x33\x3\x2\x2"+
		"\x2\x36\x39\x3\x2\x2\x2\x37\x35\x3\x2\x2\x2\x37\x38\x3\x2\x2\x2\x38\x43"+
		"\x3\x2\x2\x2\x39\x37\x3\x2\x2\x2:?\x5\f\a\x2;<\a\r\x2\x2<>\x5\n\x6\x2"+
		"=;\x3\x2\x2\x2>\x41\x3\x2\x2\x2?=\x3\x2\x2\x2?@\x3\x2\x2\x2@\x43\x3\x2"+
		"\x2\x2\x41?\x3\x2\x2\x2\x42\x31\x3\x2\x2\x2\x42:\x3\x2\x2\x2\x43\t\x3"+
		"\x2\x2\x2\x44\x45\a\t\x2\x2\x45\x46\a\x3\x2\x2\x46I\a\t\x2\x2GI\a\t\x2"+
		"\x2H\x44\x3\x2\x2\x2HG\x3\x2\x2\x2I\v\x3\x2\x2\x2JK\a\t\x2\x2KL\a\xE\x2"+
		"\x2LZ\a\xF\x2\x2MN\a\t\x2\x2NO\a\xE\x2\x2OT\x5\x4\x3\x2PQ\a\x4\x2\x2Q"+
		"S\x5\x4\x3\x2RP\x3\x2\x2\x2SV\x3\x2\x2\x2TR\x3\x2\x2\x2TU\x3\x2\x2\x2"+
		"UW\x3\x2\x2\x2VT\x3\x2\x2\x2WX\a\xF\x2\x2XZ\x3\x2\x2\x2YJ\x3\x2\x2\x2"+
		"YM\x3\x2\x2\x2Z\r\x3\x2\x2\x2[`\a\b\x2\x2\\`\a\a\x2\x2]`\x5 \x11\x2^`"+
		"\a\x5\x2\x2_[\x3\x2\x2\x2_\\\x3\x2\x2\x2_]\x3\x2\x2\x2_^\x3\x2\x2\x2`"+
		"\xF\x3\x2\x2\x2\x61\x62\b\t\x1\x2\x62\x63\x5\x12\n\x2\x63i\x3\x2\x2\x2"+
		"\x64\x65\f\x3\x2\x2\x65\x66\a\x10\x2\x2\x66h\x5\x12\n\x2g\x64\x3\x2\x2"+
		"\x2hk\x3\x2\x2\x2ig\x3\x2\x2\x2ij\x3\x2\x2\x2j\x11\x3\x2\x2\x2ki\x3\x2"+
		"\x2\x2lm\b\n\x1\x2mn\x5\x14\v\x2nt\x3\x2\x2\x2op\f\x3\x2\x2pq\a\x16\x2"+
		"\x2qs\x5\x14\v\x2ro\x3\x2\x2\x2sv\x3\x2\x2\x2tr\x3\x2\x2\x2tu\x3\x2\x2"+
		"\x2u\x13\x3\x2\x2\x2vt\x3\x2\x2\x2wx\b\v\x1\x2xy\x5\x16\f\x2y\x7F\x3\x2"+
		"\x2\x2z{\f\x3\x2\x2{|\a\x17\x2\x2|~\x5\x16\f\x2}z\x3\x2\x2\x2~\x81\x3"+
		"\x2\x2\x2\x7F}\x3\x2\x2\x2\x7F\x80\x3\x2\x2\x2\x80\x15\x3\x2\x2\x2\x81"+
		"\x7F\x3\x2\x2\x2\x82\x83\b\f\x1\x2\x83\x84\x5\x18\r\x2\x84\x8A\x3\x2\x2"+
		"\x2\x85\x86\f\x3\x2\x2\x86\x87\t\x2\x2\x2\x87\x89\x5\x18\r\x2\x88\x85"+
		"\x3\x2\x2\x2\x89\x8C\x3\x2\x2\x2\x8A\x88\x3\x2\x2\x2\x8A\x8B\x3\x2\x2"+
		"\x2\x8B\x17\x3\x2\x2\x2\x8C\x8A\x3\x2\x2\x2\x8D\x93\x5\x1A\xE\x2\x8E\x8F"+
		"\x5\x1A\xE\x2\x8F\x90\t\x3\x2\x2\x90\x91\x5\x1A\xE\x2\x91\x93\x3\x2\x2"+
		"\x2\x92\x8D\x3\x2\x2\x2\x92\x8E\x3\x2\x2\x2\x93\x19\x3\x2\x2\x2\x94\x95"+
		"\b\xE\x1\x2\x95\x96\x5\x1C\xF\x2\x96\x9C\x3\x2\x2\x2\x97\x98\f\x3\x2\x2"+
		"\x98\x99\t\x4\x2\x2\x99\x9B\x5\x1C\xF\x2\x9A\x97\x3\x2\x2\x2\x9B\x9E\x3"+
		"\x2\x2\x2\x9C\x9A\x3\x2\x2\x2\x9C\x9D\x3\x2\x2\x2\x9D\x1B\x3\x2\x2\x2"+
		"\x9E\x9C\x3\x2\x2\x2\x9F\xA0\b\xF\x1\x2\xA0\xA1\x5\x1E\x10\x2\xA1\xA7"+
		"\x3\x2\x2\x2\xA2\xA3\f\x3\x2\x2\xA3\xA4\a\x15\x2\x2\xA4\xA6\x5\x1E\x10"+
		"\x2\xA5\xA2\x3\x2\x2\x2\xA6\xA9\x3\x2\x2\x2\xA7\xA5\x3\x2\x2\x2\xA7\xA8"+
		"\x3\x2\x2\x2\xA8\x1D\x3\x2\x2\x2\xA9\xA7\x3\x2\x2\x2\xAA\xAB\b\x10\x1"+
		"\x2\xAB\xAC\x5\x6\x4\x2\xAC\xB2\x3\x2\x2\x2\xAD\xAE\f\x3\x2\x2\xAE\xAF"+
		"\t\x5\x2\x2\xAF\xB1\x5\x6\x4\x2\xB0\xAD\x3\x2\x2\x2\xB1\xB4\x3\x2\x2\x2"+
		"\xB2\xB0\x3\x2\x2\x2\xB2\xB3\x3\x2\x2\x2\xB3\x1F\x3\x2\x2\x2\xB4\xB2\x3"+
		"\x2\x2\x2\xB5\xB9\a\x6\x2\x2\xB6\xB7\a\x12\x2\x2\xB7\xB9\a\x6\x2\x2\xB8"+
		"\xB5\x3\x2\x2\x2\xB8\xB6\x3\x2\x2\x2\xB9!\x3\x2\x2\x2\x14,\x31\x37?\x42"+
		"HTY_it\x7F\x8A\x92\x9C\xA7\xB2\xB8";
	public static readonly ATN _ATN =
		new ATNDeserializer().Deserialize(_serializedATN.ToCharArray());
}
} // namespace FormulaEngine.Parser.Generated
