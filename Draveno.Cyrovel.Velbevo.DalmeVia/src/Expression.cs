namespace Draveno.Cyrovel.Velbevo.DalmeVia
{
    using System;
    using System.Collections.Generic;
    using System.Xml;
    using Grammars.Runtime;
    using Grammars.Runtime.CalculationEngine;
    using Grammars.Runtime.Types;
    using Irony.Parsing;
    using DoubleMatrix = Grammars.Runtime.Types.Matrix<double, Grammars.Runtime.CalculationEngine.DoubleCalculator>;

    /// <summary>
    /// Выражение как часть контрольного соотношения (КС)
    /// </summary>
    [Obsolete("Use ExpressionStateless instead", false)]
    public class Expression : IArithmeticSetup, IGatherSource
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
        public bool IsValid
        {
            // Reports only recorded rule errors; a Mode of Blocked set by parsing or validation
            // does not by itself make this false.
            get
            {
                foreach (KeyValuePair<ExpressionPart, Rule> pair in this.Expr)
                {
                    if (pair.Value.Errors.Count > 0)
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        /// <summary>
        ///  Признак того, что в выражениях где-либо встречается обращение к данным за пределами текущего периода
        /// </summary>
        public bool IsCrossPeriod
        {
            // Throws if Init never filled Expr; the period clause is not considered here.
            get { return Expr[ExpressionPart.Rule].IsCrossPeriod || Expr[ExpressionPart.Condition].IsCrossPeriod; }
        }

        #endregion

        /// <summary>
        /// Результат работы (не)успешного завершения выражения - множество строк
        /// {раздел, идентификаторы строк}, в которых обнаружено невыполнение правила
        /// </summary>
        private readonly Dictionary<int, HashSet<string>> _resultRows = new Dictionary<int, HashSet<string>>();

        /// <summary>
        /// Множество (раздел, идентификаторы строк) строк, данные в которых были изменены
        /// </summary>
        private readonly Dictionary<int, HashSet<string>> _affectedRows = new Dictionary<int, HashSet<string>>();

        /// <summary>
        /// Synchronization object for <see cref="_affectedRows"/>
        /// </summary>
        private readonly object _valuesLock = new object();

        /// <summary>
        /// Determines initial properties for control
        /// </summary>
        /// <param name="controlNode">XML node containing values for control</param>
        public Expression(XmlNode controlNode)
        {
            this.Stage = ParserStage.Attributes;

            // Id and rule must be present and not blank, while name only has to exist, so an empty
            // name is accepted.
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

            // A missing condition or period clause becomes an empty expression rather than an
            // error.
            string condition = controlNode.Attributes["condition"] != null
                ? controlNode.Attributes["condition"].Value
                : "";

            string periodClause = controlNode.Attributes["periodClause"] != null
                ? controlNode.Attributes["periodClause"].Value
                : "";

            // An unparsable precision, fault, mode or id sets Blocked instead of throwing, and
            // Blocked is applied again after Init, whose own Mode assignment would replace it.
            bool blocked = false;
            int? precision = null;
            if (CheckAttributeValue(controlNode, "precision"))
            {
                try
                {
                    precision = XmlConvert.ToInt32(controlNode.Attributes["precision"].Value);
                }
                catch
                {
                    Mode = Mode.Blocked;
                    blocked = true;
                }
            }

            double? fault = null;
            if (CheckAttributeValue(controlNode, "fault"))
            {
                try
                {
                    fault = XmlConvert.ToDouble(controlNode.Attributes["fault"].Value);
                }
                catch
                {
                    Mode = Mode.Blocked;
                    blocked = true;
                }
            }

            Mode? mode = null;
            if (CheckAttributeValue(controlNode, "mode"))
            {
                try
                {
                    mode = (Mode)XmlConvert.ToInt32(controlNode.Attributes["mode"].Value);
                }
                catch
                {
                    Mode = Mode.Blocked;
                    blocked = true;
                }
            }

            int id = 0;
            try
            {
                // Attribute presence was checked above, so only a non-integer value can fail here,
                // leaving id at 0.
                id = XmlConvert.ToInt32(controlNode.Attributes["id"].Value);
            }
            catch
            {
                Mode = Mode.Blocked;
                blocked = true;
            }

            Init(
                id,
                controlNode.Attributes["name"].Value,
                controlNode.Attributes["rule"].Value,
                condition,
                periodClause,
                precision,
                fault,
                mode);

            if (blocked)
            {
                this.Mode = Mode.Blocked;
            }
        }

        /// <summary>
        /// Определяет, содержится ли искомый параметр в строковом формате
        /// </summary>
        /// <param name="controlNode">Данные поиска</param>
        /// <param name="attrName">Свойство</param>
        /// <returns>Результат проверки</returns>
        private static bool CheckAttributeValue(XmlNode controlNode, string attrName)
        {
            // An attribute that is missing, empty or whitespace only counts as absent.
            return controlNode.Attributes[attrName] != null 
                && !string.IsNullOrEmpty(controlNode.Attributes[attrName].Value) 
                && controlNode.Attributes[attrName].Value.Trim() != string.Empty;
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
        public Expression(
            int id,
            string name,
            string rule,
            string condition,
            string periodClause,
            int? precision,
            double? fault,
            Mode? mode)
        {
            Init(id, name, rule, condition, periodClause, precision, fault, mode);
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
            // Expr is rebuilt on every call, so the rule, condition and period clause always exist
            // as keys for IsCrossPeriod and Run.
            this.Stage = ParserStage.Parsing;
            this.Expr = new Dictionary<ExpressionPart, Rule>();
            this.Id = id;
            this.Name = name;
            this.Expr[ExpressionPart.Rule] = new Rule(rule, GrammarType.Control);
            this.Expr[ExpressionPart.Condition] = new Rule(condition, GrammarType.Control);
            this.Expr[ExpressionPart.PeriodClause] = new Rule(periodClause, GrammarType.PeriodClause);
            // Defaults: two decimal places, zero fault and HighRisk mode.
            this.Precision = precision ?? 2;
            this.Fault = fault ?? 0;
            this.Mode = mode ?? Mode.HighRisk;

            // The first part with a parse error blocks the expression and leaves Stage at Parsing,
            // so Stage shows where initialisation stopped.
            foreach (KeyValuePair<ExpressionPart, Rule> pair in this.Expr)
            {
                if (pair.Value.ParseTree != null && pair.Value.ParseTree.HasErrors())
                {
                    this.Mode = Mode.Blocked;
                    return;
                }
            }

            this.Stage = ParserStage.Validate;
            // The condition is validated before the rule; the period clause is only parsed, never
            // validated.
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

            this.Stage = ParserStage.Ok;
        }

        /// <summary>
        /// Gets the copy of <see cref="_resultRows"/>
        /// </summary>
        public Dictionary<int, List<string>> ResultRows
        {
            get
            {
                // A sorted copy is returned so callers cannot change the stored sets and rows come
                // out in natural order, for example "2" before "10".
                Dictionary<int, List<string>> ret = new Dictionary<int, List<string>>();
                foreach (var pair in this._resultRows)
                {
                    ret[pair.Key] = new List<string>();
                    foreach (string value in pair.Value)
                    {
                        ret[pair.Key].Add(value);
                    }

                    ret[pair.Key].Sort(new AlphanumComparator());
                }

                return ret;
            }
        }

        /// <summary>
        /// Выполняет провеку выражения
        /// </summary>
        /// <param name="externalRuntime">External runtime to access summary values</param>
        /// <returns>Result true - контроль выполнен, false - нет</returns>
        public bool Run(IExternalRuntime externalRuntime)
        {
            // Both sets are instance state and are cleared on each call, so this object holds only
            // the latest run's results.
            this._affectedRows.Clear();
            this._resultRows.Clear();

            if (this.Mode != Mode.Blocked)
            {
                // When the period clause does not hold, the check counts as passed and nothing is
                // recorded.
                if (this.Expr[ExpressionPart.PeriodClause].Run(externalRuntime, null, true) == RunResult.True)
                {
                    // запускаем выражение для фильтра
                    BooleanMatrix<DoubleMatrix, double> filterResult = 
                        this.Expr[ExpressionPart.Condition].Execute(
                            externalRuntime,
                            this,
                            true);

                    // запускаем само правило
                    BooleanMatrix<DoubleMatrix, double> ruleResult = this.Expr[ExpressionPart.Rule].Execute(
                        externalRuntime,
                        this,
                        false,
                        this,
                        filterResult.BySpecificFilter ? filterResult.Rows : null);

                    // проверяем, что это одинаковые результаты (2 таблицы)
                    // или среди результата-таблицы одна из сторон выражения не таблица, а константа
                    if (filterResult.ColCount == ruleResult.ColCount && filterResult.RowCount == ruleResult.RowCount)
                    {
                        // Cell-by-cell comparison only applies when condition and rule results
                        // have the same shape; a null cell counts as true in both, so unknowns
                        // never fail.
                        bool retVal = true;

                        for (int curRow = 0; curRow < ruleResult.RowCount; curRow++)
                        {
                            for (int curCol = 0; curCol < ruleResult.ColCount; curCol++)
                            {
                                if (filterResult[curRow, curCol].GetValueOrDefault(true))
                                {
                                    if (!ruleResult[curRow, curCol].GetValueOrDefault(true))
                                    {
                                        retVal = false;

                                        // если результат должен быть разбит фреймами то ничего не делаем (считаем так, что если левая часть равна НУЛЕВОМУ разделу то правая НЕ может 
                                        // иметь идентификаторов строк)
                                        // если не надо раскрывать - формируем полный
                                        if (ruleResult.Section == 0 || ruleResult.Rows[0][0] == "_")
                                        {
                                            // A failure in section 0 or with "_" row identifiers
                                            // still fails the check but records no rows; the break
                                            // only ends the current row's columns.
                                            break;
                                        }

                                        if (!this._resultRows.ContainsKey(ruleResult.Section))
                                        {
                                            this._resultRows[ruleResult.Section] = new HashSet<string>();
                                        }

                                        // Rows whose first identifier is "_" are not added, though
                                        // the section key may already have been created empty.
                                        if (ruleResult.Rows[curRow][0] != "_")
                                        {
                                            this._resultRows[ruleResult.Section].Add(
                                                string.Join(",", ruleResult.Rows[curRow]));
                                        }
                                    }
                                }
                            }
                        }

                        return retVal;
                    }
                    else
                    {
                        // если результат пришел в виде константы - можно выдать конкретные строки 
                        if (filterResult.WeakValue)
                        {
                            // если результат должен быть разбит фреймами то ничего не делаем (считаем так, что если левая часть равна НУЛЕВОМУ разделу то правая НЕ может 
                            // иметь идентификаторов строк)
                            // если не надо раскрывать - формируем полный
                            if (ruleResult.Section != 0 && ruleResult.Rows[0][0] != "_")
                            {
                                for (int curRow = 0; curRow < ruleResult.RowCount; curRow++)
                                {
                                    for (int curCol = 0; curCol < ruleResult.ColCount; curCol++)
                                    {
                                        if (!ruleResult[curRow, curCol].GetValueOrDefault(true))
                                        {
                                            if (!this._resultRows.ContainsKey(ruleResult.Section))
                                            {
                                                this._resultRows[ruleResult.Section] = new HashSet<string>();
                                            }

                                            if (ruleResult.Rows[curRow][0] != "_")
                                            {
                                                this._resultRows[ruleResult.Section].Add(
                                                    string.Join(",", ruleResult.Rows[curRow]));
                                            }
                                        }
                                    }
                                }
                            }

                            // When shapes do not match and the scalar condition holds, the overall
                            // outcome comes from the rule's own StrongValue, not from the failed
                            // rows that were recorded.
                            return ruleResult.StrongValue;
                        }
                    }
                }
            }
            
            return true;
        }

        /// <summary>
        /// Gets the copy of <see cref="_affectedRows"/>
        /// </summary>
        public Dictionary<int, List<string>> AffectedRows 
        { 
            get
            {
                Dictionary<int, List<string>> ret = new Dictionary<int, List<string>>();
                foreach (var pair in this._affectedRows)
                {
                    ret[pair.Key] = new List<string>();
                    foreach (var value in pair.Value)
                    {
                        ret[pair.Key].Add(value);
                    }

                    ret[pair.Key].Sort(new AlphanumComparator());
                }
                
                return ret;
            }
        }

        /// <summary>
        /// Places the decimal values to directory with vertical indexing 
        /// </summary>
        /// <param name="section">Section of the data</param>
        /// <param name="matrix">The DoubleMatrix object which stores the decimal values</param>
        /// <param name="current">Flag indicating that is to store the values for the current period or for prior one</param>
        public void PutValues(int section, RawMatrix<double> matrix, bool current)
        {
            if (current)
            {
                // The runtime may call this from several threads while gathering values; only the
                // current period's rows are recorded.
                lock(_valuesLock)
                {
                    if (!this._affectedRows.ContainsKey(section))
                    {
                        this._affectedRows[section] = new HashSet<string>();
                    }

                    foreach (string[] row in matrix.Rows)
                    {
                        // Row identifier parts are joined with commas into one key, and the set
                        // drops duplicates.
                        this._affectedRows[section].Add(string.Join(",", row));
                    }
                }
            }
        }
    }
}
