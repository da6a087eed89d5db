/*
 * Models one section of a report template as read from a section XML element, with its columns,
 * its rows and a few string attributes. After deserialization, UpdateInternalLinks must run so
 * that the section, its columns and its rows know their owners, because dictionary lookups walk up
 * through them to the template. GetValueRows, GetValueColumns and GetSpecificCodes each build a
 * sorted list of term ids on first use and cache it on the instance. Each then returns that list
 * as strings, cut down to a from/to range by the shared Filter helper when either bound is given.
 * The row and column caches are filled without blocking, and the specific-code cache is filled
 * under a single lock.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Xml.Serialization;

namespace Draveno.Cyrovel.Velbevo.Reports.Templates
{
    /// <summary>
    /// Раздел отчетной формы
    /// </summary>
    [XmlRoot("section")]
    public class WsrtSection
    {
        /// <summary>
        /// Sorted ids of the non-text rows that have a code. It stays null until the first
        /// GetValueRows call builds it and is never rebuilt, so rows added later are not seen.
        /// </summary>
        [XmlIgnore]
        private List<WsrtTermId> _valueRows;

        /// <summary>
        /// Sorted codes of the columns of type Value, built once by GetValueColumns in the same
        /// way.
        /// </summary>
        [XmlIgnore]
        private List<WsrtTermId> _valueColumns;

        /// <summary>
        /// Sorted dictionary term ids for each specific number. A key may map to null between its
        /// registration and the build in GetSpecificCodes. Every access goes through
        /// _registerSpecificSyncObj, because Dictionary does not support concurrent writes.
        /// </summary>
        [XmlIgnore]
        private readonly Dictionary<int, List<WsrtTermId>> _specificCodes =
            new Dictionary<int, List<WsrtTermId>>();

        // Синхронизатор для создания словаря кодов столбцов-специфики, чтобы не дублировать параллельно
        private readonly object _registerSpecificSyncObj = new object();

        /// <summary>
        /// Получить родительский шаблон
        /// </summary>
        [XmlIgnore]
        public WsrtTemplate OwnerTemplate { get; set; }

        /// <summary>
        /// Получить или задать коллекцию столбцов раздела
        /// </summary>
        [XmlArray("columns")]
        [XmlArrayItem("column")]
        public WsrtSectionColumnList Columns { get; set; }

        /// <summary>
        /// Получить или задать коллекцию строк раздела
        /// </summary>
        [XmlArray("rows")]
        [XmlArrayItem("row")]
        public WsrtSectionRowList Rows { get; set; }

        /// <summary>
        /// Получить или задать код раздела
        /// (атрибут тэга section)
        /// </summary>
        [XmlAttribute("code")]
        public int Code { get; set; }

        /// <summary>
        /// Получить или задать название раздела
        /// (атрибут тэга section)
        /// </summary>
        [XmlAttribute("name")]
        public string Name { get; set; }

        /// <summary>
        /// Получить или задать номер графы
        /// (атрибут тэга section)
        /// </summary>
        [XmlAttribute("nb")]
        public string _Nb { get; set; }

        /// <summary>
        /// Получить или задать идентификатор графы
        /// (атрибут тэга section)
        /// </summary>
        [XmlAttribute("id")]
        public string _Id { get; set; }

        /// <summary>
        /// Получить или задать тип раздела
        /// (атрибут тэга section)
        /// </summary>
        [XmlAttribute("type")]
        public string _Type { get; set; }

        /// <summary>
        /// Sets the owning template and then lets the columns and rows point back to this section,
        /// so both collections must be non-null. Column linking throws for a specific column whose
        /// index is outside 1..SpecificColumnCount.
        /// </summary>
        internal void UpdateInternalLinks(WsrtTemplate wsrtTemplate)
        {
            OwnerTemplate = wsrtTemplate;

            Columns.UpdateInternalLinks(this);
            Rows.UpdateInternalLinks(this);
        }

        /// <summary>
        /// Получить строки раздела регистра
        /// </summary>
        public List<string> GetValueRows(string from, string to)
        {
            if (_valueRows == null)
            {
                var valueRows = new List<WsrtTermId>();
                foreach (WsrtSectionRow row in Rows)
                {
                    // Text rows and rows without a code carry no values, so they get no id.
                    if (row.RowType != WsrtSectionRowType.Text && row.Code.HasValue)
                    {
                        valueRows.Add(new WsrtTermId(row.Code.ToString()));
                    }
                }

                valueRows.Sort();

                // Several threads may build lists at once. Only the first to swap its list into
                // the null field wins, and the read below uses the field, so all callers share one
                // cached list.
                Interlocked.CompareExchange(ref _valueRows, valueRows, null);
            }

            List<WsrtTermId> list = _valueRows;

            if (from != null || to != null)
            {
                // Filter only reads the cached list, and the strings below always go into a fresh
                // list, so callers never get a reference to the cache.
                list = Filter(_valueRows, from, to);
            }

            var result = new List<string>(list.Count);
            foreach (WsrtTermId id in list)
            {
                result.Add(id.ToString());
            }

            return result;
        }

        /// <summary>
        /// Получить столбцы раздела регистра
        /// </summary>
        public List<string> GetValueColumns(string from, string to)
        {
            if (_valueColumns == null)
            {
                var valueCols = new List<WsrtTermId>();
                foreach (WsrtSectionColumn column in Columns)
                {
                    if (column.ColumnType == WsrtSectionColumnType.Value)
                    {
                        valueCols.Add(new WsrtTermId(column.Code));
                    }
                }

                valueCols.Sort();

                Interlocked.CompareExchange(ref _valueColumns, valueCols, null);
            }

            // Here a copy of the cached list is filtered, unlike in GetValueRows; in both methods
            // the cache is left untouched.
            var list = new List<WsrtTermId>(_valueColumns);

            if (from != null || to != null)
            {
                list = Filter(list, from, to);
            }

            var result = new List<string>(list.Count);
            foreach (WsrtTermId id in list)
            {
                result.Add(id.ToString());
            }

            return result;
        }

        /// <summary>
        /// Returns the term ids of the validation dictionaries reached through the column whose
        /// specific field id is "s" plus specificNumber, so 2 looks up "s2". For each row, the
        /// dictionary comes from the row's cell for that column, or otherwise from the column's
        /// default cell. Each distinct dictionary contributes its terms once, but a term found in
        /// two dictionaries appears twice. A missing column yields an empty list, which is cached
        /// as well.
        /// </summary>
        public List<string> GetSpecificCodes(int specificNumber, string from, string to)
        {
            lock (_registerSpecificSyncObj)
            {
                if (!_specificCodes.ContainsKey(specificNumber))
                {
                    // Registers the key with a null list, so later steps see an entry that still
                    // needs building.
                    _specificCodes.Add(specificNumber, null);
                }
            }

            List<WsrtTermId> list;
            // The locked read only skips the build once the entry is built; the decision to build
            // is repeated under the lock.
            lock (_registerSpecificSyncObj)
            {
                _specificCodes.TryGetValue(specificNumber, out list);
            }
            if (list == null)
            {
                // Помещать результат надо обязательно в самом конце всех манипуляций,
                // ибо есть возможность входа в метод под несколькими потоками.
                lock (_registerSpecificSyncObj)
                {
                    _specificCodes.TryGetValue(specificNumber, out list);
                    if (list == null)
                    {
                        list = new List<WsrtTermId>();
                        WsrtSectionColumn column = Columns.GetBySpecificFieldId("s" + specificNumber);
                        if (column != null)
                        {
                            // Для каждой уникальной подстановочной таблицы
                            var addedDictionaries = new List<WsrtDictionary>();
                            foreach (WsrtSectionRow row in Rows)
                            {
                                // Текущая ячейка
                                WsrtSectionCell cell = row.Cells.GetByCode(column.Code);
                                
                                // Подстановочная таблица для проверки данных
                                WsrtDictionary dictionary;

                                if (cell != null)
                                {
                                    dictionary = cell.ValidationDictionary;
                                }
                                else if (column.DefaultCell != null)
                                {
                                    dictionary = column.DefaultCell.ValidationDictionary;
                                }
                                else
                                {
                                    dictionary = null;
                                }
                                
                                // Dictionaries are kept in the order in which their first row is
                                // met, and repeats are dropped by List.Contains.
                                if (dictionary != null
                                    && !addedDictionaries.Contains(dictionary))
                                {
                                    addedDictionaries.Add(dictionary);
                                }
                            }

                            foreach (WsrtDictionary dictionary in addedDictionaries)
                            {
                                list.AddRange(dictionary.Terms.GetIds());
                            }
                        }

                        // The list must be sorted because Filter relies on BinarySearch.
                        list.Sort();

                        _specificCodes[specificNumber] = list;
                    }
                }
            }

            List<WsrtTermId> valueCodes = list ?? new List<WsrtTermId>();

            if (from != null || to != null)
            {
                valueCodes = Filter(list, from, to);
            }

            var result = new List<string>(valueCodes.Count);
            foreach (WsrtTermId id in valueCodes)
            {
                result.Add(id.ToString());
            }

            return result;
        }

        /// <summary>
        /// Picks the run of a sorted list that lies between from and to, both inclusive, and treats
        /// a null bound as open on that side. BinarySearch gives exact matches and returns a
        /// negative value when a bound is absent. In that case the loop finds the first element at
        /// or above from and the last element at or below to.
        /// </summary>
        private static List<WsrtTermId> Filter(List<WsrtTermId> list, string from, string to)
        {
            WsrtTermId idFrom = new WsrtTermId(from);
            int i1 = from == null ? 0 : list.BinarySearch(idFrom);
            WsrtTermId idTo = new WsrtTermId(to);
            int i2 = to == null ? list.Count - 1 : list.BinarySearch(idTo);

            if ((i1 < 0 || i2 < 0) && list.Count > 0)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    // For example, with ids ordered 10, 20, 30 and from 15, BinarySearch returns a
                    // negative index, and the loop settles on 20 at index 1.
                    if (i1 < 0 && list[i].CompareTo(idFrom) >= 0)
                        i1 = i;
                    // The last element not above to becomes the upper index, e.g. [10,20,30]
                    // with to 25 gives index 1.
                    if (i2 < 0 && list[i].CompareTo(idTo) <= 0
                        && (i + 1 == list.Count || list[i + 1].CompareTo(idTo) > 0))
                        i2 = i;
                    if (i1 >= 0 && i2 >= 0)
                        break;
                }
            }

            // Если исчерпали варианты, значит - пустое множество
            var result = new List<WsrtTermId>();
            // When the range is empty, or a bound lies beyond every element, a non-empty list
            // yields the given bounds themselves. With 10, 20, 30, from 35 and to 40, no element
            // reaches 35, so the result is the two ids 35 and 40. An empty list always gives an
            // empty result.
            if (i1 >= 0 && i2 >= i1)
                result = list.GetRange(i1, i2 - i1 + 1);
            else if (list.Count > 0)
            {
                if (from != null)
                    result.Add(idFrom);
                if (to != null)
                    result.Add(idTo);
            }

            return result;
        }
    }
}
