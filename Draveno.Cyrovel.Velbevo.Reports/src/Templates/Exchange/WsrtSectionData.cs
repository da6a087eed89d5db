/*
 * Holds a section's code, name, and ordered lists of column and row data. It is built either empty
 * from a code and name or converted from a template section.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Draveno.Cyrovel.Velbevo.Reports.Templates.Exchange
{
    /// <summary>
    /// Модель данных раздела
    /// </summary>
    public class WsrtSectionData
    {
        protected WsrtSectionData()
        { }
        public WsrtSectionData(long code, string name)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException("name");

            this.Code = code;
            this.Name = name;
            this.Columns = new List<WsrtColumnData>();
            this.Rows = new List<WsrtRowData>();
        }
        public WsrtSectionData(WsrtSection section)
        {
            this.Code = section.Code;
            this.Name = section.Name;
            // Columns and rows keep the order of the source section. A duplicate cell code in any
            // row comes out of this constructor as the exception thrown by the WsrtRowData
            // constructor.
            this.Columns = section.Columns.Select(a => new WsrtColumnData(a)).ToList();
            this.Rows = section.Rows.Select(a => new WsrtRowData(a)).ToList();
        }

        /// <summary>
        /// Код (id) раздела
        /// </summary>
        public long Code { get; protected set; }
        /// <summary>
        /// Имя раздела
        /// </summary>
        public string Name { get; protected set; }
        /// <summary>
        /// Колонки
        /// </summary>
        public List<WsrtColumnData> Columns { get; protected set; }
        /// <summary>
        /// Строки
        /// </summary>
        public List<WsrtRowData> Rows { get; protected set; }
    }
}
