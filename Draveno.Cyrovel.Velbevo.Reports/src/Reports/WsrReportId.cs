/*
 * Reads a report's identifying attributes and title fields from the start of its XML. Each
 * constructor ends in LoadFromXmlReader, which requires a root element named report and parses
 * code and form as required numbers. Year and period are also parsed as numbers, and the
 * AllowEmptyPeriod flag may allow them to be absent. The title items are collected last.
 * TryGetTitleFieldValue returns the raw title values, while GetIdentifier checks a value and
 * returns it zero-padded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Draveno.Cyrovel.Velbevo.Reports.Reports
{
    /// <summary>
    /// Идентификационные данные отчета, прочитанные из заголовка XML
    /// </summary>
    public class WsrReportId
    {
        /// <summary>
        /// Title values by field name. The first item with a given name wins, and a value is null
        /// when its value attribute is missing.
        /// </summary>
        private Dictionary<string, string> _title = new Dictionary<string, string>();

        public WsrReportId(byte[] data, WsrReportIdCheckConditions conditions = WsrReportIdCheckConditions.None)
        {
            // The byte array is read through a MemoryStream that is disposed once loading ends.
            using (MemoryStream stream = new MemoryStream(data))
            {
                LoadFromStream(stream, conditions);
            }
        }

        public WsrReportId(Stream stream, WsrReportIdCheckConditions conditions = WsrReportIdCheckConditions.None)
        {
            LoadFromStream(stream, conditions);
        }

        /// <summary>
        /// The reader is used from its current position and is not disposed here; loading leaves it
        /// advanced past the title items.
        /// </summary>
        public WsrReportId(XmlReader reader, WsrReportIdCheckConditions conditions = WsrReportIdCheckConditions.None)
        {
            LoadFromXmlReader(reader, conditions);
        }

        /// <summary>
        /// Код отчета
        /// </summary>
        public long Code { get; private set; }

        /// <summary>
        /// Формальный код
        /// </summary>
        public string Shifr { get; private set; }

        /// <summary>
        /// Версия
        /// </summary>
        public string Version { get; private set; }

        /// <summary>
        /// Год
        /// </summary>
        public int Year { get; private set; }

        /// <summary>
        /// Номер периода
        /// </summary>
        public int Period { get; private set; }

        /// <summary>
        /// Идентификатор формы
        /// </summary>
        public int Idf { get; private set; }

        /// <summary>
        /// These flags record whether the year and period attributes were present, because Year and
        /// Period are 0 both when absent and when given as 0.
        /// </summary>
        private bool _isFieldYearNotNullOrEmpty { get; set; }

        private bool _isFieldPeriodNotNullOrEmpty { get; set; }

        /// <summary>
        /// Заданы ли год и период
        /// </summary>
        public bool HasPeriod
        {
            // This is false whenever either attribute was missing, which can only happen when
            // AllowEmptyPeriod was passed.
            get { return _isFieldPeriodNotNullOrEmpty && _isFieldYearNotNullOrEmpty; }
        }

        /// <summary>
        /// Нормализованное значение титульного поля с идентификатором
        /// </summary>
        public string GetIdentifier(string titleField)
        {
            if (!_title.ContainsKey(titleField))
                throw new FormatException("В отчете нет титульного поля " + titleField);

            string value = _title[titleField];
            if (string.IsNullOrEmpty(value))
                throw new FormatException("Не задано значение титульного поля " + titleField);

            string identifier;
            // The value must be 1 to 14 digits and comes back zero-padded, so "1234567" returns
            // "01234567".
            if (!Okpo.TryParse(value, out identifier))
                throw new FormatException(string.Format("Некорректное значение титульного поля {0}: '{1}'", titleField, value));

            return identifier;
        }

        /// <summary>
        /// Значение титульного поля
        /// </summary>
        public bool TryGetTitleFieldValue(string titleField, out string identifier)
        {
            // On failure the out value is string.Empty; on success it is the raw value, without
            // normalization.
            identifier = string.Empty;
            if (!_title.ContainsKey(titleField))
                return false;

            string value = _title[titleField];
            if (string.IsNullOrEmpty(value))
                return false;

            identifier = value;
            return true;
        }

        private void LoadFromStream(Stream stream, WsrReportIdCheckConditions conditions = WsrReportIdCheckConditions.None)
        {
            using (XmlReader reader = XmlReader.Create(stream))
            {
                LoadFromXmlReader(reader, conditions);
            }
        }

        private void LoadFromXmlReader(XmlReader reader, WsrReportIdCheckConditions conditions = WsrReportIdCheckConditions.None)
        {
            // MoveToContent skips the XML declaration, comments and whitespace, so the check below
            // sees the root element.
            reader.MoveToContent();
            if (reader.Name != "report")
                throw new FormatException(string.Format("Неизвестный корневой XML-элемент '{0}'", reader.Name));

            // AllowEmptyPeriod is the only flag read. Without it, a missing year or period throws.
            bool allowEmptyPeriod = (conditions & WsrReportIdCheckConditions.AllowEmptyPeriod) != 0;

            string attr = reader.GetAttribute("code");
            if (string.IsNullOrEmpty(attr))
                throw new FormatException("Не задан атрибут code");
            long code;
            if (!long.TryParse(attr, out code))
                throw new FormatException("Некорректное значение атрибута code: " + attr);
            Code = code;

            // Version and shifr are optional and stay null when their attribute is absent.
            Version = reader.GetAttribute("version");
            Shifr = reader.GetAttribute("shifr");

            attr = reader.GetAttribute("form");
            if (string.IsNullOrEmpty(attr))
                throw new FormatException("Не задан атрибут form");
            int idf;
            if (!int.TryParse(attr, out idf))
                throw new FormatException("Некорректное значение атрибута form: " + attr);
            Idf = idf;

            attr = reader.GetAttribute("year");
            int year = 0;
            if (string.IsNullOrEmpty(attr))
            {
                if (!allowEmptyPeriod)
                    throw new FormatException("Не задан атрибут year");
                _isFieldYearNotNullOrEmpty = false;
            }
            else
            {
                _isFieldYearNotNullOrEmpty = true;
                if (!int.TryParse(attr, out year))
                    throw new FormatException("Некорректное значение атрибута year: " + attr);
            }
            Year = year;

            attr = reader.GetAttribute("period");
            int period = 0;
            if (string.IsNullOrEmpty(attr))
            {
                if (!allowEmptyPeriod)
                    throw new FormatException("Не задан атрибут period");
                _isFieldPeriodNotNullOrEmpty = false;
            }
            else
            {
                _isFieldPeriodNotNullOrEmpty = true;
                if (!int.TryParse(attr, out period))
                    throw new FormatException("Некорректное значение атрибута period: " + attr);
            }
            Period = period;

            // ReadToDescendant searches the whole subtree, so title need not be a direct child of
            // report, and item is then looked for only inside title.
            if (!reader.ReadToDescendant("title"))
                throw new FormatException("В отчёте должен быть указан раздел титульных полей");

            if (!reader.ReadToDescendant("item"))
                throw new FormatException("В отчёте должно быть указано хотя бы одно титульное поле");

            do
            {
                string name = reader.GetAttribute("name");
                // Items without a name are skipped, and a repeated name keeps its first value, so
                // Add cannot throw here.
                if (!string.IsNullOrEmpty(name) && !_title.ContainsKey(name))
                    _title.Add(name, reader.GetAttribute("value"));
            } while (reader.ReadToNextSibling("item"));
        }
    }
}
