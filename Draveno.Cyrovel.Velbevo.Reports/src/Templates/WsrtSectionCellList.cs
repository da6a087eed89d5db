/*
 * Holds the cells of one row in XML order and finds them by the code of the column they belong to.
 * Add accepts any object but keeps only cells. UpdateInternalLinks points the list and each cell
 * at the owning row, and the cells' owner lookups depend on that link.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Draveno.Cyrovel.Velbevo.Reports.Templates
{
    /// <summary>
    /// Коллекция ячеек
    /// </summary>
    public class WsrtSectionCellList : IEnumerable<WsrtSectionCell>
    {
        private readonly List<WsrtSectionCell> _items = new List<WsrtSectionCell>();

        /// <summary>
        /// Получить родительский шаблон
        /// </summary>
        [XmlIgnore]
        public WsrtTemplate OwnerTemplate
        {
            get { return OwnerRow.OwnerTemplate; }
        }

        /// <summary>
        /// Получить или задать строку-владельца ячейки
        /// </summary>
        [XmlIgnore]
        public WsrtSectionRow OwnerRow { get; set; }

        /// <summary>
        /// Получить количество ячеек
        /// </summary>
        [XmlIgnore]
        public int Count
        {
            get { return _items.Count; }
        }

        /// <summary>
        /// Получить ячейку по индексу
        /// </summary>
        /// <param name="index">индекс ячейки</param>
        [XmlIgnore]
        public WsrtSectionCell this[int index]
        {
            get { return _items[index]; }
        }


        public IEnumerator<WsrtSectionCell> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        /// <summary>
        /// Добавить ячейку
        /// </summary>
        /// <param name="obj">Объект ячейки</param>
        public void Add(object obj)
        {
            // Objects that are not cells are dropped without an error.
            var item = obj as WsrtSectionCell;
            if (item != null)
            {
                _items.Add(item);
            }
        }

        public bool ContainsCode(string columnCode)
        {
            foreach (WsrtSectionCell item in _items)
            {
                if (item.ColumnCode == columnCode)
                {
                    return true;
                }
            }
            
            return false;
        }

        /// <summary>
        /// Linear search that returns the first cell whose column code matches by ordinal string
        /// equality, or null. GetSpecificCodes takes null as its cue to fall back to the column's
        /// default cell.
        /// </summary>
        public WsrtSectionCell GetByCode(string columnCode)
        {
            foreach (WsrtSectionCell item in _items)
            {
                if (item.ColumnCode == columnCode)
                {
                    return item;
                }
            }

            return null;
        }

        internal void UpdateInternalLinks(WsrtSectionRow owner)
        {
            OwnerRow = owner;
            // Each cell gets the row, not this list, as its owner, and a cell's section is then
            // found through that row.
            foreach (WsrtSectionCell cell in _items)
            {
                cell.UpdateInternalLinks(owner);
            }
        }
    }
}
