/*
 * JSON-mapped column description with code, type, fld and default cell. It compares itself with a
 * reference column and returns a text describing the first mismatch, or an empty string when the
 * columns agree.
 */
using System;
using System.Text;
using Newtonsoft.Json;

namespace Draveno.Cyrovel.Velbevo.Reports.Templates.Exchange
{
    /// <summary>
    /// Модель колонки шаблона в формате JSON
    /// </summary>
    public class WsrtTemplateColumnHash
    {
        /// <summary>
        /// код колонки
        /// </summary>
        [JsonProperty("code")]
        public string Code { get; set; }
        /// <summary>
        /// тип колонки
        /// </summary>   
        [JsonProperty("type")]
        public string Type { get; set; }
        /// <summary>
        /// fld - идентификатор
        /// </summary>
        [JsonProperty("fld")]
        public string Fld { get; set; }
        /// <summary>
        /// Ячейка
        /// </summary>
        [JsonProperty("dcell")]
        public WsrtTemplateCellHash Dcell { get; set; }

        /// <summary>
        /// Взять детализированное описание несовпадений двух колонок
        /// </summary>
        /// <param name="etalon">Эталон</param>
        public string GetDiffDescription(WsrtTemplateColumnHash etalon)
        {
            // Every non-empty result starts with the sections-block header line, followed by one
            // mismatch sentence.
            var result = new StringBuilder();
            result.AppendLine("Ошибка в блоке sections.");

            // Checks run in a fixed order: code, type, fld, default-cell column, then default-cell
            // format. Only the first failing check is reported.
            if (Code != etalon.Code)
            {
                result.AppendFormat("В колонке {0} не совпадает код", Code);
                return result.ToString();
            }
            if (Type != etalon.Type)
            {
                result.AppendFormat("В колонке {0} не совпадает тип {1}", Code, Type);
                return result.ToString();
            }
            // Fld is compared by exact string equality, so null and an empty string count as
            // different identifiers.
            if (Fld != etalon.Fld)
            {
                result.AppendFormat("В колонке {0} не совпадает идентификатор {1}", Code, Fld);
                return result.ToString();
            }

            // Default cells are compared only when both columns have one.
            if (Dcell != null && etalon.Dcell != null && Dcell.Column != etalon.Dcell.Column)
            {
                result.AppendFormat("В колонке {0} не совпадает тип значения атрибута column {1}", Code, Dcell.Column);
                return result.ToString();
            }

            if (Dcell != null && etalon.Dcell != null && Dcell.Format != etalon.Dcell.Format)
            {
                result.AppendFormat("В колонке {0} не совпадает тип значения атрибута format {1}", Code, Dcell.Format);
                return result.ToString();
            }
            // An empty string, not null, means a match. The section comparison tests the result
            // with string.IsNullOrEmpty.
            return string.Empty;
        }
    }
}
