/*
 * Wraps one expression of a chosen grammar. The constructor parses it with a grammar instance
 * shared by all rules of that type and turns parser messages into text in Errors. Validate walks
 * the AST to report a missing tree, nested sums and wrong argument counts, and it sets
 * IsCrossPeriod when it finds a "{{" reference. Run and Execute evaluate only when Errors is empty
 * and pass IsCrossPeriod to the grammar, so Validate must run first for that flag to take effect.
 * Equals compares rules of the same grammar type by their text after whitespace normalization.
 */
using System;
using System.Text.RegularExpressions;
using Draveno.Cyrovel.Velbevo.DalmeVia.Grammars;
using Draveno.Cyrovel.Velbevo.DalmeVia.Grammars.Ast.Control;
using Draveno.Cyrovel.Velbevo.DalmeVia.Grammars.Runtime;
using Draveno.Cyrovel.Velbevo.DalmeVia.Grammars.Runtime.Types;
using Draveno.Cyrovel.Velbevo.DalmeVia.Grammars.Runtime.CalculationEngine;
using Irony;
using Irony.Ast;
using Irony.Parsing;
using Irony.Interpreter;
using System.Collections.Generic;

namespace Draveno.Cyrovel.Velbevo.DalmeVia
{
    /// <summary>
    /// Правило.
    /// </summary>
    public class Rule
    {
        /// <summary>
        /// Holds the expression trimmed by the constructor; a null argument stays null and a
        /// whitespace-only one becomes empty.
        /// </summary>
        public string Expr;
        
        // Регулярки для нормализации
        private static readonly Regex LogicalPredicateRegex = new Regex(@"\s*(\|[<=>]+\|)+\s*");
        /// <summary>
        /// Used for the period grammar, where comparisons are bare: "&amp;NP &gt;= 3" becomes
        /// "&amp;NP&gt;=3".
        /// </summary>
        private static readonly Regex LogicalPeriodPredicateRegex = new Regex(@"\s*([<=>]+)+\s*");
        /// <summary>
        /// Drops whitespace around single operators, parentheses, braces and commas, so "abs ( 1 ,
        /// 2 )" becomes "abs(1,2)". Inside the class, "+-/" is a character range covering '+', ',',
        /// '-', '.' and '/'.
        /// </summary>
        private static readonly Regex ArithOperatorAndBracesRegex = new Regex(@"\s*([*+-/(){},]){1}\s*");

        /// <summary>
        /// Экземпляры соответствующих грамматик. Создаются при первом обращении.
        /// </summary>
        private static readonly Dictionary<GrammarType, BaseGrammar> Grammars = new Dictionary<GrammarType, BaseGrammar>
        {
            {GrammarType.Control,       new Grammars.Control()},
            {GrammarType.PeriodClause,  new Grammars.PeriodClause()}
        };

        /// <summary>
        /// Дерево.
        /// </summary>
        public ParseTree ParseTree {get; private set;}

        /// <summary>
        /// Selects the shared grammar used for parsing and running; Equals treats rules of
        /// different types as unequal.
        /// </summary>
        private readonly GrammarType _grammarType;

        /// <summary>
        /// Строка перехода между периодами.
        /// </summary>
        public bool IsCrossPeriod { get; private set; }

        // Словарь для сообщений об ошибках
        private static readonly Dictionary<ErrorLevel, string> _friendlyLevel = new Dictionary<ErrorLevel, string>
        {
            {ErrorLevel.Error, "Ошибка"},
            {ErrorLevel.Warning, "Предупреждение"},
            {ErrorLevel.Info, "Инфо"},
        };

        /// <summary>
        /// Список ошибок.
        /// </summary>
        public List<string> Errors = new List<string>();

        /// <summary>
        /// Ожидаемое количество параметров.
        /// </summary>
        private static readonly Dictionary<string, int[]> ExpectedParams = new Dictionary<string, int[]>
        {
            {"{", new[] {3, 6}},
            {"{{", new[] {3, 6}},
            {"abs", new[] {1, 1}},
            {"floor", new[] {1, 1}},
            {"isnull", new[] {2, 2}},
            {"nullif", new[] {2, 2}},
            {"round", new[] {2, 3}},
            {"coalesce", new[] {-1, -1}},
            {"sum", new[] {-1, -1}}
        };

        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param Правило="expr"></param>
        public Rule(string expr, GrammarType grammarType)
        {
            _grammarType = grammarType;

            // Each Rule gets its own parser over the grammar instance from the static dictionary,
            // so any state that Run stores on that grammar is shared by all rules of the type.
            var parser = new Parser(Grammars[_grammarType]);

            Expr = expr;

            // Null, empty or whitespace-only input is not parsed. ParseTree stays null and Errors
            // stays empty, so Validate returns true and Run returns True.
            if (!string.IsNullOrEmpty(Expr))
            {
                Expr = Expr.Trim();
                if (Expr != string.Empty)
                {
                    ParseTree = parser.Parse(Expr);

                    if (ParseTree.HasErrors())
                    {
                        foreach (var error in ParseTree.ParserMessages)
                        {
                            // Every parser message lands in Errors, warnings and info included, so
                            // any of them makes Validate fail and Run return Invalid.
                            AddError(error.Level, error.Location.Position, error.Message);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Добавление ошибки.
        /// </summary>
        /// <param Типс="level"></param>
        /// <param Позиция="position"></param>
        /// <param Сообщение="message"></param>
        private void AddError(ErrorLevel level, int position, string message)
        {
            Errors.Add(string.Format("[{0} в позиции {1}] {2}", _friendlyLevel[level], position, message));
        }

        /// <summary>
        /// Валидация.
        /// </summary>
        public bool Validate()
        {
            if (ParseTree != null && ParseTree.Root != null)
            {
                // A root without an AST node means the typed nodes were not built; the walk is not
                // attempted.
                if (ParseTree.Root.AstNode == null)
                {
                    AddError(ErrorLevel.Error, 0, "Не удалось создать AST дерево");
                    return false;
                }
                // The walk may add errors and set IsCrossPeriod; the error count below includes
                // what it adds.
                CheckFunctions(ParseTree.Root.AstNode as IBrowsableAstNode);
            }

            // This also covers errors recorded by the constructor during parsing, after which
            // the parser leaves no root.
            if (Errors.Count > 0)
                return false;

            return true;
        }

        /// <summary>
        /// Проверка функций.
        /// </summary>
        /// <param AST-дерево="astNode"></param>
        private void CheckFunctions(IBrowsableAstNode astNode)
        {
            if (astNode != null)
            {
                var childNodes = astNode.GetChildNodes();

                // Only function-type nodes are checked. Their first child is the argument-list
                // node, and that node's own children are the arguments counted below.
                if (astNode is BaseFunctionNode && childNodes is AstNodeList)
                {
                    var function = (astNode as BaseFunctionNode).Name;
                    var params_ = ((childNodes as AstNodeList)[0] as IBrowsableAstNode).GetChildNodes();
                    var friendlyFunctionName = "Функция \"" + function + "\"";

                    // For cell references the message names the grammar term, for example "текущий
                    // период", instead of a function. Any "{{" in the tree marks the rule as
                    // cross-period, and the flag is never cleared.
                    if (function.StartsWith("{"))
                    {
                        friendlyFunctionName = (astNode as AstNode).Term.Name;
                        if (function == "{{")
                        {
                            IsCrossPeriod = true;
                        }
                    }

                    SourceLocation location;

                    // The search starts at the node's first child, so the sum itself is not
                    // matched. In "sum abs(sum {[1][2][3]})" the error is placed at the outer sum,
                    // with the inner sum's position in the message.
                    if (function == "sum" && FindSum((childNodes as AstNodeList)[0], out location))
                    {
                        AddError(ErrorLevel.Error,
                                 astNode.Position,
                                 "Вложенный оператор SUM не допускается (позиция: " + location.Position + ")");
                    }

                    // ExpectedParams gives [min, max], and a minimum of -1 skips the check. For
                    // example, "round" with 4 arguments yields "(4, ожидается: 2-3)" and "abs"
                    // with 2 yields "(2, ожидается: 1)".
                    if (ExpectedParams[function][0] >= 0 && params_ is AstNodeList)
                    {
                        if ((params_ as AstNodeList).Count < ExpectedParams[function][0]
                            || (params_ as AstNodeList).Count > ExpectedParams[function][1])
                        {
                            AddError(ErrorLevel.Error,
                                     astNode.Position,
                                     string.Format("{0} имеет некорректное количество параметров ({1}, ожидается: {2}{3})",
                                                   friendlyFunctionName,
                                                   (params_ as AstNodeList).Count,
                                                   ExpectedParams[function][0],
                                                   ExpectedParams[function][0] != ExpectedParams[function][1] ? "-" + ExpectedParams[function][1] : ""
                                     ));
                        }
                    }
                }

                // Recursion continues into every child, checked nodes included, so functions
                // nested in arguments are validated too.
                foreach (var child in childNodes)
                {
                    CheckFunctions(child as IBrowsableAstNode);
                }
            }
        }
        
        /// <summary>
        /// Collapses each run of whitespace to one space and trims the ends; a null separator array
        /// splits on whitespace characters. Null or empty input yields an empty string.
        /// </summary>
        private static string NormalizeSpaces(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }
            return string.Join(" ", value.Split((string[])null, StringSplitOptions.RemoveEmptyEntries));
        }
        
        /// <summary>
        /// For Control, "{[1][2][3]}  |&gt;=|  abs ( 1 )" first becomes "{[1][2][3]} |&gt;=| abs (
        /// 1 )", then "{[1][2][3]}|&gt;=|abs ( 1 )", then "{[1][2][3]}|&gt;=|abs(1)", so it equals
        /// the unspaced form.
        /// </summary>
        private static bool EqualsWithSpacesNormalization(string valueA, string valueB, GrammarType grammarType)
        {
            var a = NormalizeSpaces(valueA);
            var b = NormalizeSpaces(valueB);

            if (grammarType == GrammarType.Control)
            {
                a = LogicalPredicateRegex.Replace(a, "$1");
                b = LogicalPredicateRegex.Replace(b, "$1");
            }
            else
            {
                a = LogicalPeriodPredicateRegex.Replace(a, "$1");
                b = LogicalPeriodPredicateRegex.Replace(b, "$1");
            }
            a = ArithOperatorAndBracesRegex.Replace(a, "$1");
            b = ArithOperatorAndBracesRegex.Replace(b, "$1");
            return object.Equals(a, b);
        }

        public bool Equals(Rule other)
        {
            // Rules of different grammar types never compare equal, even when their text is
            // identical.
            if (this._grammarType != other._grammarType)
            {
                return false;
            }
            return EqualsWithSpacesNormalization(this.Expr, other.Expr, this._grammarType);
        }

        /// <summary>
        /// Поиск суммы.
        /// </summary>
        /// <param Узел AST-дерева="astNode"></param>
        /// <param Найденное место="location"></param>
        private static bool FindSum(IBrowsableAstNode astNode, out SourceLocation location)
        {
            location = new SourceLocation(0, 0, 0);
            var childs = astNode.GetChildNodes() as AstNodeList;

            // The node is tested before its children, so the first sum met in depth-first order is
            // returned.
            if (astNode is BaseFunctionNode && (astNode as BaseFunctionNode).Name == "sum")
            {
                location = (astNode as AstNode).Location;
                return true;
            }

            foreach (var child in childs)
            {
                if (FindSum(child, out location)) return true;
            }

            return false;
        }

        /// <summary>
        /// Вычисление.
        /// </summary>
        public RunResult Run(IExternalRuntime externalRuntime, IArithmeticSetup arithmeticSetup, bool weak)
        {
            // Returns Invalid when Errors is non-empty, True for an empty expression and Error
            // when evaluation throws RuntimeException; other exceptions pass to the caller.
            if (Errors.Count == 0)
            {
                if (!string.IsNullOrEmpty(Expr))
                {
                    try
                    {
                        BooleanMatrix<Matrix<double, DoubleCalculator>, double> result = Execute(externalRuntime, arithmeticSetup, weak, null, null);

                        // In weak mode the matrix's WeakValue decides the outcome; otherwise its
                        // explicit conversion to bool does.
                        if (weak)
                        {
                            return result.WeakValue ? RunResult.True : RunResult.False;
                        }
                        else
                        {
                            return (bool) result ? RunResult.True : RunResult.False;
                        }
                    }
                    catch (RuntimeException)
                    {
                        return RunResult.Error;
                    }
                }
                else
                    return RunResult.True;
            }
            
            return RunResult.Invalid;
        }
        
        /// <summary>
        /// Runs the shared grammar with this rule's tree and IsCrossPeriod. A result that is not
        /// already a boolean matrix is unboxed as bool and wrapped in a scalar matrix.
        /// </summary>
        internal BooleanMatrix<Matrix<double, DoubleCalculator>, double> Execute(IExternalRuntime externalRuntime, IArithmeticSetup arithmeticSetup, bool weak, IGatherSource gatherSource = null, List<string[]> conditionalRows = null)
        {
            if (Errors.Count == 0)
            {
                if (!string.IsNullOrEmpty(Expr))
                {
                    object result = Grammars[_grammarType].Run(ParseTree, externalRuntime, arithmeticSetup, weak, gatherSource, conditionalRows, IsCrossPeriod);

                    if (result is BooleanMatrix<Matrix<double, DoubleCalculator>, double>)
                    {
                        return result as BooleanMatrix<Matrix<double, DoubleCalculator>, double>;
                    }

                    return BooleanMatrix<Matrix<double, DoubleCalculator>, double>.CreateScalarMatrix((bool) result, weak);
                }

                // An empty expression counts as true; a rule with errors yields a scalar matrix
                // built from null.
                return BooleanMatrix<Matrix<double, DoubleCalculator>, double>.CreateScalarMatrix(true, weak);
            }

            return BooleanMatrix<Matrix<double, DoubleCalculator>, double>.CreateScalarMatrix(null, weak);
        }
    }
}
