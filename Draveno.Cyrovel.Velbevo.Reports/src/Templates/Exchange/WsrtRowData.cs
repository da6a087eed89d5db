/*
 * Represents one section row: its code, type, grv key-column string, name and cells keyed by
 * column code. It is built either empty from a code and name, or converted from a template row,
 * where cells with the same column code are reported as an error.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Draveno.Cyrovel.Velbevo.Reports.Templates.Exchange
{
    /// <summary>
    /// Модель данных строки
    /// </summary>
    public class WsrtRowData
    {
        protected WsrtRowData(){}
        public WsrtRowData(long code, string name)
        {
            // Only the name is checked. This constructor starts with an empty cell map and leaves
            // Type and Grv at their defaults.
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException("name");

            this.Code = code;
            this.Name = name;
            this.Cells = new Dictionary<string, WsrtCellData>();
        }
        public WsrtRowData(WsrtSectionRow row)
        {
            this.Code = row.Code;
            this.Type = row.RowType;
            this.Grv = row.KeyColumnCodes;
            this.Name = row.Name;
            try
            {
                // Each cell is cast to WsrtSectionColumnDefaultCell and keyed by its ColumnCode. A
                // repeated code makes ToDictionary throw, which is caught below.
                this.Cells = row.Cells.Select(a => new WsrtCellData((WsrtSectionColumnDefaultCell)a)).ToDictionary(a => a.ColumnCode, a => a);
            }
            catch (Exception ex)
            {
                // The cells are rebuilt and grouped to list each column code that appears more
                // than once. For example, codes A, B, A, B join to "A], [B", which the message
                // wraps into [A], [B]; the original exception is kept as the inner one.
                var conflict = string.Join("], [", row.Cells.Select(a => new WsrtCellData((WsrtSectionColumnDefaultCell)a))
                    .GroupBy(a => a.ColumnCode)
                    .Where(a => a.Count() > 1)
                    .Select(a => a.Key)
                    .ToArray());
                throw new Exception(string.Format("В шаблоне форм обнаружены дублирующися ячейки [{0}]", conflict), ex);
            }
        }

        /// <summary>
        /// Код (id) строки
        /// </summary>
        public long? Code { get; protected set; }
        /// <summary>
        /// Тип строки
        /// </summary>
        public WsrtSectionRowType Type { get; protected set; }
        /// <summary>
        /// Атрибут grv строки
        /// </summary>
        public string Grv { get; protected set; }
        /// <summary>
        /// Имя строки
        /// </summary>
        public string Name { get; protected set; }
        /// <summary>
        /// Ячейки
        /// </summary>
        public Dictionary<string, WsrtCellData> Cells { get; protected set; }
    }
}
