using System;
using System.Globalization;

namespace UniversalDataExchangeFormat.Format
{
    /// <summary>
    /// Столбец данных универсального формата обмена
    /// </summary>
    public class UdefColumn
    {
        public UdefColumn(int number, string kspCode)
        {
            Number = number;
            KspCode = kspCode;
        }

        /// <summary>
        /// Номер столбца (с 1)
        /// </summary>
        public int Number { get; private set; }

        /// <summary>
        /// Код показателя
        /// </summary>
        public string KspCode { get; private set; }

        public UdefDataType DataType { get; set; }
        public columntype Type { get; set; }
        public string Uid { get; set; }
        public string Name { get; set; }
        public string OkeiCode { get; set; }
        public string OkeiName { get; set; }
        public bool IsCummulative { get; set; }

        /// <summary>
        /// Форматирует значение поля для записи в файл данных
        /// </summary>
        public string FormatData(object value)
        {
            return Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty;
        }
    }
}
