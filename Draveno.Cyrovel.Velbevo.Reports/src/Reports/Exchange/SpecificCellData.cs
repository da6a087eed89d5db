/*
 * Holds one slice attribute of a report row as a name and value pair; WsrReportRowData fills it
 * from a section column's specific value and value.
 */
using System;

namespace Draveno.Cyrovel.Velbevo.Reports.Reports.Exchange
{
    [Serializable]
    public class SpecificCellData
    {
        public SpecificCellData() { }

        public SpecificCellData(string name, string value)
        {
            Name = name;
            Value = value;
        }

        /// <summary>
        /// Значение
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Признак разреза
        /// </summary>
        public string Name { get; set; }
    }
}
