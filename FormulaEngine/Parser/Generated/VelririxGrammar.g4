grammar VelririxGrammar;

/*
 * Parser Rules
 */

evaluate
    : expr                                                      # Expression
    ;

expr
    : concatenationExpr
    ;

nonInfixExpr
    : LPAREN expr RPAREN                                        # ParenthesisExpression
    | literal                                                   # LiteralExpression
    | accessor                                                  # AccessorExpression
    ;

accessor
    : (ACCESSOR accessorComponent | accessorComponent) (PROPERTY_ACCESSOR accessorComponent)*   # AccessorExpr
    | function (PROPERTY_ACCESSOR accessorComponent)*                                           # FunctionAccessorExpr
    ;

accessorComponent
    : IDENTIFIER ':' IDENTIFIER                                 # AccessorComponent1
    | IDENTIFIER                                                # AccessorComponent2
    ;

function
    : functionName=IDENTIFIER LPAREN RPAREN                     # EmptyFunction
    | functionName=IDENTIFIER LPAREN expr (',' expr)* RPAREN    # ParameterizedFunction
    ;

literal
    : BOOLEAN                                                   # BooleanExpression
    | NULL                                                      # NullExpression
    | numberExpr                                                # NumberExpression
    | TEXT                                                      # TextExpression
    ;

concatenationExpr
    : andExpr                                                   # ConcatenationExpression1
    | left=concatenationExpr CONCATINATOR right=andExpr         # ConcatenationExpression
    ;

andExpr
    : orExpr                                                    # AndExpression1
    | left=andExpr AND right=orExpr                             # AndExpression
    ;

orExpr
    : equalityExpr                                              # OrExpression1
    | left=orExpr OR right=equalityExpr                         # OrExpression
    ;

equalityExpr
    : comparisonExpr                                            # EqualityExpression1
    | left=equalityExpr (EQEQ | EQ | NTEQ1 | NTEQ2) right=comparisonExpr   # EqualityExpression
    ;

comparisonExpr
    : addExpr                                                   # ComparisonExpression1
    | left=addExpr (LT | LE | GT | GE) right=addExpr            # ComparisonExpression
    ;

addExpr
    : exponentiationExpr                                        # AdditionSubtractionExpression1
    | left=addExpr operator=(ADD | SUB) right=exponentiationExpr   # AdditionSubtractionExpression
    ;

exponentiationExpr
    : multExpr                                                  # ExponentiationExpression1
    | left=exponentiationExpr POW right=multExpr                # ExponentiationExpression
    ;

multExpr
    : nonInfixExpr                                              # MultiplicationDivisionExpression1
    | left=multExpr (MUL | DIV) right=nonInfixExpr              # MultiplicationDivisionExpression
    ;

numberExpr
    : NUMBER                                                    # PositiveNumber
    | SUB NUMBER                                                # NegativeNumber
    ;

/*
 * Lexer Rules
 */

// Double- or single-quoted text; a backslash followed by the quote does not end it.
TEXT
    : '"' ( '\\"' | ~'"' )* '"'
    | '\'' ( '\\\'' | ~'\'' )* '\''
    ;

NUMBER      : [0-9]+ ('.' [0-9]+)? ;

NULL        : N U L L ;
BOOLEAN     : T R U E | F A L S E ;

IDENTIFIER  : [a-zA-Z_] [a-zA-Z_0-9]* ;

SQUOTE              : '\'' ;
DQUOTE              : '"' ;
ACCESSOR            : '$' ;
PROPERTY_ACCESSOR   : '.' ;
LPAREN              : '(' ;
RPAREN              : ')' ;
CONCATINATOR        : '&' ;
ADD                 : '+' ;
SUB                 : '-' ;
MUL                 : '*' ;
DIV                 : '/' ;
POW                 : '^' ;
AND                 : '&&' ;
OR                  : '||' ;
NOT                 : '!' ;
GT                  : '>' ;
GE                  : '>=' ;
LT                  : '<' ;
LE                  : '<=' ;
EQ                  : '=' ;
EQEQ                : '==' ;
NTEQ1               : '!=' ;
NTEQ2               : '<>' ;

WS                  : [ \t\r\n]+ -> skip ;

fragment A : [aA] ;
fragment E : [eE] ;
fragment F : [fF] ;
fragment L : [lL] ;
fragment N : [nN] ;
fragment R : [rR] ;
fragment S : [sS] ;
fragment T : [tT] ;
fragment U : [uU] ;
