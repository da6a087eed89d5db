/*
 * Parses one control relation into three Rule parts (the rule, its condition and a period clause)
 * and evaluates it against an external runtime, putting each run's output into a new
 * ExpressionRunResult rather than into the instance. Construction reads the attributes, then Init
 * parses and validates the parts and moves Stage through Parsing, Validate and Ok, falling back to
 * Mode.Blocked on any attribute, parse or validation error. Run checks the period clause,
 * evaluates the condition as a row filter, executes the rule restricted to those rows and compares
 * the two boolean matrices cell by cell. Each failing cell goes to MakeResultDetail, which picks a
 * reportable section, row key and column from the rule's operands and stores the left and right
 * values with their difference. Run does touch instance state briefly, setting Fault to 0 while
 * the condition is evaluated.
 */
namespace Draveno.Cyrovel.Velbevo.DalmeVia
{
    using System;
    using System.Collections.Generic;
    using System.Xml;
    using Draveno.Cyrovel.Velbevo.DalmeVia.Grammars.Runtime;
    using Draveno.Cyrovel.Velbevo.DalmeVia.Grammars.Runtime.CalculationEngine;
    using Grammars.Runtime.Types;
    using Irony.Parsing;
    using DoubleMatrix = Grammars.Runtime.Types.Matrix<double, Grammars.Runtime.CalculationEngine.DoubleCalculator>;

    /// <summary>
    /// Выражение как часть контрольного соотношения (КС)
    /// </summary>
    public class ExpressionStateless : IArithmeticSetup
    {
        #region Properties

        /// <summary>
        /// Идентификатор контроля
        /// </summary>
        public int Id { get; private set; }

        /// <summary>
        /// Наименование контроля
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Части составного правила выражения: само правило и условие
        /// </summary>
        public Dictionary<ExpressionPart, Rule> Expr { get; private set; }

        /// <summary>
        /// Точность округления
        /// </summary>
        public int Precision { get; private set; }

        /// <summary>
        /// Ошибка округления
        /// </summary>
        public double Fault { get; private set; }

        /// <summary>
        /// Режим выполнения проверки
        /// </summary>
        public Mode Mode { get; private set; }


        /// <summary>
        /// Стадия разбора выражения
        /// </summary>
        public ParserStage Stage { get; private set; }

        /// <summary>
        /// Flag indicating whether the expression is valid
        /// </summary>
        public bool IsValid { get; private set; }

        /// <summary>
        ///  Признак того, что в выражениях где-либо встречается обращение к данным за пределами текущего периода
        /// </summary>
        public bool IsCrossPeriod
        {
            // Only the rule and condition are consulted; the period clause never makes this
            // property true.
            get { return Expr[ExpressionPart.Rule].IsCrossPeriod || Expr[ExpressionPart.Condition].IsCrossPeriod; }
        }

        #endregion

        #region .ctors

        /// <summary>
        /// Determines initial properties for control
        /// </summary>
        /// <param name="controlNode">XML node containing values for control</param>
        public ExpressionStateless(XmlNode controlNode)
        {
            // Checked first because CheckAttributeValue and every later step read
            // controlNode.Attributes.
            if (controlNode == null)
            {
                throw new ArgumentNullException("controlNode");
            }

            this.Stage = ParserStage.Attributes;

            // A missing id, name or rule throws a plain Exception; id and rule must also contain
            // non-whitespace text, while name only has to be present and may be empty.
            if (!CheckAttributeValue(controlNode, "id"))
            {
                throw new Exception("Отсутствует идентификатор контроля");
            }

            if (controlNode.Attributes["name"] == null)
            {
                throw new Exception("Отсутствует описание контроля");
            }

            if (!CheckAttributeValue(controlNode, "rule"))
            {
                throw new Exception("Не задано правило контроля");
            }

            // Condition and period clause are optional; an absent attribute becomes an empty
            // string, which Run later treats as no condition when choosing the rows for the rule.
            string condition = controlNode.Attributes["condition"] != null
                ? controlNode.Attributes["condition"].Value
                : "";

            string periodClause = controlNode.Attributes["periodClause"] != null
                ? controlNode.Attributes["periodClause"].Value
                : "";

            // A bad precision, fault, mode or id is noted here, and Blocked is applied after Init
            // has assigned Mode.
            bool blocked = false;
            // A precision that is absent or blank stays null, so Init falls back to 2.
            int? precision = null;
            if (CheckAttributeValue(controlNode, "precision"))
            {
                try
                {
                    // XmlConvert expects XML Schema lexical forms, so "2.5" throws; any failure is
                    // swallowed and only marks the control as blocked.
                    precision = XmlConvert.ToInt32(controlNode.Attributes["precision"].Value);
                }
                catch
                {
                    blocked = true;
                }
            }

            double? fault = null;
            if (CheckAttributeValue(controlNode, "fault"))
            {
                try
                {
                    // Parsed in XmlConvert's invariant format, so "0.01" is accepted and "0,01"
                    // marks the control blocked.
                    fault = XmlConvert.ToDouble(controlNode.Attributes["fault"].Value);
                }
                catch
                {
                    blocked = true;
                }
            }

            Mode? mode = null;
            if (CheckAttributeValue(controlNode, "mode"))
            {
                try
                {
                    // The integer is cast without checking that Mode defines that value, so only
                    // text that is not an integer blocks the control here.
                    mode = (Mode)XmlConvert.ToInt32(controlNode.Attributes["mode"].Value);
                }
                catch
                {
                    blocked = true;
                }
            }

            int id = 0;
            try
            {
                // The id was already checked to be non-blank; text such as "A1" fails here,
                // leaving id at 0 and the control blocked.
                id = XmlConvert.ToInt32(controlNode.Attributes["id"].Value);
            }
            catch
            {
                blocked = true;
            }

            // Init runs even when blocked, so Expr, Precision, Fault and the other properties are
            // still filled in.
            this.Init(
                id,
                controlNode.Attributes["name"].Value,
                controlNode.Attributes["rule"].Value,
                condition,
                periodClause,
                precision,
                fault,
                mode);

            // This must come after Init, which assigns Mode from mode or HighRisk and would
            // otherwise overwrite the block.
            if (blocked)
            {
                this.Mode = Mode.Blocked;
            }
        }

        /// <summary>
        /// Определение необходимых параметров для контроля
        /// </summary>
        /// <param name="id">Идентификатор контроля</param>
        /// <param name="name">Наименование контроля</param>
        /// <param name="rule">Правило контроля</param>
        /// <param name="condition">Условие контроля</param>
        /// <param name="periodClause">Ограничения периода</param>
        /// <param name="precision">Точность округления</param>
        /// <param name="fault">Ошибка округления</param>
        /// <param name="mode">Режим выполнения контроля</param>
        public ExpressionStateless(
            int id,
            string name,
            string rule,
            string condition,
            string periodClause,
            int? precision,
            double? fault,
            Mode? mode)
        {
            // Unlike the XML constructor, this path has no null checks and never sets the
            // Attributes stage; Init alone decides Mode and Stage.
            this.Init(id, name, rule, condition, periodClause, precision, fault, mode);
        }

        #endregion

        /// <summary>
        /// Определяет, содержится ли искомый параметр в строковом формате
        /// </summary>
        /// <param name="controlNode">Данные поиска</param>
        /// <param name="attrName">Свойство</param>
        /// <returns>Результат проверки</returns>
        private static bool CheckAttributeValue(XmlNode controlNode, string attrName)
        {
            // True only for a present attribute whose value contains at least one non-whitespace
            // character.
            return controlNode.Attributes[attrName] != null 
                && !string.IsNullOrEmpty(controlNode.Attributes[attrName].Value) 
                && controlNode.Attributes[attrName].Value.Trim() != string.Empty;
        }

        /// <summary>
        /// Определяет свойства экземпляра класса
        /// </summary>
        /// <param name="id">Идентификатор контроля</param>
        /// <param name="name">Наименование контроля</param>
        /// <param name="rule">Правило контроля</param>
        /// <param name="condition">Условие контроля</param>
        /// <param name="periodClause">Ограничения периода</param>
        /// <param name="precision">Точность округления</param>
        /// <param name="fault">Ошибка округления</param>
        /// <param name="mode">Режим выполнения контроля</param>
        private void Init(
            int id,
            string name,
            string rule,
            string condition,
            string periodClause,
            int? precision,
            double? fault,
            Mode? mode)
        {
            // Stage records how far setup got: an early return below leaves it at Parsing or
            // Validate, and only a full pass reaches Ok.
            this.Stage = ParserStage.Parsing;
            this.Expr = new Dictionary<ExpressionPart, Rule>();
            this.Id = id;
            this.Name = name;
            // Rule and condition share the control grammar; the period clause is parsed with its
            // own grammar.
            this.Expr[ExpressionPart.Rule] = new Rule(rule, GrammarType.Control);
            this.Expr[ExpressionPart.Condition] = new Rule(condition, GrammarType.Control);
            this.Expr[ExpressionPart.PeriodClause] = new Rule(periodClause, GrammarType.PeriodClause);
            // Defaults when a value was not supplied: precision 2, fault 0 and mode HighRisk.
            this.Precision = precision ?? 2;
            this.Fault = fault ?? 0;
            this.Mode = mode ?? Mode.HighRisk;

            foreach (KeyValuePair<ExpressionPart, Rule> pair in this.Expr)
            {
                // A part with no parse tree is not counted as a parse error; the first part whose
                // tree has errors blocks the control and ends setup.
                if (pair.Value.ParseTree != null && pair.Value.ParseTree.HasErrors())
                {
                    this.Mode = Mode.Blocked;
                    return;
                }
            }

            this.Stage = ParserStage.Validate;
            // The condition is validated before the rule, and the period clause is not validated
            // here; either failure blocks the control with Stage left at Validate.
            if (!this.Expr[ExpressionPart.Condition].Validate())
            {
                this.Mode = Mode.Blocked;
                return;
            }

            if (!this.Expr[ExpressionPart.Rule].Validate())
            {
                this.Mode = Mode.Blocked;
                return;
            }

            // IsValid is set only from this point, so every early return above leaves it false; it
            // checks the Errors of all three parts, the period clause included.
            this.IsValid = true;
            foreach (Rule rul in this.Expr.Values)
            {
                if (rul.Errors.Count > 0)
                {
                    this.IsValid = false;
                    break;
                }
            }

            // Ok is reached even when IsValid was just set to false, so Stage and IsValid have to
            // be read together.
            this.Stage = ParserStage.Ok;
        }

        /// <summary>
        /// Выполняет провеку выражения
        /// </summary>
        /// <param name="externalRuntime">External runtime to access summary values</param>
        /// <param name="result">Result of the run</param>
        /// <returns>
        /// Result true - контроль выполнен, false - нет;
        /// true - if all parts of the expression have been executed successfully
        /// otherwise false
        /// </returns>
        public bool Run(IExternalRuntime externalRuntime, out ExpressionRunResult result)
        {
            // A fresh result is created before any check, so even the early true returns hand the
            // caller an empty result.
            result = new ExpressionRunResult();
            // A blocked control, or a period clause that does not evaluate to True, skips
            // evaluation and falls through to return true.
            if (this.Mode != Mode.Blocked && 
                    this.Expr[ExpressionPart.PeriodClause].Run(externalRuntime, null, true) == RunResult.True)
            {
                // The condition runs with this instance as its setup while Fault reads 0; the
                // saved value is restored right after, before the rule runs with the same
                // instance.
                double fault = this.Fault;
                this.Fault = 0.0d;

                // запускаем выражение для фильтра
                BooleanMatrix<DoubleMatrix, double> filterResult =
                    this.Expr[ExpressionPart.Condition].Execute(
                        externalRuntime,
                        this,
                        true);

                this.Fault = fault;
                // A condition whose WeakValue is false and that was not matched by a specific
                // filter ends the run as passed without executing the rule.
                if (!filterResult.WeakValue && !filterResult.BySpecificFilter)
                {
                    return true;
                }

                // The condition's rows restrict the rule, and with no condition text an empty list
                // is passed instead; result is handed to the rule as its IGatherSource, the role
                // whose PutValues fills AffectedRows.
                List<string[]> usedRows = filterResult.Rows;
                if (string.IsNullOrEmpty(this.Expr[ExpressionPart.Condition].Expr))
                {
                    usedRows = new List<string[]>();
                }

                // запускаем само правило
                BooleanMatrix<DoubleMatrix, double> ruleResult = this.Expr[ExpressionPart.Rule].Execute(
                    externalRuntime,
                    this,
                    false,
                    result,
                    usedRows);

                // проверяем, что это одинаковые результаты (2 таблицы)
                // или среди результата-таблицы одна из сторон выражения не таблица, а константа
                if ((filterResult.ColCount == ruleResult.ColCount && filterResult.RowCount == ruleResult.RowCount) ||
                    (ruleResult.BySpecificFilter && filterResult.BySpecificFilter 
                            && (ruleResult.ColCount == filterResult.ColCount || ruleResult.ColCount == 1 || filterResult.ColCount == 1)))
                {
                    // Reached when the matrices have the same shape, or when both were matched by
                    // a specific filter and their column counts are equal or one of them is 1.
                    bool retVal = true;
                    // With equal shapes the condition cell at the same position applies; otherwise
                    // the condition cell is looked up through the rule row's identifiers.
                    bool directResults = filterResult.ColCount == ruleResult.ColCount && filterResult.RowCount == ruleResult.RowCount;
                    for (int curRow = 0; curRow < ruleResult.RowCount; curRow++)
                    {
                        for (int curCol = 0; curCol < ruleResult.ColCount; curCol++)
                        {
                            // With equal shapes, a true condition cell goes straight to the rule
                            // check, while a false or null one is skipped by the continue below.
                            if (!directResults || !filterResult[curRow, curCol].GetValueOrDefault())
                            {
                                if (directResults)
                                {
                                    // если результат работы выражения-условия уже проверен
                                    continue;
                                }

                                // выбираем ячейку из фрагмента результа-условия,
                                // соответсвующую конкретной ячейке контрольного правила
                                if (!filterResult.FindBySpecific(
                                        ruleResult.Rows[curRow],
                                        curCol,
                                        filterResult.SpecificFilter,
                                        filterResult.MultipleRows || ruleResult.MultipleRows)
                                            .GetValueOrDefault(false))
                                {
                                    // если результат работы выражения-условия не имеет 
                                    // значения true
                                    continue;
                                }
                            }

                            // A null rule cell counts as passed; a false one fails the control,
                            // but the loops keep going so every failing cell gets a detail.
                            if (!ruleResult[curRow, curCol].GetValueOrDefault(true))
                            {
                                retVal = false;
                                MakeResultDetail(result, ruleResult, curRow, curCol);
                            }
                        }
                    }

                    // False if at least one cell whose condition held has a false rule value.
                    return retVal;
                }
                else
                {
                    // если результат пришел в виде константы - можно выдать конкретные строки 
                    if (filterResult.WeakValue)
                    {
                        // Shapes are incompatible but the condition's WeakValue is true, so every
                        // false rule cell is recorded without consulting the condition.
                        for (int curRow = 0; curRow < ruleResult.RowCount; curRow++)
                        {
                            for (int curCol = 0; curCol < ruleResult.ColCount; curCol++)
                            {
                                if (!ruleResult[curRow, curCol].GetValueOrDefault(true))
                                {
                                    MakeResultDetail(result, ruleResult, curRow, curCol);
                                }
                            }
                        }

                        // The outcome comes from the rule's StrongValue, not from whether any
                        // cells were recorded above.
                        return ruleResult.StrongValue;
                    }
                }
            }

            // Also reached when shapes are incompatible and the condition's WeakValue is false,
            // which counts as passed.
            return true;
        }

        /// <summary>
        /// Makes the detail about the expression execution result
        /// </summary>
        /// <param name="result">Object which represents the expression run result</param>
        /// <param name="exprRuleResult">Result of the rule of the expression</param>
        /// <param name="row">Row in the <paramref name="exprRuleResult"/> of the expression rule</param>
        /// <param name="column">Column in the <paramref name="exprRuleResult"/> of the expression rule</param>
        private static void MakeResultDetail(
            ExpressionRunResult result,
            BooleanMatrix<DoubleMatrix, double> exprRuleResult, 
            int row, 
            int column)
        {
            // The location starts as the rule matrix's own section, comma-joined row identifiers
            // and column name; the operands below may replace it.
            int section = exprRuleResult.Section;
            string rowId = string.Join(",", exprRuleResult.Rows[row]);
            string column2 = exprRuleResult.Columns[column];
            // The left operand supplies the location whenever it has a row at this index.
            if (exprRuleResult.LeftArg != null && exprRuleResult.LeftArg.RowCount > row)
            {
                section = exprRuleResult.LeftArg.Section;

                // there is no need to take all row ids from the left arg if
                // there had been match by specified filter
                if (!exprRuleResult.BySpecificFilter)
                {
                    // Without a specific-filter match the whole left row key is used.
                    rowId = string.Join(",", exprRuleResult.LeftArg.Rows[row]);
                }
                else
                {
                    // With a specific-filter match only the first identifier comes from the left
                    // operand and the rest from the rule row: left first id "7" with rule row
                    // ["5","x","y"] gives "7,x,y".
                    rowId = exprRuleResult.LeftArg.Rows[row][0] + ","
                                + string.Join(",", exprRuleResult.Rows[row], 1, exprRuleResult.Rows[row].Length - 1);
                }

                // A left operand with a different column count is read at its first column, as
                // when a single-column operand meets a three-column rule.
                int column3 = exprRuleResult.ColCount == exprRuleResult.LeftArg.ColCount
                                ? column
                                : 0;
                column2 = exprRuleResult.LeftArg.Columns[column3];
            }

            if (exprRuleResult.RightArg != null)
            {
                // The right operand is used only when the left-derived location has section 0 or
                // "_" as row key or column, and only if the right's own location has none of
                // these.
                if (section == 0 || rowId == "_" || column2 == "_")
                {
                    if (exprRuleResult.RightArg.RowCount > row)
                    {
                        int section2 = exprRuleResult.RightArg.Section;

                        string rowId2 = string.Join(",", exprRuleResult.RightArg.Rows[row]);
                        if (exprRuleResult.BySpecificFilter)
                        {
                            rowId2 = exprRuleResult.RightArg.Rows[row][0] + ","
                                        + string.Join(",", exprRuleResult.Rows[row], 1, exprRuleResult.Rows[row].Length - 1);
                        }

                        // The same first-column fallback as for the left operand.
                        int column3 = exprRuleResult.ColCount == exprRuleResult.RightArg.ColCount ? column : 0;
                        string column4 = exprRuleResult.RightArg.Columns[column3];

                        if (section2 != 0 && rowId2 != "_" && column4 != "_")
                        {
                            section = section2;
                            rowId = rowId2;
                            column2 = column4;
                        }
                    }
                }
            }

            // Details are grouped by section, then row key, then column name, each level created
            // on first use.
            if (!result.ErroneousRows.ContainsKey(section))
            {
                result.ErroneousRows[section] =
                    new Dictionary<string, Dictionary<string, List<ResultDetail>>>();
            }

            double? leftVal = null;
            double? rightVal = null;
            if (exprRuleResult.LeftArg != null)
            {
                int column3 = exprRuleResult.ColCount == exprRuleResult.LeftArg.ColCount ? column : 0;
                // The left value is looked up through row identifiers only when the rule, the left
                // operand and any right operand were all matched by a specific filter over the
                // same three SpecificDicts entries; the rule's filter is used when its
                // SpecificFilterCount is not larger than the operand's, otherwise the operand's.
                if (exprRuleResult.BySpecificFilter && exprRuleResult.LeftArg.BySpecificFilter
                    && (exprRuleResult.RightArg == null || exprRuleResult.RightArg.BySpecificFilter)
                    && exprRuleResult.SpecificDicts[0] == exprRuleResult.LeftArg.SpecificDicts[0]
                    && exprRuleResult.SpecificDicts[1] == exprRuleResult.LeftArg.SpecificDicts[1]
                    && exprRuleResult.SpecificDicts[2] == exprRuleResult.LeftArg.SpecificDicts[2])
                {
                    leftVal = exprRuleResult.LeftArg.FindBySpecific(
                        exprRuleResult.Rows[row],
                        column3,
                        exprRuleResult.SpecificFilterCount <= exprRuleResult.LeftArg.SpecificFilterCount
                            ? exprRuleResult.SpecificFilter
                            : exprRuleResult.LeftArg.SpecificFilter,
                        exprRuleResult.MultipleRows);
                }
                else
                {
                    // Otherwise the value is read by position: a left operand with as many rows as
                    // the rule is read at the same row, any other at row 0, as for a one-row total
                    // against a five-row rule.
                    int row2 = exprRuleResult.RowCount == exprRuleResult.LeftArg.RowCount
                                ? row
                                : 0;
                    leftVal = exprRuleResult.LeftArg[row2, column3];
                }
            }

            if (exprRuleResult.RightArg != null)
            {
                int column3 = exprRuleResult.ColCount == exprRuleResult.RightArg.ColCount
                                ? column
                                : 0;
                // Mirrors the left-value lookup, with the roles of the two operands swapped.
                if (exprRuleResult.BySpecificFilter && exprRuleResult.RightArg.BySpecificFilter
                    && (exprRuleResult.LeftArg == null || exprRuleResult.LeftArg.BySpecificFilter)
                    && exprRuleResult.SpecificDicts[0] == exprRuleResult.RightArg.SpecificDicts[0]
                    && exprRuleResult.SpecificDicts[1] == exprRuleResult.RightArg.SpecificDicts[1]
                    && exprRuleResult.SpecificDicts[2] == exprRuleResult.RightArg.SpecificDicts[2])
                {
                    rightVal = exprRuleResult.RightArg.FindBySpecific(
                        exprRuleResult.Rows[row],
                        column3,
                        exprRuleResult.SpecificFilterCount <= exprRuleResult.RightArg.SpecificFilterCount
                            ? exprRuleResult.SpecificFilter
                            : exprRuleResult.RightArg.SpecificFilter,
                        exprRuleResult.MultipleRows);
                }
                else
                {
                    int row2 = exprRuleResult.RowCount == exprRuleResult.RightArg.RowCount
                                ? row
                                : 0;
                    rightVal = exprRuleResult.RightArg[row2, column3];
                }
            }

            // Several failing cells that map to the same location append to one list instead of
            // replacing it.
            if (!result.ErroneousRows[section].ContainsKey(rowId))
            {
                result.ErroneousRows[section].Add(
                    rowId,
                    new Dictionary<string, List<ResultDetail>>());
            }

            if (!result.ErroneousRows[section][rowId].ContainsKey(column2))
            {
                result.ErroneousRows[section][rowId].Add(
                    column2,
                    new List<ResultDetail>());
            }

            List<ResultDetail> detailsList = result.ErroneousRows[section][rowId][column2];
            // Delta is Left minus Right with a missing side taken as 0, so Left 10 and Right null
            // give 10; it is null only when both sides are missing.
            ResultDetail det = new ResultDetail()
            {
                Left = leftVal,
                Right = rightVal,
                Delta = !leftVal.HasValue && !rightVal.HasValue ? (double?)null : leftVal.GetValueOrDefault() - rightVal.GetValueOrDefault()
            };
            detailsList.Add(det);
        }
    }
}
