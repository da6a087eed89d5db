/*
 * JSON-mapped row description with code, type and cell list. It reports the first mismatch against
 * a reference row as text, or returns an empty string when the rows agree.
 */
using System;
using System.Text;
using Newtonsoft.Json;

namespace Draveno.Cyrovel.Velbevo.Reports.Templates.Exchange
{
    /// <summary>
    /// Модель строки шаблона в формате JSON
    /// </summary>
    public class WsrtTemplateRowHash
    {
        /// <summary>
        /// код строки
        /// </summary>
        [JsonProperty("code")]
        public string Code { get; set; }
        /// <summary>
        /// тип строки
        /// </summary>
        [JsonProperty("type")]
        public string Type { get; set; }
        /// <summary>
        /// Ячейки
        /// </summary>
        [JsonProperty("cells")]
        public WsrtTemplateCellHash[] Cells { get; set; }

        /// <summary>
        /// Взять детализированное описание несовпадений двух строк
        /// </summary>
        /// <param name="etalon">Эталон</param>
        public string GetDiffDescription(WsrtTemplateRowHash etalon)
        {
            // Each message starts with the sections-block header. The checks run in order: code,
            // type, cell count, then each cell.
            var result = new StringBuilder();
            result.AppendLine("Ошибка в блоке sections.");

            if (Code != etalon.Code)
            {
                result.AppendFormat("В строке {0} не совпадает код", Code);
                return result.ToString();
            }
            if (Type != etalon.Type)
            {
                result.AppendFormat("В строке {0} не совпадает тип {1}", Code, Type);
                return result.ToString();
            }
            // Cell counts are compared before any cells are matched, so a row with an extra cell
            // is reported by its count, not by its column.
            if (Cells.Length != etalon.Cells.Length)
            {
                result.AppendFormat("В строке {0} не совпадает количество ячеек {1}", Code, Cells.Length);
                return result.ToString();
            }
            foreach (var cell in Cells)
            {
                WsrtTemplateCellHash etalonCell = null;
                // The reference cell is found by column code, so cell order does not matter. If a
                // column repeats in the reference, the first match is used.
                foreach (var cell1 in etalon.Cells)
                {
                    if (cell1.Column == cell.Column)
                    {
                        etalonCell = cell1;
                        break;
                    }
                }
                // A column present here but absent from the reference is reported with the
                // column-attribute message.
                if (etalonCell == null)
                {
                    result.AppendFormat("В строке {0} не совпадает тип значения атрибута column {1}", Code, cell.Column);
                    return result.ToString();
                }
                // Formats are compared with exact string equality, so a null format and an empty
                // format differ.
                if (cell.Format != etalonCell.Format)
                {
                    result.AppendFormat("В строке {0} не совпадает тип значения атрибута format {1}", Code, cell.Format);
                    return result.ToString();
                }
            }
            return string.Empty;
        }
    }
}
