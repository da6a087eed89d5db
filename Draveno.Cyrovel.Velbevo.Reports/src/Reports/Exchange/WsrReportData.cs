/*
 * Flattens a WsrReport into plain dictionaries for exchange: title values keyed by item name, and,
 * for each section code, a list of WsrReportRowData built from that section's rows. The report
 * constructor first passes the report's period number to ValidatePeriodNumberOrThrow, then copies
 * the identity fields, the title and the sections, in that order. CreateFileName later combines
 * Year, PeriodNumber and Title with caller-supplied codes into a file name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Draveno.Cyrovel.Velbevo.Reports.Reports.Exchange
{
    /// <summary>
    /// XML данные документа
    /// </summary>
    [Serializable]
    public class WsrReportData
    {
        /// <summary>
        /// Both dictionaries start empty rather than null, and the report constructor chains here
        /// so it can call Add on them directly.
        /// </summary>
        public WsrReportData()
        {
            Title = new Dictionary<string, string>();
            Sections = new Dictionary<int, List<WsrReportRowData>>();
        }

        public WsrReportData(WsrReport report) : this()
        {
            report.ValidatePeriodNumberOrThrow(report.PeriodNumber);

            Code = report.Code;
            Shifr = report.Shifr;
            Version = report.Version;
            Year = report.Year;
            PeriodNumber = report.PeriodNumber;
            foreach (WsrTitleItem item in report.TitleItems)
            {
                // Dictionary.Add throws on a repeated key, so every title item name, and below
                // every section code, must be unique within the report.
                Title.Add(item.Name, item.Value);
            }
            foreach (WsrSection section in report.Sections)
            {
                List<WsrReportRowData> rows = new List<WsrReportRowData>();
                Sections.Add(section.Code, rows);
                // section.Rows is flattened one level, and each inner row becomes a
                // WsrReportRowData in its original order. The list is already stored under the
                // section code, so filling it here fills the dictionary entry.
                rows.AddRange(
                    section.Rows.SelectMany(
                        secRows => secRows,
                        (secRows, wsrSectionRow) => new WsrReportRowData(wsrSectionRow)));
            }
        }

        /// <summary>
        /// Код отчета (может не совпадать с числовой частью форменного кода)
        /// </summary>
        public long Code { get; set; }

        /// <summary>
        /// Формальный код
        /// </summary>
        public string Shifr { get; set; }

        /// <summary>
        /// Версия
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Год
        /// </summary>
        public int Year { get; set; }

        /// <summary>
        /// Номер периода в году
        /// </summary>
        public int PeriodNumber { get; set; }

        /// <summary>
        /// Титул
        /// </summary>

        public Dictionary<string, string> Title { get; set; }

        /// <summary>
        /// Разделы
        /// </summary>
        public Dictionary<int, List<WsrReportRowData>> Sections { get; set; }

        /// <summary>
        /// Генерация имени файла
        /// </summary>
        public string CreateFileName(int okud, int idf, int periodType, string okpo, Dictionary<string, string> additionalValues)
        {
            // Example: okud 606, idf 5, periodType 4, okpo "1234567" and PeriodNumber 2 give
            // "0000606_005_004_01234567_", then the unpadded year, then "_0402".
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("{0:0000000}", okud);
            sb.AppendFormat("_{0:000}", idf);
            sb.AppendFormat("_{0:000}", periodType);
            sb.AppendFormat("_{0}", Okpo.Normalize(okpo));
            sb.AppendFormat("_{0}_{1:00}{2:00}", Year, periodType, PeriodNumber);
            if (additionalValues != null && additionalValues.Count > 0)
            {
                // Extra parts follow the order of Title, not of additionalValues. Only keys found
                // in both are used, and the text appended is the additionalValues value, not the
                // title value.
                foreach (KeyValuePair<string, string> t in Title)
                {
                    if (additionalValues.ContainsKey(t.Key))
                    {
                        string extVal;
                        additionalValues.TryGetValue(t.Key, out extVal);

                        sb.Append("_" + extVal);
                    }
                }
            }

            return sb.ToString();
        }
    }
}
