/*
 * Holds one universal-exchange export in memory: description properties, an ordered column list
 * and a row list. The typed AddColumn numbers columns from 1 by position, while AddRow appends
 * rows without checks. The static methods read and write the description through a new
 * UdefSerializer. Row data is read and written by UdefRow's static methods, which fill this
 * object's rows and write them out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UniversalDataExchangeFormat.Models;
using UniversalDataExchangeFormat.Serialization;

namespace UniversalDataExchangeFormat.Format
{
    /// <summary>
    /// Объект универсального формата обмена: описание выгрузки, столбцы и строки данных
    /// </summary>
    public class UdefObject
    {
        /// <summary>
        /// Kept in add order, which the typed AddColumn uses to number columns.
        /// </summary>
        private readonly List<UdefColumn> _columns = new List<UdefColumn>();
        /// <summary>
        /// Created in each constructor, so the second constructor can preallocate capacity.
        /// </summary>
        private readonly List<UdefRow> _rows;

        public UdefObject()
        {
            _rows = new List<UdefRow>();
        }

        /// <param name="description">Описание выгрузки.</param>
        /// <param name="date">Дата выгрузки.</param>
        /// <param name="fileName">Имя файла данных.</param>
        /// <param name="rowsCapacity">Ожидаемое число строк.</param>
        /// <param name="statWorkCode">Код статистической работы (формы).</param>
        /// <param name="okud">ОКУД.</param>
        /// <param name="period">Период или null.</param>
        /// <param name="customParameters">Дополнительные параметры (номер ТОГС).</param>
        public UdefObject(string description, DateTime date, string fileName, int rowsCapacity, string statWorkCode,
                          string okud, UdefPeriod period, string customParameters)
        {
            // Capacity only preallocates space; a negative value makes List throw
            // ArgumentOutOfRangeException.
            _rows = new List<UdefRow>(rowsCapacity);
            DataDescription = description;
            Date = date;
            FileName = fileName;
            StatWorkCode = statWorkCode;
            OKUD = okud;
            // Without a period, all four period properties stay null.
            if (period != null)
            {
                // The period type, year and number are stored as their ToString text.
                PeriodNsiPeriodicity = period.PeriodType.ToString();
                PeriodYear = period.Year.ToString();
                PeriodNsiCode = period.PeriodNumber.ToString();
                PeriodName = period.PeriodName;
            }
            CustomParameters = customParameters;
        }

        public string FormatVersion { get; set; }
        public DateTime? DataVersion { get; set; }
        public string DataDescription { get; set; }
        public string StatWorkCode { get; set; }
        public string OKUD { get; set; }
        public string PeriodNsiPeriodicity { get; set; }
        public string PeriodYear { get; set; }
        public string PeriodNsiCode { get; set; }
        public string PeriodName { get; set; }
        public string FileName { get; set; }
        public string CrcAlgorithm { get; set; }
        public DateTime Date { get; set; }
        public string Encoding { get; set; }
        public string Delimeter { get; set; }
        public string CustomParameters { get; set; }

        public IEnumerable<UdefColumn> Columns
        {
            // Returns the live list typed as IEnumerable, so later additions are visible to
            // callers.
            get { return _columns; }
        }

        public IEnumerable<UdefRow> Rows
        {
            get { return _rows; }
        }

        public int RowsCount
        {
            get { return _rows.Count; }
        }

        public void AddColumn(UdefColumn column)
        {
            _columns.Add(column);
        }

        /// <summary>
        /// Добавляет столбец со следующим номером
        /// </summary>
        public UdefColumn AddColumn(columntype type, string kspCode, string uid, string name, UdefDataType dataType)
        {
            // The number is the current count plus one: the third column added gets 3. Columns
            // added through the other overload, with their own numbers, still raise the count.
            var column = new UdefColumn(_columns.Count + 1, kspCode)
                             {
                                 Type = type,
                                 Uid = uid,
                                 Name = name,
                                 DataType = dataType
                             };
            AddColumn(column);
            return column;
        }

        public void AddRow(UdefRow row)
        {
            _rows.Add(row);
        }

        public UdefColumn GetDataColumnByKspCodeOrNull(string kspCode)
        {
            // Returns the first match in add order, or null when none matches; later columns with
            // the same code are not reached.
            return _columns.FirstOrDefault(c => c.KspCode == kspCode);
        }

        /// <summary>
        /// Кодировка файла данных; UTF-8, если в описании она не задана
        /// </summary>
        public Encoding GetEncoding()
        {
            // A null or empty name gives UTF-8; any other name goes to Encoding.GetEncoding, which
            // throws ArgumentException for an unknown name.
            return string.IsNullOrEmpty(Encoding) ? System.Text.Encoding.UTF8 : System.Text.Encoding.GetEncoding(Encoding);
        }

        public static UdefObject ReadDescription(Stream src)
        {
            // Each call uses its own new serializer.
            return new UdefSerializer().ReadDescription(src);
        }

        public static void WriteDescription(UdefObject src, Stream dest)
        {
            new UdefSerializer().WriteDescription(src, dest);
        }
    }
}
