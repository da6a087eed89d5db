/*
 * JSON-mapped section with its declared column and row counts plus its column and row hashes,
 * compared against a reference section. The declared counts are checked first, then each column by
 * code, then each row by code. Detailed checks are delegated to the column and row hashes, and the
 * first message found is returned. The lookups by code are linear searches that return null when
 * nothing matches.
 */
using Newtonsoft.Json;
using System.Text;

namespace Draveno.Cyrovel.Velbevo.Reports.Templates.Exchange
{
    /// <summary>
    /// Моедль раздела шаблона в формате JSON
    /// </summary>
    public class WsrtTemplateSectionHash
    {
        /// <summary>
        /// Shared opening of the count messages. The caller appends the section code and the size
        /// of the difference.
        /// </summary>
        private const string CountDiffMsg = "Ошибка в блоке sections.\r\n" +
            "Количество колонок и строк в разделе не совпадает с количеством колонок и строк в соответствующем разделе.";

        /// <summary>
        /// Код раздела
        /// </summary>
        [JsonProperty("code")]
        public string Code { get; set; }
        /// <summary>
        /// Количество колонок
        /// </summary>
        [JsonProperty("collCount")]
        public int CollCount { get; set; }
        /// <summary>
        /// Количество строк
        /// </summary>
        [JsonProperty("rowCount")]
        public int RowCount { get; set; }
        /// <summary>
        /// Колонки
        /// </summary>
        [JsonProperty("columns")]
        public WsrtTemplateColumnHash[] Columns { get; set; }
        /// <summary>
        /// Строки
        /// </summary>
        [JsonProperty("rows")]
        public WsrtTemplateRowHash[] Rows { get; set; }

        /// <summary>
        /// Returns the first column whose code equals the argument, or null.
        /// </summary>
        public WsrtTemplateColumnHash GetColumnByCode(string code)
        {
            foreach (var column in Columns)
            {
                if(column.Code==code)
                    return column;
            }
            return null;
        }
        public WsrtTemplateRowHash GetRowByCode(string code)
        {
            foreach (var row in Rows)
            {
                if (row.Code == code)
                    return row;
            }
            return null;
        }

        /// <summary>
        /// Взять детализированное описание несовпадений двух разделов
        /// </summary>
        /// <param name="etalon">Эталон</param>
        public string GetDiffDescription(WsrtTemplateSectionHash etalon)
        {
            // Every branch returns at its first finding, so one call reports at most one problem.
            var result = new StringBuilder();
            //К разному количеству полей в шаблоне.
            if (CollCount != etalon.CollCount)
            {
                result.AppendLine(CountDiffMsg);
                // The difference is always shown as a positive number. A CollCount of 5 against a
                // reference of 3 reports 2 extra columns; 3 against 5 reports 2 missing.
                if (CollCount > etalon.CollCount)
                    result.AppendFormat("Количество лишних колонок в разделе {0} - {1}", Code, CollCount - etalon.CollCount);
                else
                    result.AppendFormat("Количество недостающих колонок в разделе {0} - {1}", Code, etalon.CollCount - CollCount);
                return result.ToString();
            }
            //к разному количеству полей в шаблоне
            if (RowCount != etalon.RowCount)
            {
                result.AppendLine(CountDiffMsg);
                // Rows use the same rule: 4 rows against 6 in the reference reports 2 missing
                // rows.
                if (RowCount > etalon.RowCount)
                    result.AppendFormat("Количество лишних строк в разделе {0} - {1}", Code, RowCount - etalon.RowCount);
                else
                    result.AppendFormat("Количество недостающих строк в разделе {0} - {1}", Code, etalon.RowCount - RowCount);
                return result.ToString();
            }
            // CollCount and RowCount are the values declared in JSON, not the array lengths. Equal
            // counts therefore do not prove the arrays match, and each column is looked up by
            // code.
            foreach (var column in Columns)
            {
                var etalonColumn = etalon.GetColumnByCode(column.Code);
                // Only this section's columns are walked, so the lookup goes from this section
                // toward the reference.
                if (etalonColumn == null)
                {
                    result.AppendLine("Ошибка в блоке sections.");
                    result.AppendFormat("В разделе {0} присутствует лишняя колонка с кодом {1}.", Code, column.Code);
                    return result.ToString();
                }
                string currentDescr = column.GetDiffDescription(etalonColumn);
                if (!string.IsNullOrEmpty(currentDescr))
                    return currentDescr;
            }
            foreach (var row in Rows)
            {
                // Rows are matched by code in the same way, but only after every column has
                // passed.
                var etalonrow = etalon.GetRowByCode(row.Code);
                if (etalonrow == null)
                {
                    result.AppendLine("Ошибка в блоке sections.");
                    result.AppendFormat("В разделе {0} присутствует лишняя строка с кодом {1}.", Code, row.Code);
                    return result.ToString();
                }
                string currentDescr = row.GetDiffDescription(etalonrow);
                if (!string.IsNullOrEmpty(currentDescr))
                    return currentDescr;
            }
            return string.Empty;
        }
    }
}
