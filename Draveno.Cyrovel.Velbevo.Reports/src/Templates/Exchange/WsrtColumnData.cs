/*
 * Holds a column's code, name, type, field identifier and optional default cell. It is built
 * either from explicit values or by copying a template section column.
 */
using System;

namespace Draveno.Cyrovel.Velbevo.Reports.Templates.Exchange
{
    /// <summary>
    /// Модель данных колонки
    /// </summary>
    public class WsrtColumnData
    {
        protected WsrtColumnData()
        { }
        public WsrtColumnData(string code, string name, WsrtSectionColumnType type)
        {
            // Code and name must be non-empty. A null or an empty string raises
            // ArgumentNullException, so a column built this way always has both, while Fld and
            // DefaultCell stay null.
            if (string.IsNullOrEmpty(code))
                throw new ArgumentNullException("code");

            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException("name");
            
            this.Code = code;
            this.Type = type;
            this.Name = name;
        }
        public WsrtColumnData(WsrtSectionColumn column)
        {
            this.Code = column.Code;
            this.Name = column.Name;
            this.Fld = column.SpecificFieldId;
            this.Type = column.ColumnType;
            // DefaultCell stays null when the source column has no default cell. Otherwise its
            // settings are copied into a new WsrtCellData.
            if (column.DefaultCell != null)
                this.DefaultCell = new WsrtCellData(column.DefaultCell);
        }
        /// <summary>
        /// Код коллонки
        /// </summary>
        public string Code { get; protected set; }
        /// <summary>
        /// Тип колонки
        /// </summary>
        public WsrtSectionColumnType Type { get; protected set; }
        /// <summary>
        /// Идентификатор
        /// </summary>
        public string Fld { get; protected set; }
        /// <summary>
        /// ФИмя колонки
        /// </summary>
        public string Name { get; protected set; }
        /// <summary>
        /// Ячейка
        /// </summary>
        public WsrtCellData DefaultCell { get; protected set; }
    }
}
