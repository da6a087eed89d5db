using System;
using Draveno.Cyrovel.Velbevo.DalmeVia.Grammars.Ast;
using Draveno.Cyrovel.Velbevo.DalmeVia.Grammars.Runtime;
using Irony.Ast;
using Irony.Parsing;
using Irony.Interpreter;

namespace Draveno.Cyrovel.Velbevo.DalmeVia.Grammars
{
    /// <summary>
    /// Грамматика предиката для включения в список дополнительных статей.
    /// Грамматика пока недостаточно общая введены конструкции именно для нужд "дополнительных статей", которые касаются: 
    /// 1. Синтаксиса предиката (например разрешены только вложенные логические выражения, но не простые метрики,)
    /// 2. Допустимой функции - она одна NP, вычисляющая номер текущего периода.
    /// </summary>
    class PeriodClause : BaseGrammar
    {
        /// <summary>
        /// Конструктор грамматики.
        /// </summary>
        public PeriodClause()
        {
            // Период
            var period = new NumberLiteral("период", NumberOptions.IntOnly, typeof(LiteralValueNode))
            {
                DefaultIntTypes = new[] { TypeCode.Int32 }
            };
            // Clearing AllowSign makes the grammar reject "-1" as a period; negative numbers are
            // not valid period values.
            period.Options &= ~NumberOptions.AllowSign; // убираем возможный знак
            
            // Общее выражение.
            var generalClause = new NonTerminal("логическое выражение");

            // Логические выражения
            var logicalOperator = new NonTerminal("логическая операция", "operator"); // лог. операция
            var onClausule = new NonTerminal("сравнение", "operator");  // сравнение для перода
            //параметры
            var periodTerminal = new NonTerminal("период");
            var logicalClause = new NonTerminal("условие на период");
            var notationOperator = new NonTerminal("выражение условия на период", typeof(Ast.PeriodClause.OperatorNode));
            var periodList = new NonTerminal("список периодов", typeof(Ast.PeriodClause.PeriodListNode));
            var operatorRepeater = new NonTerminal("синтаксическая уловка");
            // Объединение условий - для логического выражения
            var unite = new NonTerminal("объединение", typeof(LogicalPredicatNode));

            //Текущий период
            var currentPeriodPT = new NonTerminal("текущий период", typeof(Ast.PeriodClause.GetCurrentPeriodNode));

            Root = generalClause;

            logicalOperator.Rule = ToTerm("and") | "or"; // логические операции
            // Every input must be wrapped as "(&...)". A bare comparison such as "NP = 3" is not a
            // valid root.
            generalClause.Rule = ToTerm("(") + "&" + logicalClause + ")";
            // This rule is left-recursive through unite. Parse conflicts between nested and/or are
            // settled by the operator precedences registered below.
            logicalClause.Rule = unite | "(" + logicalClause + ")"|notationOperator; // объединение, условие в скобках или сравнение
            operatorRepeater.Rule = ToTerm("&") | Empty;
            // The optional "&" after and/or lets each joined condition be written with the same
            // "&" prefix as the first one.
            unite.Rule = logicalClause + logicalOperator + operatorRepeater + logicalClause; // связка выражений
            currentPeriodPT.Rule = ToTerm("NP"); // текущий период
            notationOperator.Rule = currentPeriodPT + onClausule + period |
                                  currentPeriodPT + "in" +"("+periodList+")";// сравнение
            // The list takes one or more periods with no trailing comma, so "NP in ()" is a syntax
            // error.
            periodList.Rule = MakePlusRule(periodList, ToTerm(","), period); //список из 1 и больше чисел
            onClausule.Rule = ToTerm("<") | "<=" | "=" | ">=" | ">" | "<>";
           
            // операторы - нужны для опереденния порядка приоритетов и ассоциативности.
            RegisterOperators(1, "or");
            // "and" binds tighter than "or", so "a or b and c" parses as "a or (b and c)".
            RegisterOperators(2, "and");
            RegisterOperators(3, "<", "<=", "=", ">=", ">", "<>");

            // следующие за First операторы будут левоассоциативными - поведение по умолчанию

            MarkPunctuation(",", "(", ")","&");

            // Registering the pair makes the parser check that parentheses are matched.
            RegisterBracePair("(", ")"); // Связка круглых скобок
            // Не будут выводиться в AST - транзитные грамматики
            MarkTransient(onClausule, logicalOperator, periodTerminal, operatorRepeater, generalClause, logicalClause);

            LanguageFlags = LanguageFlags.CreateAst; // Компиляция в Ast
        }

        /// <summary>
        /// Создание среды выполнения.
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public override LanguageRuntime CreateRuntime(LanguageData data)
        {
            // The runtime gets the base grammar's external runtime and gather source, so
            // evaluation depends on those fields being set.
            return new Period(data, _externalRuntime, _gatherSource);
        }   
    }
}
