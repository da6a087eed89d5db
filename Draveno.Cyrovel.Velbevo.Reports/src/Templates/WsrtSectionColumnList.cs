/*
 * Keeps a section's columns in XML order and answers lookups by column code or by specific field
 * id. Both lookups are linear scans that return the first match or null. GetSpecificColumns maps
 * each specific index to its column in a fixed array that is built once and shared by all callers,
 * and HasSpecificsColumns reads that same array. UpdateInternalLinks sets the owning section on
 * the list and on each column. Column linking also checks the specific index that the array build
 * relies on.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Draveno.Cyrovel.Velbevo.Reports.Templates
{
    /// <summary>
    /// Коллекция столбцов
    /// </summary>
    public class WsrtSectionColumnList : IEnumerable<WsrtSectionColumn>
    {
        private readonly List<WsrtSectionColumn> _items = new List<WsrtSectionColumn>();
        /// <summary>
        /// Guards only the one-time build of _specificColumns.
        /// </summary>
        private readonly object _specificColumnsInitSync = new object();

        /// <summary>
        /// Marked volatile so that the unlocked null check in GetSpecificColumns sees the array
        /// only after it has been fully filled and assigned.
        /// </summary>
        private volatile WsrtSectionColumn[] _specificColumns; // Столбец спецификации для каждого типа спецификации

        /// <summary>
        /// Получить родительский шаблон
        /// </summary>
        [XmlIgnore]
        public WsrtTemplate OwnerTemplate
        {
            get { return OwnerSection.OwnerTemplate; }
        }

        /// <summary>
        /// Получить или задать раздел-владелец столбца
        /// </summary>
        [XmlIgnore]
        public WsrtSection OwnerSection { get; set; }

        /// <summary>
        /// Получить количество столбцов
        /// </summary>
        public int Count
        {
            get { return _items.Count; }
        }

        /// <summary>
        /// Получить ячейку по индексу
        /// </summary>
        /// <param name="index">индекс ячейки</param>
        public WsrtSectionColumn this[int index]
        {
            get { return _items[index]; }
        }

        /// <summary>
        /// Получить ячейку по ее коду.
        /// Вместо индексатора используйте метод
        /// <seealso cref="GetByCode"/>.
        /// </summary>
        /// <param name="code">Код ячейки</param>
        [System.Obsolete("Use GetByCode instead")]
        public WsrtSectionColumn this[string code]
        {
            // Delegates to GetByCode, so an unknown code gives null rather than an exception.
            get { return GetByCode(code); }
        }


        public IEnumerator<WsrtSectionColumn> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _items.GetEnumerator();
        }


        /// <summary>
        /// Добавить столбец
        /// </summary>
        /// <param name="obj">Объект столбца</param>
        public void Add(object obj)
        {
            var item = obj as WsrtSectionColumn;
            if (item != null)
            {
                _items.Add(item);
            }
        }

        public bool ContainsCode(string code)
        {
            foreach (WsrtSectionColumn item in _items)
            {
                if (item.Code == code)
                {
                    return true;
                }
            }
            return false;
        }

        public WsrtSectionColumn GetByCode(string code)
        {
            foreach (WsrtSectionColumn item in _items)
            {
                if (item.Code == code)
                {
                    return item;
                }
            }
            return null;
        }

        public bool ContainsSpecificFieldId(string specificFieldId)
        {
            foreach (WsrtSectionColumn item in _items)
            {
                if (item.SpecificFieldId == specificFieldId)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// GetSpecificCodes in the section calls this with "s" followed by the specific number.
        /// </summary>
        public WsrtSectionColumn GetBySpecificFieldId(string specificFieldId)
        {
            foreach (WsrtSectionColumn item in _items)
            {
                if (item.SpecificFieldId == specificFieldId)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Uses double-checked locking: the outer check skips the lock once the array is built, and
        /// the inner check stops two threads from building it twice. The array is never rebuilt, so
        /// columns added after the first call are not reflected.
        /// </summary>
        public WsrtSectionColumn[] GetSpecificColumns()
        {
            if (_specificColumns == null)
            {
                lock (_specificColumnsInitSync)
                {
                    if (_specificColumns == null)
                    {
                        // Holds one slot for each specific index from 1 to SpecificColumnCount, so
                        // slot 0 holds index 1. A slot stays null when no column has that index,
                        // and a later column with the same index replaces an earlier one.
                        var specificColumns = new WsrtSectionColumn[WsrtSectionColumn.SpecificColumnCount];

                        foreach (WsrtSectionColumn column in _items)
                        {
                            if (column.ColumnType == WsrtSectionColumnType.Specific)
                            {
                                // A SpecificIndex of 0, which remains when no field id was set,
                                // would give -1 here and throw. Column linking rejects such
                                // specific columns first.
                                specificColumns[column.SpecificIndex - 1] = column;
                            }
                        }

                        _specificColumns = specificColumns;
                    }
                }
            }

            return _specificColumns;
        }

        /// <summary>
        /// True when at least one slot of the specific column array is filled.
        /// </summary>
        public bool HasSpecificsColumns
        {
            get
            {
                WsrtSectionColumn[] specificColumns = GetSpecificColumns();
                foreach (WsrtSectionColumn column in specificColumns)
                {
                    if (column != null)
                    {
                        return true;
                    }
                }
                
                return false;
            }
        }

        /// <summary>
        /// Each column receives the section as its owner, and each specific column is checked for a
        /// valid index, so this call can throw while the template is being linked.
        /// </summary>
        internal void UpdateInternalLinks(WsrtSection owner)
        {
            OwnerSection = owner;
            foreach (WsrtSectionColumn column in _items)
            {
                column.UpdateInternalLinks(owner);
            }
        }
    }
}
