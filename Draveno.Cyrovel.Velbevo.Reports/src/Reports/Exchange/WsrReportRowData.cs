/*
 * Turns one section row into a row code, slice attributes keyed from 1 to SpecificsCount, and
 * non-null column values keyed by column code.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Draveno.Cyrovel.Velbevo.Reports.Reports.Exchange
{
    /// <summary>
    /// Строка XML файла
    /// </summary>
    [Serializable]
    public class WsrReportRowData
    {
        public WsrReportRowData()
        {
            Specifics = new Dictionary<int, SpecificCellData>();
            Cols = new Dictionary<string, string>();
        }

        public WsrReportRowData(WsrSectionRow row)
            : this()
        {
            Code = row.Code;
            // Specific columns are numbered from 1, so the keys run from 1 to SpecificsCount. Each
            // entry stores the column's specific value as Name and its cell value as Value.
            for (int i = 1; i <= row.SpecificsCount; i++)
            {
                WsrSectionCol col = row.GetSpecificColumn(i);
                Specifics.Add(i, new SpecificCellData(col.SpecificValue, col.Value));
            }
            foreach (WsrSectionCol col in row.Cols)
            {
                // Columns with a null value are left out of Cols, so a missing key means there is
                // no value. A repeated column code would make Add throw.
                if (col.Value != null)
                {
                    Cols.Add(col.Code, col.Value);
                }
            }
        }

        /// <summary>
        /// Код строки (номер, может отличаться от номера строки в печатной форме)
        /// </summary>
        public int Code { get; set; }

        /// <summary>
        /// Признаки разрезов
        /// </summary>
        public Dictionary<int, SpecificCellData> Specifics { get; set; }

        /// <summary>
        /// Значения граф
        /// </summary>
        public Dictionary<string, string> Cols { get; set; }
    }
}
