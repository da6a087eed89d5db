/*
 * Defines the Irony grammar for control conditions. These are logical combinations of comparisons
 * between arithmetic expressions whose operands are constants, cell references in braces, sums,
 * built-in functions and the &NP period operand. The constructor builds the terminals, wires the
 * rules, sets operator precedence and marks punctuation and transient nodes, so the parser yields
 * a compact AST of the node types given to each nonterminal. CreateRuntime then passes the per-run
 * settings that BaseGrammar.Run stored on this instance to a new Runtime.Control.
 */
using Draveno.Cyrovel.Velbevo.DalmeVia.Grammars.Ast.Control;
using Draveno.Cyrovel.Velbevo.DalmeVia.Grammars.Ast.PeriodClause;
using Draveno.Cyrovel.Velbevo.DalmeVia.Grammars.Runtime;
using Draveno.Cyrovel.Velbevo.DalmeVia.Grammars.Runtime.CalculationEngine;
using Draveno.Cyrovel.Velbevo.DalmeVia.Grammars.Runtime.Types;
using Irony.Ast;
using Irony.Parsing;
using Irony.Interpreter;

namespace Draveno.Cyrovel.Velbevo.DalmeVia.Grammars
{
    /// <summary>
    /// Грамматика.
    /// </summary>
    class Control : BaseGrammar
    {
        /// <summary>
        /// Конструктор.
        /// </summary>
        public Control()
        {
            // Основные
            var constant = new NumberLiteral("константа", NumberOptions.AllowStartEndDot | NumberOptions.AllowSign, typeof(LiteralValueNode)) { DefaultIntTypes = new[] { System.TypeCode.Int32 }, DefaultFloatType = System.TypeCode.Double };
            // Besides ordinary identifier characters, these tokens may contain '.', 'А' and 'Г',
            // and may also start with a digit.
            var specification = new IdentifierTerminal("идентификатор специфики", ".АГ", "0123456789") { AstConfig = { NodeType = typeof(LiteralValueNode) } };
            var integer = new NumberLiteral("номер", NumberOptions.IntOnly, typeof(LiteralValueNode)) { DefaultIntTypes = new[] { System.TypeCode.Int32 } };
            // The sign option is removed so that in a range such as "1-5" the '-' is scanned as
            // the range separator, not as the sign of 5.
            integer.Options &= ~NumberOptions.AllowSign;
            var condition                       = new NonTerminal("условие");
            var logicalExpression               = new NonTerminal("логическое выражение");
            var merge                           = new NonTerminal("объединение", typeof(Ast.LogicalPredicatNode));
            // The second argument is an error alias, so parser messages name the expected token
            // "operator" instead of listing each symbol.
            var logicalOperation                = new NonTerminal("логическая операция", "operator");
            var arithmeticExpression            = new NonTerminal("арифметическое выражение", typeof(BinaryOperationNode));
            var arithmeticExpressionOrClone     = new NonTerminal("арифметическое выражение");
            var comparison                      = new NonTerminal("сравнение", typeof(BinaryOperationNode));
            var comparisonOperation             = new NonTerminal("сравнение", "operator");
            var sugarComparison                 = new NonTerminal("сравнение (сахар)");
            var arithmeticOperation             = new NonTerminal("арифметическая операция", "operator");
            // AllowAlphaAfterKeyword lets "sum" match as the keyword even when a letter follows it
            // directly.
            var sumOperator                     = new KeyTerm("sum", "sum") {AllowAlphaAfterKeyword = true};
            var sum                             = new NonTerminal("сумма", typeof(SumNode));
            var sumParameter                    = new NonTerminal("параметр суммы");
            var element                         = new NonTerminal("элемент");
            var function                        = new NonTerminal("функция", typeof(BuiltingFunctionNode));
            var functionName                    = new NonTerminal("имя функции");
            var functionParams                  = new NonTerminal("список параметров функции", typeof(BuiltingFunctionParamListNode));
            // Both kinds of cell reference use the function node type; Rule.CheckFunctions treats
            // nodes named "{" and "{{" as these references.
            var currentPeriod                   = new NonTerminal("текущий период", typeof(BuiltingFunctionNode));
            var previousPeriod                  = new NonTerminal("предыдущий период", typeof(BuiltingFunctionNode));
            // Координаты
            var coordinate                      = new NonTerminal("координаты", typeof(CoordinateNode));
            var coord                           = new NonTerminal("координата");
            var territory                       = new NonTerminal("значения координат");
            var section                         = new NonTerminal("раздел");
            var spec                            = new NonTerminal("специфика");
            var list                            = new NonTerminal("значения специфики");
            var specList                        = new NonTerminal("список значений специфики", typeof(ValueListNode));
            var item                            = new NonTerminal("значение специфики");
            var range                           = new NonTerminal("диапазон специфик", typeof(RangeNode));
            var regList                         = new NonTerminal("список позиций", typeof(ValueListNode));
            var regItem                         = new NonTerminal("позиция", typeof(IdentifierNode));
            var regRange                        = new NonTerminal("диапазон", typeof(RangeNode));
            var wildcard                        = new NonTerminal("все значения", typeof(AllValuesNode));
            // Основные
            Root                                = condition;
            // &NP becomes a GetCurrentPeriodNode and can appear both in period conditions and as
            // an arithmetic operand.
            var periodClauseExpressionOrOperator = new NonTerminal("текущий период", typeof(GetCurrentPeriodNode));
            var periodClauseExpression          = new NonTerminal("выражение условия на период", typeof(OperatorNode));
            var periodClausePeriodList          = new NonTerminal("список периодов", typeof(PeriodListNode));
            var periodClausePeriod              = new NumberLiteral("период", NumberOptions.IntOnly, typeof(LiteralValueNode)) { DefaultIntTypes = new[] { System.TypeCode.Int32 } };

            periodClausePeriod.Options &= ~NumberOptions.AllowSign;
            
            periodClauseExpressionOrOperator.Rule     = ToTerm("&NP");
            // Accepts forms such as "&NP >= 3" or "&NP in (1, 2, 3)"; here the comparison uses the
            // bare operator, not the pipe-wrapped form.
            periodClauseExpression.Rule         = 
                  periodClauseExpressionOrOperator + comparisonOperation + periodClausePeriod
                | periodClauseExpressionOrOperator + "in" + "(" + periodClausePeriodList + ")";
            // MakePlusRule builds a list of one or more periods separated by commas, so an empty
            // "()" does not parse.
            periodClausePeriodList.Rule         = MakePlusRule(periodClausePeriodList, ToTerm(","), periodClausePeriod);
            
            condition.Rule                      = merge | "(" + condition + ")" | logicalExpression;
            merge.Rule                          = condition + logicalOperation + condition;
            logicalOperation.Rule               = ToTerm("and") | "or";
            logicalExpression.Rule              = comparison | arithmeticExpressionOrClone | periodClauseExpression | "(" + logicalExpression + ")";  
            // Comparisons between operands use the pipe-wrapped operator, for example "{[1][2][3]}
            // |>=| 0". The pipes are punctuation and drop out of the tree.
            comparison.Rule                     = logicalExpression + sugarComparison + logicalExpression;
            sugarComparison.Rule                = ToTerm("|") + comparisonOperation + "|";
            comparisonOperation.Rule            = ToTerm("<") | "<=" | "=" | ">=" | ">" | "<>";
            arithmeticOperation.Rule            = ToTerm("+") | "-" | "*" | "/";
            arithmeticExpressionOrClone.Rule    = constant | element | sum | periodClauseExpressionOrOperator | function | arithmeticExpression | "(" + arithmeticExpressionOrClone + ")";
            arithmeticExpression.Rule           = arithmeticExpressionOrClone + arithmeticOperation + arithmeticExpressionOrClone;
            // Function arguments are one or more comma-separated arithmetic expressions; their
            // count is checked in Rule.CheckFunctions, not here.
            functionParams.Rule                 = MakePlusRule(functionParams, ToTerm(","), arithmeticExpressionOrClone);
            functionName.Rule                   = ToTerm("abs") | "coalesce" | "floor" | "isnull" | "nullif" | "round";
            function.Rule                       = functionName + "(" + functionParams + ")";
            
            // A sum operand must be a cell reference, a function call or a parenthesised
            // expression, so "sum 5" does not parse while "sum(5)" does.
            sumParameter.Rule                   = element | function | "(" + arithmeticExpressionOrClone + ")";
            sum.Rule                            = sumOperator + sumParameter;

            element.Rule                        = currentPeriod | previousPeriod;
            currentPeriod.Rule                  = ToTerm("{") + coordinate + "}";
            previousPeriod.Rule                 = ToTerm("{{") + coordinate + "}}";

            wildcard.Rule                       = ToTerm("*");
            // A coordinate is a section, two territory coordinates and up to three optional
            // specification groups, each in square brackets. A reference therefore holds from 3 to
            // 6 bracket groups: "{[1][2-4][*]}" has 3, and appending "[*][*][*]" gives 6.
            coordinate.Rule                     = section + coord + coord + spec + spec + spec;
            spec.Rule                           = Empty | "[" + list + "]";
            list.Rule                           = wildcard | specList;
            specList.Rule                       = MakePlusRule(specList, ToTerm(","), item);
            item.Rule                           = specification | range;
            // A range joins two specification tokens with '-', for example "1.1-1.9".
            range.Rule                          = specification + ToTerm("-") + specification;

            section.Rule                        = "[" + integer + "]";
            coord.Rule                          = "[" + territory + "]";
            // The same "*" token serves as the wildcard inside brackets and as multiplication in
            // arithmetic.
            territory.Rule                      = wildcard | regList;
            regList.Rule                        = MakePlusRule(regList, ToTerm(","), regItem);
            regItem.Rule                        = integer | regRange;
            regRange.Rule                       = integer + ToTerm("-") + integer;
            
            // Приоритет операторов
            RegisterOperators(1, new[] { "or" });
            RegisterOperators(2, new[] { "and" });
            RegisterOperators(3, new[] { "<", "<=", "=", ">=", ">", "<>" });
            RegisterOperators(4, new[] { "+", "-" });
            RegisterOperators(5, new[] { "*", "/" });

            // Прочие настройки грамматики
            MarkPunctuation(",", "|", "(", ")", "}", "}}", "[", "]");
            RegisterBracePair("(", ")");
            RegisterBracePair("{", "}");
            RegisterBracePair("{{", "}}");
            RegisterBracePair("[", "]");

            // Transient nonterminals are replaced by their single child, so wrappers such as
            // element, list or condition leave no nodes of their own, and the AST holds only the
            // typed nodes.
            MarkTransient(arithmeticOperation, comparisonOperation, element, coord, section, regItem, functionName, spec, sumParameter, logicalExpression, logicalOperation, condition, arithmeticExpressionOrClone, sugarComparison, territory, list, item);
            // CreateAst makes the parser build AST nodes from the node types given above;
            // Rule.Validate reports an error when the root has none.
            LanguageFlags = LanguageFlags.CreateAst;
        }

        /// <summary>
        /// Создание runtime'а.
        /// </summary>
        /// <param name="data">Данные языка.</param>
        /// <returns>Runtime.</returns>
        public override LanguageRuntime CreateRuntime(LanguageData data)
        {
            // Copies the per-run fields stored by BaseGrammar.Run; whatever values they hold when
            // the runtime is built are the ones Runtime.Control receives.
            var externalRuntime         = _externalRuntime;
            var gatherSource            = _gatherSource;
            var arithmeticSetup         = _arithmeticSetup;
            var weak                    = _weak;
            var conditionalRows         = _conditionalRows;
            var isCrossPeriod           = _isCrossPeriod;

            return new Runtime.Control(data, externalRuntime, gatherSource, arithmeticSetup, weak, conditionalRows, isCrossPeriod);
        }
    }
}
