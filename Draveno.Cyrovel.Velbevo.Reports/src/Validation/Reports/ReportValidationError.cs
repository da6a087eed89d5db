using System;
using System.Text;

namespace Draveno.Cyrovel.Velbevo.Reports.Validation.Reports
{

    /// <summary>
    /// One failed control on a report. When added to a ReportValidationResult, IsMandatory decides
    /// whether the report becomes NotValid or only gets warnings.
    /// </summary>
    [Serializable]
    public class ReportValidationError
    {
        #region Поля-члены 

        /// <summary>
        /// Системный номер контроля
        /// </summary>
        public string SourceName { get; protected set; }

        /// <summary>
        /// Является контроль обязательным или нет
        /// </summary>
        public bool IsMandatory { get; protected set; }

        /// <summary>
        /// Сообщение об ошибке выполнения контроля
        /// </summary>
        public string ErrorMessage { get; protected set; }

        /// <summary>
        /// Основное правило контроля
        /// </summary>
        public string RuleClause { get; protected set; }

        /// <summary>
        /// Доп. проверяемое условие
        /// </summary>
        public string ConditionClause { get; protected set; }

        /// <summary>
        /// Выбранный период
        /// </summary>
        public string PeriodClause { get; protected set; }

        /// <summary>
        /// Контроль вызван несоответствием форматов в ячейках
        /// </summary>
        public bool FormatError { get; protected set; }

        /// <summary>
        /// Номер раздела с ошибкой
        /// </summary>
        public int Section { get; set; }

        /// <summary>
        /// Номер строки с ошибкой
        /// </summary>
        public int? Row { get; set; }

        /// <summary>
        /// Разбивка ошибки
        /// </summary>
        public SpecificData[] Specifics { get; set; }

        /// <summary>
        /// Графа с ошибкой
        /// </summary>
        public string Column { get; set; }

        /// <summary>
        /// Left, Right and Delta are written to XML through ToString, so null becomes an empty
        /// attribute.
        /// </summary>
        public double? Left { get; set; }

        public double? Right { get; set; }

        public double? Delta { get; set; }

        #endregion

        #region Конструкторы

        /// <summary>
        /// Section, Row, Column and Specifics are not set by any constructor. The caller assigns
        /// them afterward, and Section otherwise stays 0.
        /// </summary>
        public ReportValidationError(string sourceName, bool isMandatory, string errorMessage,
                                     string ruleClause, string conditionClause, string periodClause, bool isFormat)
        {
            SourceName = sourceName;
            IsMandatory = isMandatory;
            ErrorMessage = errorMessage;
            RuleClause = ruleClause;
            ConditionClause = conditionClause;
            PeriodClause = periodClause;
            FormatError = isFormat;
        }

        public ReportValidationError(string sourceName, bool isMandatory, string errorMessage, string ruleClause, bool isFormat)
        {
            SourceName = sourceName;
            IsMandatory = isMandatory;
            ErrorMessage = errorMessage;
            RuleClause = ruleClause;
            FormatError = isFormat;
        }

        /// <summary>
        /// Parameterless constructor, as needed by serialization. All fields keep their defaults.
        /// </summary>
        public ReportValidationError()
        {
        }
        #endregion

        #region Открытые члены 

        /// <summary>
        /// Абсолютный адрес ячейки с ошибкой
        /// </summary>
        public string GetFullAddress()
        {
            // For example, Section 2, Row 5 and Column "3" give "Раздел 2, Строка 5, Графа 3". A
            // null Row or an empty Column is omitted.
            var full = new StringBuilder();
            full.AppendFormat("Раздел {0}", Section);
            if (Row.HasValue)
            {
                full.AppendFormat(", Строка {0}", Row.Value);
            }
            if (!String.IsNullOrEmpty(Column))
            {
                full.AppendFormat(", Графа {0}", Column);
            }
            return full.ToString();
        }
        #endregion
    }
}
