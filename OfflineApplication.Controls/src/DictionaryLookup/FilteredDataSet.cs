using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Controls.ReportEditor.DictionaryLookup
{
    #region FilteredDataSet

    /// <summary>
    /// Отфильтрованный список объектов типа <typeparamref name="TObject"/>
    /// Аналог Data set в ADO.NET, но с возможностью фильтрации данных. 
    /// </summary>
    /// <typeparam name="TObject">Тип объектов, записи из которых являеются элементами набора.</typeparam>
    internal class FilteredDataSet<TObject>
    {

        #region свойства и переменные
        /// <summary>
        /// Исходный набор данных
        /// </summary>
        private List<DataItem> _data;

        /// <summary>
        /// Отфильтрованный набор данных
        /// </summary>
        protected List<DataItem> _filteredData;

        /// <summary>
        /// Кол-во записей в наборе данных после фильтрации.
        /// </summary>
        public int FilteredCount
        {
            get;
            private set;
        }
        #endregion

        #region Методы, которые можно перекрывать в наследуемых классах
        /// <summary>
        /// Обработчк события запускается перед инициализацией набора данных.
        /// </summary>
        protected virtual void BeforeReInit()
        {
            _data = new List<DataItem>();
            _filteredData = new List<DataItem>();
        }

        /// <summary>
        /// Обработчик события запускается после загрузки данных, но до применения фильтра.
        /// </summary>
        protected virtual void AfterLoadData()
        {
        }

        /// <summary>
        /// Обработчик события запускается после применения фильтра.
        /// </summary>
        protected virtual void AfterFiltering()
        {
        }
        #endregion 

        #region Открытые публичные методы

        /// <summary>
        /// Первоначальное заполнение набора данных. 
        /// </summary>
        /// <param name="data">Объекты по котым строятся записи набора данных</param>
        /// <param name="propNames">Список имен свойств объектов для отображения в полях</param>
        public List<DataItem> LoadData(IEnumerable<TObject> data, List<string> propNames)
        {
            return LoadData(data, propNames, string.Empty);
        }


        /// <summary>
        /// Очистка предыдущего набора, заполнение новыми данными и последующее применение фильтра.
        /// </summary>
        /// <param name="data">Объекты по котым строятся записи набора данных</param>
        /// <param name="propNames">Список имен свойств объектов для отображения в полях</param>
        /// <param name="applyFilteringStringAfterLoad">Строка фильтрации, которая будет применена после загрузки записей. Если не указана, то данные не фильтруются.</param>
        public List<DataItem> LoadData(IEnumerable<TObject> data, ICollection<string> propNames, string applyFilteringStringAfterLoad)
        {
            // Runs first so both lists are replaced before loading. An override that skips the
            // base call leaves the old lists in place, or null on the first load.
            BeforeReInit();
            // A duplicate property name makes Dictionary.Add throw ArgumentException. A name the
            // type lacks is stored as null, and reading it below then throws
            // NullReferenceException.
            Dictionary<string, PropertyInfo> props = new Dictionary<string, PropertyInfo>(propNames.Count);
            foreach (string propName in propNames)
            {
                props.Add(propName, typeof(TObject).GetProperty(propName));
            }
            foreach (TObject obj in data)
            {
                DataItem item = new DataItem(obj);
                // With no property names, the object's own ToString becomes the single field, so
                // filtering still has text to match.
                if (propNames.Count != 0)
                {
                    foreach (string propName in propNames)
                    {
                        object val = props[propName].GetValue(obj, null);
                        string strVal;
                        // Null property values become empty strings, so every field is a non-null
                        // string for IndexOf in ItemMatchesFilter.
                        if (val != null)
                        {
                            strVal = val.ToString(); 
                        }
                        else
                        {
                            strVal = string.Empty;
                        }
                        item.FieldValues.Add(strVal);
                    }
                }
                else
                {
                    item.FieldValues.Add(obj.ToString());
                }

                _data.Add(item);
                // The filter is applied while loading. An empty or null filter string matches
                // every item, so the filtered list then holds all loaded items.
                if (ItemMatchesFilter(item, applyFilteringStringAfterLoad))
                {
                    _filteredData.Add(item);
                }
            }
            _lastFilterString = applyFilteringStringAfterLoad;
            // Set before the hooks run, so overrides see the new count.
            FilteredCount = _filteredData.Count;
            // Order matters. AfterLoadData sees unfiltered hooks first, then AfterFiltering runs;
            // in PagedDataSet that resets the cursor to the first page.
            AfterLoadData();
            AfterFiltering();
            return _filteredData;
        }

        /// <summary>
        /// Последняя примененная строка фильтрации
        /// </summary>
        private string _lastFilterString = string.Empty;
        
        #region Фильтрация набора данных.

        /// <summary>
        /// Фильтрация исходных данных по заданным значениям
        /// </summary>
        /// <param name="filterString">Строка фильтрации.</param>
        public virtual List<DataItem> ApplyFilter(string filterString)
        {
            if (!string.IsNullOrEmpty(filterString))
            {
                List<DataItem> filterSource = _data;
                // The second IsNullOrEmpty check repeats the outer condition. The search is
                // narrowed only when a previous non-empty filter exists.
                if (!string.IsNullOrEmpty(_lastFilterString) && !string.IsNullOrEmpty(filterString))
                {
                    //Оптимизация для того, чтобы искать по результатам предыдущего поиска, если мы добавили к _lastFilterString какие нибудь
                    //еще символы и они не пустые (обращение типа x.IndexOf("") вернет 0, в результате чего будем иметь bug).
                    if (filterString.IndexOf(_lastFilterString, 0, StringComparison.OrdinalIgnoreCase)  > -1)
                    {
                        filterSource = _filteredData;
                    }
                }
                List<DataItem> newFilteredData = new List<DataItem>();
                // Starts a new list rather than editing in place, so filterSource, which may be
                // _data, is never changed.
                foreach (DataItem item in filterSource)
                {
                    if (ItemMatchesFilter(item, filterString))
                    {
                        newFilteredData.Add(item);
                    }
                }
                _filteredData = newFilteredData;
            }
            else
            {
                // A copy of _data, so later narrowing builds new lists and never shares the source
                // list.
                _filteredData = _data.GetRange(0, _data.Count); 
            }
            // An empty filter is stored too, so the next non-empty filter scans the whole source
            // again.
            _lastFilterString = filterString;
            FilteredCount = _filteredData.Count;
            // Called after FilteredCount is updated, so the hook sees the new count.
            AfterFiltering();
            return _filteredData;
        }

        /// <summary>
        /// Найти записи по параметрам
        /// </summary>
        /// <param name="searchObject">объект, с которым требуется найти совпадения в уже отфильтрованной выборке</param>
        public int FindFilteredIndexByObject(TObject searchObject)
        {
            // Returns -1 when the object is not in the filtered list. Matching uses object.Equals,
            // so overridden Equals on TObject applies.
            int filteredIndex = -1;
            int i = 0;
            foreach (DataItem val in _filteredData)
            {
                if (object.Equals(val.DataObject, searchObject))
                {
                    filteredIndex = i;
                    break;
                }
                i = i + 1;
            }
            return filteredIndex;
        }
        #endregion

        #endregion
        #region Методы для взаимодействия с наследниками

        /// <summary>
        /// Получить объект набора данных по его виртуальному индексу, т.е. не реальному положению, а индексу в отфильтрованном наборе записей.
        /// </summary>
        /// <param name="index">Виртуальный индекс</param>
        public TObject GetItemByFilteredIndex(int index)
        {
            // The index is a position in the filtered list, not in the source. An index outside
            // 0..FilteredCount-1 throws ArgumentOutOfRangeException.
            return _filteredData[index].DataObject;
        }
        #endregion
        #region вспомагательные методы

        /// <summary>
        /// Запись в исходном наборе данных.
        /// </summary>
        public class DataItem
        {
            public List<string> FieldValues 
            {
                get;
                set;
            }

            /// <summary>
            /// Reference to the source object. Lookups by object compare against this field.
            /// </summary>
            public TObject DataObject;

            public DataItem()
            {
                this.FieldValues = new List<string>();
            }

            public DataItem(TObject dataObject)
            {
                DataObject = dataObject;
                this.FieldValues = new List<string>();
            }
        }

        /// <summary>
        /// Соотвествует ли запись фильтру.
        /// </summary>
        /// <param name="dataItem">Исходная запись</param>
        /// <param name="filterString">Значения, по которым проверяется запись</param>
        private static bool ItemMatchesFilter(DataItem dataItem, string filterString)
        {
            // A null or empty filter matches every item. Otherwise any one field containing the
            // text, ignoring case, is enough.
            bool matches = false;
            if (!string.IsNullOrEmpty(filterString))
            {
                foreach (string val in dataItem.FieldValues)
                {
                    if (val.IndexOf(filterString, StringComparison.OrdinalIgnoreCase) != -1)
                    {
                        matches = true;
                        break;
                    }
                }
            }
            else
            {
                matches = true;
            }
            return matches;
        }

        #endregion
    }
    #endregion
}
