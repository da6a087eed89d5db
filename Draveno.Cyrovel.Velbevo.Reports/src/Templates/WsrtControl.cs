using System.ComponentModel;
using System.Globalization;
using System.Xml.Serialization;
using Draveno.Cyrovel.Velbevo.DalmeVia;
using Draveno.Cyrovel.Velbevo.DalmeVia.Grammars.Runtime;

namespace Draveno.Cyrovel.Velbevo.Reports.Templates
{
    /// <summary>
    /// Выборочный контроль WSRT-формы
    /// </summary>
    public class WsrtControl
    {
        /// <summary>
        /// Guards the one-time creation of _controlExpression so concurrent Run calls build the
        /// expression only once.
        /// </summary>
        private readonly object _initControlExpressionSyncObject = new object();
        /// <summary>
        /// Volatile so the unlocked null check in EnsureControlExpressionIsInited sees a fully
        /// published instance from another thread.
        /// </summary>
        private volatile ExpressionStateless _controlExpression;

        public WsrtControl()
        {
            Precision = "2";
            IsMandatory = true;
        }

        /// <summary>
        /// Форма-родитель
        /// </summary>
        [XmlIgnore]
        public WsrtTemplate OwnerTemplate { get; set; }

        /// <summary>
        /// Идентификатор
        /// </summary>
        [XmlAttribute("id")]
        public int Id { get; set; }

        /// <summary>
        /// Наименование
        /// </summary>
        [XmlAttribute("name")]
        public string Name { get; set; }

        /// <summary>
        /// Условие применения
        /// </summary>
        [XmlAttribute("condition")]
        public string ConditionClause { get; set; }

        /// <summary>
        /// Проверяемое выражение
        /// </summary>
        [XmlAttribute("rule")]
        public string RuleClause { get; set; }

        /// <summary>
        /// Предикат кросс-периодности
        /// </summary>
        [XmlAttribute("periodClause")]
        public string PeriodClause { get; set; }

        /// <summary>
        /// Точность сравнения
        /// </summary>
        [XmlAttribute("precision")]
        [DefaultValue("2")]
        public string Precision { get; set; }

        /// <summary>
        /// Yields null when Precision is empty or not an integer, so "2" gives 2 and "abc" gives
        /// null.
        /// </summary>
        [XmlIgnore]
        public int? PrecisionValue
        {
            get
            {
                int i;
                return (!string.IsNullOrEmpty(Precision) && int.TryParse(Precision, out i)) ? (int?)i : null;
            }
        }

        /// <summary>
        /// Порог допустимого несоответствия
        /// </summary>
        [XmlAttribute("fault")]
        [DefaultValue("0")]
        public string Fault { get; set; }

        /// <summary>
        /// Parsed with the invariant culture, so "0.5" always means one half whatever the current
        /// locale; thousands separators and exponents are rejected and give null.
        /// </summary>
        [XmlIgnore]
        public double? FaultValue
        {
            get
            {
                double d;
                return (!string.IsNullOrEmpty(Fault) && double.TryParse(Fault, NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite
                                                       | NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture.NumberFormat, out d))
                           ? (double?)d
                           : null;
            }
        }

        /// <summary>
        /// Способ контроля: обязательный или нет
        /// </summary>
        [XmlAttribute("tip")]
        [DefaultValue(true)]
        public bool IsMandatory { get; set; }

        /// <summary>
        /// Выполнить проверку формы по данному конкретно контролю
        /// </summary>
        /// <param name="report">Отчёт, к которому применяется управляющей выражение</param>
        /// <param name="result">Результат выполнения выражения</param>
        /// <returns>true, если выражение выполнелось, false, если выражение упало с ошибкой</returns>
        public bool Run(WsrReport report, out IExpressionRunResultRepresentation result)
        {
            // The expression is built lazily from the attribute values on first use, so later
            // edits to RuleClause, Precision and similar properties do not change an already built
            // expression.
            EnsureControlExpressionIsInited();
            // An invalid expression, or a cross-period check with no previous report, counts as
            // passed with no result rather than as a failure.
            if (!_controlExpression.IsValid || (_controlExpression.IsCrossPeriod && report.PreviousReport == null))
            {
                // выражение некорректно, или проверка не имеет смысла без предыдущего отчёта
                result = null;
                return true;
            }
            ExpressionRunResult runResult;
            // The report itself serves as the runtime that resolves values referenced by the
            // expression.
            var success = _controlExpression.Run(report, out runResult);
            result = runResult;
            return success;
        }

        public void EnsureControlExpressionIsInited()
        {
            if (_controlExpression != null) return;
            // Double-checked locking: the second null test inside the lock stops two threads that
            // both passed the first test from building twice.
            lock (_initControlExpressionSyncObject)
            {
                if (_controlExpression == null)
                {
                    // A mandatory control maps to mode 1, an optional one to mode 0.
                    _controlExpression = new ExpressionStateless(Id, Name, RuleClause, ConditionClause, PeriodClause, PrecisionValue, FaultValue, (Mode)(IsMandatory ? 1 : 0));
                }
            }
        }

        internal void UpdateInternalLinks(WsrtTemplate owner)
        {
            OwnerTemplate = owner;
        }
    }
}
