using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UniversalDataExchangeFormat.Serialization;

namespace UniversalDataExchangeFormat.Format
{
    /// <summary>
    /// Строка данных универсального формата обмена: значения полей по столбцам
    /// </summary>
    public class UdefRow : IEnumerable<KeyValuePair<UdefColumn, object>>
    {
        private readonly List<UdefColumn> _columns;
        private readonly Dictionary<UdefColumn, object> _values = new Dictionary<UdefColumn, object>();

        public UdefRow(IEnumerable<UdefColumn> columns)
        {
            _columns = columns.ToList();
        }

        /// <summary>
        /// Значение поля столбца; столбец должен принадлежать строке
        /// </summary>
        public object this[UdefColumn column]
        {
            get
            {
                if (!_columns.Contains(column))
                    throw new KeyNotFoundException();
                return TryGetValue(column);
            }
            set
            {
                if (!_columns.Contains(column))
                    throw new KeyNotFoundException();
                _values[column] = value;
            }
        }

        /// <summary>
        /// Значение поля столбца или null, если значения нет
        /// </summary>
        public object TryGetValue(UdefColumn column)
        {
            object value;
            return _values.TryGetValue(column, out value) ? value : null;
        }

        public IEnumerator<KeyValuePair<UdefColumn, object>> GetEnumerator()
        {
            return _columns.Select(c => new KeyValuePair<UdefColumn, object>(c, TryGetValue(c))).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Считывает строки данных в объект из потока, который дает <paramref name="openData"/>
        /// </summary>
        public static IEnumerable<UdefRow> GetDataEnumerable(UdefObject udef, Func<Stream> openData)
        {
            new UdefSerializer().ReadData(openData(), udef);
            return udef.Rows;
        }

        /// <summary>
        /// Добавляет строки в объект и записывает его данные в поток
        /// </summary>
        public static void WriteData(UdefObject udef, Stream dest, UdefRow[] rows)
        {
            foreach (var row in rows)
                udef.AddRow(row);
            new UdefSerializer().WriteData(udef, dest);
        }
    }
}
