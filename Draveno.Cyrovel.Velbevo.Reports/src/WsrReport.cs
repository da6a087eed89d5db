/*
 * Loads, edits, checks and saves a filled statistical report: title fields plus sections of rows
 * and cells, optionally bound to a template. The static loaders wrap a file, stream or byte array
 * in an XmlReader and hand it to the XmlReader constructor. That constructor reads the root
 * attributes, derives the period type and number from the period code, checks them, and then
 * builds the title and section lists from the same reader. Saving runs through GetXmlBytes into
 * SaveToXml, FindReportObject resolves text addresses to title items, rows or cells, and Validate
 * combines title, cell, emptiness and template-control checks. The GetCurrentValues and
 * GetPreviousValues methods, along with the range methods, answer the expression runtime through
 * the matrices that GetValues builds from GetSectionRows and GetSectionColumns. The fields
 * _periodType, _periodNumber and _rawPeriod must stay consistent with each other, and the code,
 * form, shifr, year and period setters raise Changed only on a real change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using Draveno.Cyrovel.Velbevo.DalmeVia;
using Draveno.Cyrovel.Velbevo.DalmeVia.Grammars.Runtime;
using Draveno.Cyrovel.Velbevo.DalmeVia.Grammars.Runtime.Types;
using Draveno.Cyrovel.Velbevo.Reports.Formatters;
using Draveno.Cyrovel.Velbevo.Reports.Reports;
using Draveno.Cyrovel.Velbevo.Reports.Reports.Exchange;
using Draveno.Cyrovel.Velbevo.Reports.Templates;
using Draveno.Cyrovel.Velbevo.Reports.Validation.Reports;
using Ude;
using PeriodFormatter = Draveno.Cyrovel.Velbevo.Reports.Formatters.PeriodFormatter;
using RawMatrix = Draveno.Cyrovel.Velbevo.DalmeVia.Grammars.Runtime.Types.RawMatrix<double>;
using ValueList = Draveno.Cyrovel.Velbevo.DalmeVia.Grammars.Runtime.Types.ValueList;

namespace Draveno.Cyrovel.Velbevo.Reports
{
    /// <summary>
    /// Отчет
    /// </summary>
    public class WsrReport : IExternalRuntime
    {
        #region Private fields
        // резервируем имена
        private const string _XML_ELEMENT_NAME = "report";
        /// <summary>
        /// Attribute names on the root element. The XmlReader constructor reads them and SaveToXml
        /// writes them back, so renaming one on only one side would leave saved reports unreadable
        /// by the loader.
        /// </summary>
        private const string _codeAttrib = "code";
        private const string _idfAttrib = "form";
        private const string _shifrAttrib = "shifr";
        private const string _yearAttrib = "year";
        private const string _periodAttrib = "period";
        private const string _versionAttrib = "version";
        private const string _formatVersionAttrib = "format-version";

        // предруппы в адресе объекта отчёта
        private const string _REG_ADDRESS_FIELDID = "fieldid";
        /// <summary>
        /// Group names used to pull pieces out of a match. Each one must equal a named group
        /// written inside the address patterns below, or Groups[...] returns an unsuccessful group
        /// whose Value is empty and Int32.Parse then throws.
        /// </summary>
        private const string _REG_ADDRESS_SECTIONCODE = "sectioncode";
        private const string _REG_ADDRESS_ROWCODE = "rowcode";
        private const string _REG_ADDRESS_COLUMNCODE = "columncode";
        private const string _REG_ADDRESS_ROWSEQNO = "rowseqno";

        // константы для типов адресов 
        private const string _RES_ADDRESS_TITLE_ITEM = @"^(?<fieldid>[A-Za-z0-9_]*)$"; 
        /// <summary>
        /// Address shapes, with section 3, row 10, column 5 and zero-based sequence number 2:
        /// "[3][10][*]" names a row, "[3][10][*][][2]" names the third instance of a multiline row,
        /// "[3][10][5]" names a cell and "[3][10][5][][2]" names a cell in the third instance. A
        /// column code may be any text without ']', so "[3][10][*]" also fits the cell pattern. It
        /// resolves to a row only because FindReportObject tries the row pattern first.
        /// </summary>
        private const string _RES_ADDRESS_ROW = @"^\[(?<sectioncode>[0-9]+)\]\[(?<rowcode>[0-9]+)\]\[\*\]$";
        private const string _RES_ADDRESS_MILTIROW_BY_SEQ_NO = @"^\[(?<sectioncode>[0-9]+)\]\[(?<rowcode>[0-9]+)\]\[\*\]\[\]\[(?<rowseqno>[0-9]+)\]$";
        private const string _RES_ADDRESS_COL = @"^\[(?<sectioncode>[0-9]+)\]\[(?<rowcode>[0-9]+)\]\[(?<columncode>[^\]]+)\]$";
        private const string _RES_ADDRESS_MULTICOL_BY_SEQ_NO = @"^\[(?<sectioncode>[0-9]+)\]\[(?<rowcode>[0-9]+)\]\[(?<columncode>[^\]]+)\]\[\]\[(?<rowseqno>[0-9]+)\]$";

        // регулярные выражения для типов адресов
        internal static readonly Regex _re_titleItemAddress = new Regex(_RES_ADDRESS_TITLE_ITEM, RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// Every pattern is anchored with ^ and $, so a whole address must match and trailing text
        /// makes it fall through to the next pattern. IgnoreCase only affects the letters in a
        /// title field id, because the other groups are digits or brackets.
        /// </summary>
        internal static readonly Regex _re_singleRowAddress = new Regex(_RES_ADDRESS_ROW, RegexOptions.IgnoreCase | RegexOptions.Compiled);
        internal static readonly Regex _re_miltiRowAddress = new Regex(_RES_ADDRESS_MILTIROW_BY_SEQ_NO, RegexOptions.IgnoreCase | RegexOptions.Compiled);
        internal static readonly Regex _re_singleColAddress = new Regex(_RES_ADDRESS_COL, RegexOptions.IgnoreCase | RegexOptions.Compiled);
        internal static readonly Regex _re_miltiColAddress = new Regex(_RES_ADDRESS_MULTICOL_BY_SEQ_NO, RegexOptions.IgnoreCase | RegexOptions.Compiled); 

        /// <summary>
        /// The template is null when a report is loaded without one. Okpo, PeriodType,
        /// CreateFileName and the captions each handle that case differently, either falling back
        /// or throwing.
        /// </summary>
        private readonly WsrtTemplate _template;
        /// <summary>
        /// Read from the required "code" attribute, or copied from the template by the constructors
        /// that take one.
        /// </summary>
        private long _code;
        private int _idf;
        private string _shifr;
        private int _year;
        /// <summary>
        /// This is null when the file's period code is not in the TTNN form and no template was
        /// given. The PeriodType getter then falls back to the template or throws, and arithmetic
        /// uses GetValueOrDefault, which treats it as 0.
        /// </summary>
        private WsrtPeriodType? _periodType;
        /// <summary>
        /// The period number within the period type. A value of 0 means unknown, and SaveToXml
        /// refuses to write a report in that state.
        /// </summary>
        private int _periodNumber;
        /// <summary>
        /// When this is set to a non-empty value, StatekPeriodNumber returns it as is, ahead of any
        /// value derived from the period fields.
        /// </summary>
        private string _statekPeriodNumber;
        /// <summary>
        /// The period code exactly as read from the file: either TTNN, such as 402, or an
        /// old-format number, or 0 when the attribute is missing or not an integer. The
        /// PeriodNumber setter and the template-based constructors rebuild it in TTNN form.
        /// </summary>
        private int _rawPeriod;
        private readonly List<WsrReportValidationError> _initializationErrors = new List<WsrReportValidationError>();

        private string _version;

        private readonly WsrTitleItemList _titleItems;

        private readonly WsrSectionList _sections;

        /// <summary>
        /// Only the XmlReader constructor can set this to false. When it is false, neither the
        /// load-time period checks nor the PeriodNumber setter validate the number.
        /// </summary>
        private readonly bool _checkPeriod = true;

        #endregion

        #region Public static members

        /// <summary>
        /// Загружает отчет из файла.
        /// </summary>
        public static WsrReport LoadFromFile(string filename, WsrtTemplate template, bool checkPeriod)
        {
            // The reader is disposed as soon as the constructor returns, so the constructor must
            // consume the title and all sections before that point. Nothing can be read lazily
            // from it later.
            using (XmlReader reader = XmlReader.Create(filename))
            {
                return new WsrReport(reader, template, checkPeriod);
            }
        }

        /// <summary>
        /// Загружает отчет из потока.
        /// </summary>
        public static WsrReport LoadFromStream(Stream stream, WsrtTemplate template, bool checkPeriod, bool ignoreStructureErrors = false)
        {
            // Disposing the reader here leaves the caller's stream open, because XmlReader.Create
            // does not close an input stream by default. The caller still owns the stream.
            using (XmlReader reader = XmlReader.Create(stream))
            {
                return new WsrReport(reader, template, checkPeriod, ignoreStructureErrors);
            }
        }

        /// <summary>
        /// Загружает отчет из массива байт.
        /// </summary>
        public static WsrReport LoadFromBytes(byte[] bytes, WsrtTemplate template, bool checkPeriod, bool ignoreStructureErrors = false)
        {
            // Returns null instead of throwing when there is nothing to load, so callers must
            // check the result for null.
            if (bytes == null || bytes.Length == 0)
            {
                return null;
            }

            // The first attempt parses the bytes unchanged. Only an XmlException starts the second
            // attempt, which parses the bytes after IllegalSymbolCleaner has processed them. Any
            // exception from that second attempt, or any other exception type from the first,
            // reaches the caller.
            try
            {
                using (Stream stream = new MemoryStream(bytes))
                {
                    return LoadFromStream(stream, template, checkPeriod, ignoreStructureErrors);
                }
            }
            catch (XmlException)
            {
                // NOTE Не каждый ЭВФ можно корректно сконвертировать в xml с кодировкой windows-1251
                // удаляем их
                bytes = IllegalSymbolCleaner.ClearIllegalSymbolFromBytes(bytes);
                using (Stream stream = new MemoryStream(bytes))
                {
                    return LoadFromStream(stream, template, checkPeriod, ignoreStructureErrors);
                }
            }
        }

        /// <summary>
        /// Works like LoadFromBytes, except that the encoding is detected from the bytes and
        /// checked with IsValidCharters before parsing. The detected encoding is passed to the
        /// constructor, so it becomes the report's Encoding property instead of the one declared in
        /// the XML.
        /// </summary>
        public static WsrReport LoadFromBytesWithUndefinedEncoding(byte[] bytes, WsrtTemplate template, bool checkPeriod, bool ignoreStructureErrors = false)
        {
            if (bytes == null || bytes.Length == 0)
            {
                return null;
            }

            try
            {
                // The reader is created before the encoding is detected. IsValidCharters rewinds
                // the stream to read it and then puts the position back, so the stream is where it
                // was before the check when the constructor starts reading.
                using (Stream stream = new MemoryStream(bytes))
                using (XmlReader reader = XmlReader.Create(stream))
                {
                    // Если недефайнутая кодировка, читаем название кодировки из заголовка файла (t он первый) и читаем с указанной кодировкой
                    var encoding = EncodingHelper.GetEncodingFromStream(stream);
                    if (IsValidCharters(stream, encoding))
                    {
                        return new WsrReport(reader, template, checkPeriod, ignoreStructureErrors, encoding);
                    }
                    else
                    {
                        // An ApplicationException is not an XmlException, so the catch below does
                        // not handle it. Rejected characters therefore never lead to the
                        // cleaned-bytes retry.
                        throw new ApplicationException(String.Format("Отчет содержит ошибочные символы для кодировки {0}", encoding.EncodingName));
                    }
                }
            }
            catch (XmlException)
            {
                // NOTE Не каждый ЭВФ можно корректно сконвертировать в xml с кодировкой windows-1251
                // удаляем их
                bytes = IllegalSymbolCleaner.ClearIllegalSymbolFromBytes(bytes);
                // This is the retry on cleaned bytes, using the same detection and check. Any
                // exception thrown here, including a second XmlException, reaches the caller.
                using (Stream stream = new MemoryStream(bytes))
                using (XmlReader reader = XmlReader.Create(stream))
                {
                    // Если недефайнутая кодировка, читаем название кодировки из заголовка файла (t он первый) и читаем с указанной кодировкой
                    var encoding = EncodingHelper.GetEncodingFromStream(stream);
                    if (IsValidCharters(stream, encoding))
                    {
                        return new WsrReport(reader, template, checkPeriod, ignoreStructureErrors, encoding);
                    }
                    else
                    {
                        throw new ApplicationException(String.Format("Отчет содержит ошибочные символы для кодировки {0}", encoding.EncodingName));
                    }
                }
            }
        }

        /// <summary>
        /// Decides whether the text decoded with the given encoding looks right by matching
        /// value="..." attributes in the raw content. It returns true at once if any value consists
        /// only of Cyrillic letters, whitespace and hyphens. Otherwise it returns true only when
        /// the count of Basic-Latin/digit/space values minus the count of values containing '?'
        /// equals the count of all non-empty values. With no value attributes the result is 0 − 0 =
        /// 0, which is true. With five Latin-only values, one of which contains '?', it is 5 − 1 =
        /// 4 against 5, which is false.
        /// </summary>
        public static bool IsValidCharters(Stream stream, Encoding encoding)
        {
            // проходим по всем ячейкам ЭВФ и проверяем их валидность
            var position = stream.Position;
            // The stream is rewound so the whole content is read, and the saved position is
            // restored afterwards, so a reader already created on the same stream is not moved by
            // this check. The StreamReader is deliberately left undisposed, because disposing it
            // would close the shared stream.
            stream.Position = 0;
            var content = new StreamReader(stream, encoding).ReadToEnd();
            stream.Position = position;
            var validCellCharters = new Regex(@".value\s?=\s?""[\p{IsCyrillic}\s-]+?"".", RegexOptions.Compiled);
            var cyrillicText = new Regex(@"(value\s*=\s*""[\p{IsBasicLatin}\d\s]+?"")", RegexOptions.Compiled);
            var hasSpecChars = new Regex(@"(value\s*=\s*"".*?[?]+?.*?"")", RegexOptions.Compiled);
            var allText = new Regex(@"(value\s*=\s*"".+?"")", RegexOptions.Compiled);
            if (validCellCharters.IsMatch(content))
            {
                return true;
            }

            var cyrillicTextMatches = cyrillicText.Matches(content);
            var hasSpecCharsMatches = hasSpecChars.Matches(content);
            var allTextMatches = allText.Matches(content);

            if (cyrillicTextMatches.Count - hasSpecCharsMatches.Count == allTextMatches.Count)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Проверка правильности периода
        /// </summary>
        public static bool IsValidPeriod(int rawPeriod)
        {
            // A valid code has the form TTNN, where TT is a defined WsrtPeriodType value and NN
            // runs from 1 to TT. For example, 402 splits into number 2 and type 4, and is valid
            // when 4 is a defined type. 400 fails because the number is 0, and 405 fails because 5
            // is greater than 4. Old-format codes such as 3 fail the range test, which is how
            // callers tell the two formats apart.
            if (rawPeriod < 100 || rawPeriod > 9999)
            {
                return false;
            }
            int periodNumber = rawPeriod % 100;
            int periodType = (rawPeriod - periodNumber) / 100;
            if (periodNumber <= 0 || periodType < periodNumber)
            {
                return false;
            }
            return Enum.IsDefined(typeof(WsrtPeriodType), periodType);
        }

        /// <summary>
        /// Корректирует код периода из нового формата к старому.
        /// </summary>
        /// <param name="period"></param>
        /// <returns></returns>
        public int GetRawPeriod(int period)
        {
            // Keeps only the period number of a valid TTNN code, so 402 gives 2. Any value that
            // fails IsValidPeriod, such as an old-format 3, is returned unchanged.
            if (IsValidPeriod(period))
            {
                return period % 100;
            }
            return period;
        }

        /// <summary>
        /// Проверка правильности года
        /// </summary>
        public static bool IsValidYear(int year)
        {
            // The accepted range is 1 to 9999 inclusive. The year 0, which the XmlReader
            // constructor stores when the year attribute is missing or not a number, fails.
            if (year <= 0 || year > 9999)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// GetCurrentValues reads this for cross-period runs, and GetPreviousValues reads values
        /// from it. GetPreviousValues also clears this report's own PreviousReport link, so the
        /// chain never goes deeper than one level.
        /// </summary>
        public WsrReport PreviousReport { get; set; }

        /// <summary>
        /// Последняя использованная при сохранении или загрузке формы в ЭВФ кодировка
        /// </summary>
        public Encoding Encoding { get; private set; }

        /// <summary>
        /// Временный идентификатор шаблона объекта в БД ЭВФ Менеджера.
        /// </summary>
        public int TemplateId
        {
            // Returns 0 instead of throwing when the report has no template.
            get { return _template != null ? _template.Id : 0; }
        }

        /// <summary>
        /// Returns Guid.Empty when the report has no template.
        /// </summary>
        public Guid TemplateGuid
        {
            get { return _template != null ? _template.Guid : Guid.Empty; }
        }

        /// <summary>
        /// Шаблон заполняемого отчета.
        /// </summary>
        public WsrtTemplate Template
        {
            get { return _template; }
        }

        /// <summary>
        /// Код формы
        /// </summary>
        public long Code
        {
            get { return _code; }
            // As with Idf, Shifr and Year, Changed is raised only when the new value differs from
            // the old one, so assigning the same value twice notifies once. The Version setter
            // never raises Changed.
            set
            {
                if (_code != value)
                {
                    _code = value;
                    onChanged();
                }
            }
        }

        /// <summary>
        /// IDF
        /// </summary>
        public int Idf
        {
            get { return _idf; }
            set
            {
                if (_idf != value)
                {
                    _idf = value;
                    onChanged();
                }
            }
        }

        /// <summary>
        /// Шифр.
        /// </summary>
        public string Shifr
        {
            get { return _shifr; }
            set
            {
                if (_shifr != value)
                {
                    _shifr = value;
                    onChanged();
                }
            }
        }

        /// <summary>
        /// Название версии утвержденного шаблона формы
        /// </summary>
        public string Version
        {
            get { return _version; }
            set { _version = value; }
        }

        /// <summary>
        /// Год
        /// </summary>
        public int Year
        {
            get { return _year; }
            set
            {
                if (_year != value)
                {
                    _year = value;
                    onChanged();
                }
            }
        }

        /// <summary>
        /// Код периода
        /// </summary>
        public WsrtPeriodType PeriodType
        {
            // When the file gave no usable period type, the template's type is used without being
            // stored, so it changes if the template's type changes. With neither a stored type nor
            // a template, reading this throws, and FullCaption passes that failure on.
            get
            {
                if (!_periodType.HasValue)
                {
                    if (_template != null)
                    {
                        return _template.PeriodType;
                    }
                    throw new InvalidOperationException(
                        "Отчёт загружен из файла в старом формате, в котором отсутствует код отчётного периода. " +
                        "Помимо этого при загрузке отчёта не был указан шаблон. " +
                        "Поэтому невозможно получить информацию о коде периодичности.");
                }
                return _periodType.Value;
            }
            // Setting the type leaves _periodNumber and _rawPeriod untouched. Period follows the
            // new type at once, but RawPeriod, and through it the file name code, keeps the old
            // TTNN value until PeriodNumber is set to a different number.
            set
            {
                if (_periodType == value)
                {
                    return;
                }
                _periodType = value;
                onChanged();
            }
        }

        /// <summary>
        /// Номер отчётного периода в формате, определённом методологией статистического учёта.
        /// </summary>
        public string StatekPeriodNumber
        {
            // Resolved in this order: an explicitly set string, then the raw code as is when it is
            // not TTNN (an old-format 3 gives "3"), then the template's DeRecodePeriod of the
            // number, then the bare number. For example, a raw code of 402 with no template gives
            // "2".
            get
            {
                if (!string.IsNullOrEmpty(_statekPeriodNumber))
                {
                    return _statekPeriodNumber;
                }
                if (!IsValidPeriod(_rawPeriod))
                {
                    return _rawPeriod.ToString(CultureInfo.InvariantCulture);
                }
                if (Template != null)
                {
                    return Template.DeRecodePeriod(_periodNumber);
                }
                return _periodNumber.ToString(CultureInfo.InvariantCulture);
            }
            set { _statekPeriodNumber = value; }
        }

        /// <summary>
        /// Номер подпериода
        /// </summary>
        public int PeriodNumber
        {
            get
            {
                return _periodNumber;
            }
            // Validation runs against the current period type, so the type must be right before
            // the number is set. With checkPeriod false, any number is stored, including 0 or a
            // negative one. Period then returns that number itself, fails IsValidPeriod, and
            // _rawPeriod keeps its old value.
            set
            {
                if (_periodNumber == value)
                {
                    return;
                }
                if (_checkPeriod)
                {
                    ValidatePeriodNumberOrThrow(value);
                }
                _periodNumber = value;
                // A valid period replaces the raw one, so the file name and the other uses of the
                // period code follow the number set here.
                if (IsValidPeriod(Period))
                {
                    _rawPeriod = Period;
                }
                onChanged();
            }
        }

        /// <summary>
        /// Период отчёта
        /// </summary>
        public int Period
        {
            // Combines type and number into TTNN: type value 4 with number 2 gives 402. A number
            // of 0 or below is returned as is, so an unknown period yields 0. A missing type
            // counts as 0, so number 2 alone gives 2.
            get
            {
                if (_periodNumber <= 0)
                {
                    return _periodNumber;
                }
                return (int)_periodType.GetValueOrDefault() * 100 + _periodNumber;
            }
        }

        /// <summary>
        /// This is the code that CreateFileName and GetPeriodYearAndCode use when it is valid TTNN.
        /// Unlike Period, it can still hold an old-format value read from the file.
        /// </summary>
        public int RawPeriod
        {
            get { return _rawPeriod; }
        }

        /// <summary>Версия формата отчёта в таком виде, в котором она была в xml-файле.
        /// Отчёт может не иметь версии формата, если загружен из старого формата.</summary>
        public string FormatVersion { get; set; }

        /// <summary>
        /// Титульные поля отчета
        /// </summary>
        public WsrTitleItemList TitleItems
        {
            get { return _titleItems; }
        }


        /// <summary>
        /// Разделы отчета
        /// </summary>
        public WsrSectionList Sections
        {
            get { return _sections; }
        }

        public List<WsrReportValidationError> InitializationErrors
        {
            get { return _initializationErrors; }
        }

        #endregion

        #region Public property setters

        /// <summary>
        /// Reads and writes the title item whose name is the template's Object setting, passing the
        /// value through Okpo.Normalize in both directions. It throws InvalidOperationException
        /// without a template and ApplicationException when that title item is missing. The setter
        /// does not apply the trimming that SetTitleValue does.
        /// </summary>
        public string Okpo
        {
            get
            {
                if (Template == null)
                {
                    throw new InvalidOperationException("Операция доступна только при наличии шаблона");
                }
                var okpoItem = TitleItems.GetByName(Template.Object);
                if (okpoItem == null)
                {
                    throw new ApplicationException(String.Format("В отчёте отсутствует элемент титульного листа с идентификатором {0}", Template.Object));
                }
                return Draveno.Cyrovel.Velbevo.Reports.Reports.Okpo.Normalize(okpoItem.Value);
            }
            set
            {
                if (Template == null)
                {
                    throw new InvalidOperationException("Операция доступна только при наличии шаблона");
                }
                var okpoItem = TitleItems.GetByName(Template.Object);
                if (okpoItem == null)
                {
                    throw new ApplicationException(String.Format("В отчёте отсутствует элемент титульного листа с идентификатором {0}", Template.Object));
                }
                okpoItem.Value = Draveno.Cyrovel.Velbevo.Reports.Reports.Okpo.Normalize(value);
            }
        }

        #endregion

        #region Public readonly properties

        /// <summary>
        /// Наименование формы с окудом.
        /// </summary>
        public string FormCaption
        {
            // Without a template the caption holds only the numeric form code after "форма #".
            // With a template it is the template's Okud and Name separated by a comma.
            get
            {
                return _template == null ?
                    String.Format("форма #{0}", _code) : String.Format("{0}, {1}", Template.Okud, Template.Name);
            }
        }

        /// <summary>
        /// Полное наименование формы
        /// </summary>
        public string FullCaption
        {
            // Without a template the OKPO part is left out instead of failing. With a template,
            // any failure reading Okpo is wrapped in an ApplicationException that keeps the
            // original as its inner exception.
            get
            {
                string okpo = null;
                if (_template != null)
                {
                    try
                    {
                        okpo = Okpo;
                    }
                    catch (Exception e)
                    {
                        throw new ApplicationException("Не удалось получить ОКПО организации", e);
                    }
                }

                var captionBuilder = new StringBuilder();
                if (!String.IsNullOrEmpty(okpo))
                {
                    captionBuilder.AppendFormat("{0} ", okpo);
                }
                // The period part is added only for a non-annual type with a known number, and the
                // text comes from PeriodFormatter. The result reads "OKPO period year -
                // FormCaption", with each of the first two parts dropped when absent.
                if (_periodType != WsrtPeriodType.Annual && _periodNumber > 0)
                {
                    captionBuilder.AppendFormat("{0} ", PeriodFormatter.GetPeriodForCaption(PeriodType, _periodNumber));
                }
                captionBuilder.AppendFormat("{0} - {1}", _year, FormCaption);
                return captionBuilder.ToString();
            }
        }

        #endregion

        #region Членство

        /// <summary>
        /// Устанавливает титульное значение с заданным именем.
        /// </summary>
        public void SetTitleValue(string name, string value)
        {
            // A null name throws, but a name with no matching title item is silently ignored. The
            // value is trimmed, and a value that is empty or only whitespace is stored as null, so
            // blank input clears the field.
            if (name == null)
            {
                throw new ArgumentNullException("name", "Не передано имя титульного поля");
            }

            var item = _titleItems.GetByName(name);
            if (item == null)
            {
                return;
            }
            if (value != null)
            {
                value = value.Trim();
                if (value.Length == 0)
                {
                    value = null;
                }
            }
            item.Value = value;
        }

        /// <summary>
        /// Получает титульное значение с заданным именем.
        /// </summary>
        public string GetTitleValue(string name)
        {
            // Returns null both for an unknown name and for a field with no value, so callers
            // cannot tell the two cases apart.
            if (name == null)
            {
                throw new ArgumentNullException("name", "Не передано имя титульного поля");
            }
            var item = _titleItems.GetByName(name);
            return item != null ? item.Value : null;
        }


        /// <summary>
        /// Every multiline row is removed first, so multiline content afterwards holds only what
        /// the changes document addresses. FindReportObject runs with row creation on and recreates
        /// the rows as their cell ids are met. Single-line rows keep their old values unless an id
        /// overwrites them. Ids that resolve to null or to a non-WsrValueContainer are skipped. A
        /// malformed id throws ArgumentException midway, after the multiline rows have already been
        /// removed.
        /// </summary>
        public void ApplyChanges(XmlDocument changes)
        {
            foreach (var section in Sections)
            {
                section.Rows.RemoveAllMultiline(); // удаляет всё из разделов кроме однострочных
            }

            var nodes = changes.SelectNodes("/values/val");
            if (nodes != null)
            {
                foreach (XmlElement node in nodes)
                {
                    var id = node.GetAttribute("id");
                    if (!String.IsNullOrEmpty(id))
                    {
                        var cont = FindReportObject(id) as WsrValueContainer;
                        if (cont != null)
                        {
                            cont.Value = node.InnerText;
                        }
                    }
                }
            }
        }

        #endregion

        #region Событие изменения

        /// <summary>
        /// Raised through onChanged by the header setters and by NotifyValueChanged. The sender is
        /// always the report itself.
        /// </summary>
        public event EventHandler Changed;

        /// <summary>
        /// Raised only through NotifyValueChanged, with the sender and arguments that were passed
        /// to it, which are not necessarily the report.
        /// </summary>
        public event ValueChangedEventHandler ValueChanged;

        /// <summary>
        /// Serializes through GetXmlBytes and parses the bytes back into a new document. It has the
        /// same preconditions as SaveToXml, and title-only output when the sections are empty.
        /// </summary>
        public XmlDocument GetXmlDocument(bool oldPeriodFormat, bool addEmptyMultilines)
        {
            using (var mem = new MemoryStream(GetXmlBytes(oldPeriodFormat, addEmptyMultilines)))
            {
                var result = new XmlDocument();
                result.Load(mem);
                return result;
            }
        }

        #endregion

        #region Write method

        /// <summary>
        /// Сохраняет отчет в XML
        /// </summary>
        /// <param name="oldPeriodFormat">использовать старый формат для указания номера периода</param>
        /// <param name="addEmptyMultilines">добавлять в xml пустые множественные строки</param>
        private byte[] SaveToXml(bool oldPeriodFormat, bool addEmptyMultilines, bool onlyTitle)
        {
            // A report built from a template alone has year 0 and period number 0, so it cannot be
            // saved until both are set. A negative number passes this check, and with the old
            // period format nothing below rejects it either.
            if (_year == 0 || _periodNumber == 0)
            {
                throw new InvalidOperationException("Нельзя сохранить отчёт с незаданным годом или периодом");
            }

            if (_titleItems == null || _titleItems.Count == 0)
            {
                throw new InvalidOperationException("Отчёт не может быть сохранен, так как не содержит титульных полей");
            }

            using (var stream = new MemoryStream())
            {
                // Output always uses the template's default encoding, whatever encoding the report
                // was loaded with.
                var settings = new XmlWriterSettings
                {
                    OmitXmlDeclaration = false,
                    Encoding = WsrtTemplate.DefaultEncoding
                };

                using (var writer = XmlWriter.Create(stream, settings))
                {
                    writer.WriteStartElement(_XML_ELEMENT_NAME);

                    writer.WriteAttributeString(_codeAttrib, Code.ToString());
                    writer.WriteAttributeString(_idfAttrib, Idf.ToString());
                    writer.WriteAttributeString(_shifrAttrib, Shifr);
                    writer.WriteAttributeString(_yearAttrib, Year.ToString());
                    // The new format needs a number between 1 and the type's size, so it is
                    // validated here even when checkPeriod was false at load time. The old format
                    // writes the StatekPeriodNumber string without that check. For example, type
                    // value 4 with number 2 is written as "0402", and a missing type with number 2
                    // is written as "0002".
                    if (!oldPeriodFormat)
                    {
                        ValidatePeriodNumberOrThrow(_periodNumber);
                    }
                    writer.WriteAttributeString(_periodAttrib, oldPeriodFormat ? StatekPeriodNumber : string.Format("{0:00}{1:00}", (int)_periodType.GetValueOrDefault(), _periodNumber));
                    if (!String.IsNullOrEmpty(Version))
                    {
                        writer.WriteAttributeString(_versionAttrib, Version);
                    }
                    if (!String.IsNullOrEmpty(FormatVersion) || Template != null)
                    {
                        // A format version is written when the report has one or when a template
                        // is present. It is taken from the report first, then from the template.
                        // The DefaultFormatVersion fallback is never reached here, since the check
                        // above needs one of them.
                        writer.WriteAttributeString(_formatVersionAttrib, !String.IsNullOrEmpty(FormatVersion) ? FormatVersion : Template != null ? Template.FormatVersion : WsrtTemplate.DefaultFormatVersion);
                    }
                    // Title items always come before sections, and when onlyTitle is set the
                    // sections are left out entirely, so the reloaded report has no section data.
                    _titleItems.SaveToXml(writer);
                    if (!onlyTitle)
                    {
                        _sections.SaveToXml(writer, addEmptyMultilines);
                    }
                    writer.WriteEndElement();
                    writer.Flush();
                }
                // Called after the writer's using block has closed, so the end tag and the flushed
                // buffer are already in the stream.
                return stream.ToArray();
            }
        }
        #endregion

        #region Объекты отчета

        /// <summary>
        /// Находит объект отчёта по адресу.
        /// </summary>
        public object FindReportObject(string address)
        {
            // This overload creates missing multiline rows, so looking up a cell in an instance
            // that does not exist yet changes the report.
            return FindReportObject(address, true);
        }

        /// <summary>
        /// Находит объект отчёта по адресу, при этом создавая недостающие множественные строки.
        /// </summary>
        /// <param name="address">Адрес объекта.</param>
        /// <param name="createIfMiltilineNotFound">Создавать недостающие строки.</param>
        public object FindReportObject(string address, bool createIfMiltilineNotFound)
        {
            // Unlike the title-field case, an address that fits none of the five patterns throws
            // instead of returning null. A section or row code too long for Int32 makes
            // Int32.Parse throw OverflowException.
            if (String.IsNullOrEmpty(address))
            {
                throw new ArgumentNullException("address", "Не передан обязательный адрес искомого объекта");
            }

            var match = _re_titleItemAddress.Match(address);     // поле титульного листа
            if (match.Success)
            {
                // A bare identifier is matched only as a title field name, and an unknown name
                // gives null.
                return TitleItems.GetByName(match.Groups[_REG_ADDRESS_FIELDID].Value);
            }

            // For a multiline row this returns its first instance. Because the row pattern is
            // tested before the cell pattern, "[3][10][*]" resolves here and never as a cell with
            // column code "*".
            match = _re_singleRowAddress.Match(address);         // строка одностатковой таблицы или множественной строки
            if (match.Success)
            {
                var section = Sections.GetByCode(Int32.Parse(match.Groups[_REG_ADDRESS_SECTIONCODE].Value));
                if (section == null)
                {
                    return null;
                }
                var rows = section.Rows.GetByCode(Int32.Parse(match.Groups[_REG_ADDRESS_ROWCODE].Value));
                if (rows == null || rows.Length == 0)
                {
                    return null;
                }
                return rows[0];
            }

            // The sequence number is a zero-based index into the rows with that code, so
            // "[3][10][*][][0]" is the same row that "[3][10][*]" returns. This pattern never
            // creates rows: an index past the end gives null.
            match = _re_miltiRowAddress.Match(address);           // строка множественной таблицы по порядковому номеру
            if (match.Success)
            {
                var section = Sections.GetByCode(Int32.Parse(match.Groups[_REG_ADDRESS_SECTIONCODE].Value));
                if (section == null)
                {
                    return null;
                }
                var rows = section.Rows.GetByCode(Int32.Parse(match.Groups[_REG_ADDRESS_ROWCODE].Value));
                var numRow = Int32.Parse(match.Groups[_REG_ADDRESS_ROWSEQNO].Value);
                if (rows == null || rows.Length <= numRow)
                {
                    return null;
                }
                return rows[numRow];
            }

            // The cell is always taken from the first row with that code, so for multiline rows
            // this addresses only the first instance.
            match = _re_singleColAddress.Match(address);         // ячейка строки одностатковой таблицы или множественной строки
            if (match.Success)
            {
                var section = Sections.GetByCode(Int32.Parse(match.Groups[_REG_ADDRESS_SECTIONCODE].Value));
                if (section == null)
                {
                    return null;
                }

                var rows = section.Rows.GetByCode(Int32.Parse(match.Groups[_REG_ADDRESS_ROWCODE].Value));
                if (rows == null || rows.Length == 0)
                {
                    return null;
                }
                return rows[0].Cols.GetByCode(match.Groups[_REG_ADDRESS_COLUMNCODE].Value);
            }

            // When the instance is missing and creation is allowed, rows are appended until the
            // index exists. i runs from numRow − rows.Length down to 0, so numRow − rows.Length +
            // 1 rows are added: with 1 existing row and index 3, three rows are added. Asking for
            // a row that the template marks as anything other than MultipleInput throws
            // ArgumentException.
            match = _re_miltiColAddress.Match(address);           // ячейка строки множественной таблицы по порядковому номеру
            if (match.Success)
            {
                var section = Sections.GetByCode(Int32.Parse(match.Groups[_REG_ADDRESS_SECTIONCODE].Value));
                if (section == null)
                {
                    return null;
                }

                var rowCode = Int32.Parse(match.Groups[_REG_ADDRESS_ROWCODE].Value);
                WsrSectionRow[] rows = section.Rows.GetByCode(rowCode);
                var numRow = Int32.Parse(match.Groups[_REG_ADDRESS_ROWSEQNO].Value);
                WsrSectionRow row = null;
                if (rows != null && rows.Length > numRow)
                {
                    row = rows[numRow];
                }
                else
                {
                    if (!createIfMiltilineNotFound)
                    {
                        return null;
                    }
                    // если адресом запрашивается ячейка множественной строки, 
                    // такой строки может и не быть, - значит её нужно добавить
                    WsrtSectionRow tsecRow = section.TemplateSection.Rows.GetByCode(rowCode);
                    if (tsecRow.RowType != WsrtSectionRowType.MultipleInput)
                    {
                        throw new ArgumentException("Не множественная строка запрошена как множественная");
                    }
                    for (int i = numRow - rows.Length; i >= 0; i--)
                    {
                        row = section.AddRow(tsecRow);
                    }
                }
                return row.Cols.GetByCode(match.Groups[_REG_ADDRESS_COLUMNCODE].Value);
            }

            throw new ArgumentException("Неверный формат адреса объекта отчёта-ЭВФ");
        }

        /// <summary>
        /// When onlyTitle is not given, a report whose sections are empty is saved with its title
        /// only.
        /// </summary>
        public byte[] GetXmlBytes(bool oldPeriodFormat, bool addEmptyMultilines, bool? onlyTitle = null)
        {
            return SaveToXml(oldPeriodFormat, addEmptyMultilines, onlyTitle ?? Sections.IsEmpty);
        }

        /// <summary>
        /// Проводит проверку формо-логического контроля титульного листа отчёта.
        /// </summary>
        /// <returns>
        /// Результат проверки отчёта по правилам формо-логического контроля.
        /// </returns>
        public ReportValidationResult ValidateTitle()
        {
            // Uses the report's own template, which must be set, because the settings and version
            // are read from it.
            return ValidateTitle(Template);
        }

        /// <summary>
        /// Проводит проверку формо-логического контроля титульного листа отчёта.
        /// </summary>
        /// <returns>
        /// Результат проверки отчёта по правилам формо-логического контроля.
        /// </returns>
        public ReportValidationResult ValidateTitle(WsrtTemplate template)
        {
            // Each title item's Validate returns null when the item is valid, or a message. Each
            // message becomes an error named by the item's FriendlyName, with the remaining text
            // fields left empty.
            var result = new ReportValidationResult(template.Settings.Validation, template.Version);

            foreach (WsrTitleItem value in TitleItems)
            {
                var validationResult = value.Validate();
                if (validationResult != null)
                {
                    result.AddValidationError(new ReportValidationError(value.FriendlyName, true, validationResult, 
                        String.Empty, String.Empty, String.Empty, true));
                }
            }

            return result;
        }

        /// <summary>
        /// Проводит проверку отчёта.
        /// </summary>
        /// <returns>
        /// Результат проверки отчёта.
        /// </returns>
        public ReportValidationResult Validate()
        {
            // Checks the report against its own template, with template controls enabled.
            return Validate(Template);
        }

        /// <summary>
        /// Проводит проверку отчёта.
        /// </summary>
        /// <param name="template">Шаблон, по которому осуществляется проверка отчёта.</param>
        /// <returns>
        /// Результат проверки отчёта.
        /// </returns>
        public ReportValidationResult Validate(WsrtTemplate template)
        {
            // Checks against the given template, with template controls enabled.
            return Validate(template, false);
        }

        /// <summary>
        /// Проводит проверку отчёта.
        /// </summary>
        /// <param name="skipControls">Признак пропуска проверки отчёта по формо-логическим контролям</param>
        /// <returns>
        /// Результат проверки отчёта.
        /// </returns>
        public ReportValidationResult Validate(bool skipControls)
        {
            // Checks against the report's own template, with the given choice about template
            // controls.
            return Validate(Template, skipControls);
        }
        /// <summary>
        /// Проводит проверку отчёта.
        /// </summary>
        /// <param name="template">Шаблон, по которому осуществляется проверка отчёта.</param>
        /// <param name="skipControls">Признак пропуска проверки отчёта по формо-логическим контролям</param>
        /// <returns>
        /// Результат проверки отчёта.
        /// </returns>
        public ReportValidationResult Validate(WsrtTemplate template, bool skipControls)
        {
            // The steps are title checks, duplicate multiline rows, input cells, the emptiness
            // rule and then the template's controls. Controls run only when not skipped by the
            // argument or by the template's Validation setting.
            var result = new ReportValidationResult(template.Settings.Validation, template.Version);

            // Валидация титульного листа
            ReportValidationResult titleResult = ValidateTitle(template);
            result.AddRange(titleResult);
            bool hasValues = false;

            // Валидация разделов
            var rows = new Hashtable();
            foreach (var section in Sections)
            {
                // The duplicate-key table is cleared for each section, so rows with the same
                // FullCode in different sections are not reported as duplicates.
                rows.Clear();
                foreach (List<WsrSectionRow> rowsByCode in section.Rows)
                {
                    foreach (var row in rowsByCode)
                    {
                        // если это множественная строка, то отчёт может быть пустым, и проверки в строке пропускаем
                        // если множественная строка заполнена, то пропускаем пустые ячейки
                        // если множественная строка заполнена, а это невозможно без активности, то это неактивная строка и надо её пропустить
                        if (row.IsMultiline && row.IsEmpty)
                        {
                            continue;
                        }
                        // проверяем, нет ли дубликатов в множественной строке
                        if (row.IsMultiline)
                        {
                            // Two filled instances of a multiline row with the same FullCode (row
                            // code plus specifics) produce one error per extra instance. The first
                            // one met is kept as the reference.
                            if (rows.ContainsKey(row.FullCode))
                            {
                                result.AddValidationError(new ReportValidationError(
                                               String.Empty, true,
                                               String.Format("Строка с такими идентифицирующими признаками ({0}) уже есть в отчёте", row.FullCode),
                                               String.Empty,
                                               String.Empty,
                                               row.FriendlyAddress,
                                               true)
                                           {
                                               Section = section.Code,
                                               Row = row.Code,
                                               Specifics = row.GetSpecificsData()
                                           });

                            }
                            else
                            {
                                rows.Add(row.FullCode, null);
                            }
                        }
                        // Only cells whose code the template row reports as an input column for
                        // this report are checked. ToDictionary needs those codes to be distinct,
                        // and a repeated code throws ArgumentException.
                        Dictionary<string, string> inputColumnCodes = row.TemplateRow.GetInputColumnsCodes(this).ToDictionary(a=>a, a=>a);
                        foreach (var col in row.Cols)
                        {
                            if (inputColumnCodes.ContainsKey(col.Code))
                            {
                                // Read-only cells are never validated. A cell with no template
                                // cell is validated but never counts toward hasValues, so a report
                                // whose only filled cells lack template cells is treated as empty.
                                if ((col.TemplateCell == null) || (col.TemplateCell.InputType != WsrtInputType.ReadOnly))
                                {
                                    string cellResult = col.Validate();
                                    if (col.TemplateCell != null && col.TemplateCell.InputType != WsrtInputType.ReadOnly && !string.IsNullOrEmpty(col.Value))
                                    {
                                        hasValues = true;
                                    }
                                    if (cellResult != null)
                                    {
                                        result.AddValidationError(new ReportValidationError(
                                                string.Empty, true,
                                                cellResult,
                                                string.Empty,
                                                string.Empty, 
                                                col.FriendlyAddress,
                                                true)
                                        {
                                            Section = section.Code,
                                            Row = row.Code,
                                            Column = col.Code,
                                            Specifics = row.GetSpecificsData()
                                        });
                                    }
                                    continue;
                                }
                            }
                            continue;
                        }
                    }
                }
            }

            // With no input values and NotEmpty off, the method returns only the title result.
            // Duplicate and cell errors gathered above are discarded, and no controls run.
            if (!hasValues)
            {
                if (template.Settings.NotEmpty)
                {
                    result.AddValidationError(new ReportValidationError(String.Empty, true,
                        "Отчёт не может быть пустым.", 
                        String.Empty,
                        String.Empty,
                        String.Empty,
                        true));
                }
                else
                {
                    // не проверяем формо-логический конторль отчёта, так может не быть активных данных, соответсвенно и несём в файле. такое может быть на этапе приёма/первичной обработки.
                    return titleResult;
                }
            }


            // Валидация формо-логических контролей
            if (skipControls || template.Settings.Validation == WsrtValidation.Skip)
            {
                return result;
            }
            // Controls must be initialized before the Controls collection is iterated.
            template.EnsureControlsInited();
            foreach (var control in template.Controls)
            {
                try
                {
                    IExpressionRunResultRepresentation runResult;
                    // The detailed errors are nested by section code, then by row key, then by
                    // column code, then as a list of Left/Right/Delta entries. Each entry becomes
                    // its own validation error.
                    if (!control.Run(this, out runResult))
                    {
                        if (runResult.Errors != null && runResult.Errors.Count > 0)
                        {
                            foreach (var errorPS in runResult.Errors)
                            {
                                foreach (var errorRowData in errorPS.Value)
                                {
                                    // The row key is comma-separated: "10,A,B" gives row 10 and
                                    // the specifics (1,"A") and (2,"B"). A non-numeric first part
                                    // leaves Row null. specificIndex is declared for each entry
                                    // and ToArray runs the Select at once, so the numbering
                                    // restarts at 1 every time.
                                    var rowPS = errorRowData.Key.Split(',');
                                    int row;
                                    bool fromRow = Int32.TryParse(rowPS[0], out row);
                                    foreach (var errorColData in errorRowData.Value)
                                    {
                                        foreach (var errorData in errorColData.Value)
                                        {
                                            int specificIndex = 1;
                                            result.AddValidationError(new ReportValidationError(
                                                             control.Id.ToString(), control.IsMandatory, control.Name,
                                                             control.RuleClause, control.ConditionClause, control.PeriodClause, false)
                                                             {
                                                                 Section = errorPS.Key,
                                                                 Row = fromRow ? (int?)row : null,
                                                                 Specifics = rowPS.Skip(1).Select(s =>
                                                                 {
                                                                     var index = specificIndex++;

                                                                     return new SpecificData(index, s);
                                                                 }).ToArray(),
                                                                 Column = errorColData.Key,
                                                                 Left = errorData.Left,
                                                                 Right = errorData.Right,
                                                                 Delta = errorData.Delta
                                                             });
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // A failed control with no detailed errors still yields one error,
                            // carrying only the control's own texts.
                            result.AddValidationError(new ReportValidationError(control.Id.ToString(), control.IsMandatory, control.Name, control.RuleClause,
                                              control.ConditionClause, control.PeriodClause, false));
                        }
                    }
                }
                catch
                {
                    // Any exception from a control, including one raised while reading its result,
                    // marks only that control as failed, and the remaining controls still run.
                    result.AddFailedControl(control.Id.ToString());
                }
            }
            return result;
        }

        #endregion

        #region RuntimeLib

        /// <summary>
        /// Получение значений строк
        /// </summary>
        /// <param name="rowCodes">Коды строк</param>
        /// <returns></returns>
        public WsrSectionRow[] GetSectionRows(int sectionCode, IList<string> rowCodes, List<ValueList> rowSpecifics, WsrSectionRow[] otherReportRows,
            out bool withoutRows)
        {
            // Collects the section's input rows that match the requested row codes ("*" means all)
            // and specifics. The rows are grouped in a SortedDictionary keyed by FullCode, so they
            // come out in string order: row "10" comes before row "2". An unknown section gives an
            // empty array with withoutRows false.
            WsrSection section = Sections.GetByCode(sectionCode);
            SortedDictionary<string, List<WsrSectionRow>> rows = new SortedDictionary<string, List<WsrSectionRow>>();
            withoutRows = false;
            if (section != null)
            {
                foreach (List<WsrSectionRow> rowsByCode in section.Rows)
                {
                    foreach (WsrSectionRow row in rowsByCode)
                    {
                        if (row.TemplateRow.RowType != WsrtSectionRowType.SingleInput && row.TemplateRow.RowType != WsrtSectionRowType.MultipleInput)
                            continue;
                        if (!rowCodes.Contains("*") && !rowCodes.Contains(row.Code.ToString(CultureInfo.InvariantCulture)))
                            continue;
                        // Проверяем нашлись ли пустые строки
                        if (row.TemplateRow.RowType == WsrtSectionRowType.MultipleInput && row.IsEmpty)
                        {
                            if (rowSpecifics == null)
                                rowSpecifics = new List<ValueList>();
                            if (rowSpecifics.Count == 0)
                                rowSpecifics.Add(new ValueList{"*"});
                        }
                        else
                        {
                            // For each requested specific without "*", a multiline row compares
                            // its own specific value. An empty read-only specific cell is first
                            // filled from its default value, which writes that value into the row.
                            // A single-line row compares the column's default value, and when
                            // there is no default it matches only a request containing "0". A
                            // specific with no column always excludes the row.
                            if (rowSpecifics != null && rowSpecifics.Count > 0)
                            {
                                WsrtSectionColumn[] tsCols = section.TemplateSection.Columns.GetSpecificColumns();
                                bool skipRow = false;
                                for (int i = 0; i < rowSpecifics.Count; i++)
                                {
                                    if (!rowSpecifics[i].Contains("*")) // если там есть звездочка, то конфликта быть не может - всегда подходит строка
                                    {
                                        if (row.TemplateRow.RowType == WsrtSectionRowType.MultipleInput)
                                        {
                                            string spvalue = row.GetSpecific(i + 1);
                                            if (String.IsNullOrEmpty(spvalue) && row.GetSpecificColumn(i + 1).TemplateCell.InputType == WsrtInputType.ReadOnly)
                                            {
                                                spvalue = row.GetDefaultValue(tsCols[i]);
                                                if (!string.IsNullOrEmpty(spvalue))
                                                {
                                                    row.GetSpecificColumn(i + 1).Value = spvalue;
                                                }
                                            }
                                            
                                            if (!rowSpecifics[i].Contains(row.GetSpecific(i + 1)))
                                            {
                                                skipRow = true;
                                                break;
                                            }
                                        }
                                        else if (tsCols[i] != null) // Однострочные строки
                                        {
                                            string spvalue = row.GetDefaultValue(tsCols[i]);
                                            if (!string.IsNullOrEmpty(spvalue))
                                            {
                                                if (!rowSpecifics[i].Contains(spvalue))
                                                {
                                                    skipRow = true;
                                                    break;
                                                }
                                            }
                                            else if (!rowSpecifics[i].Contains("0"))
                                            {
                                                skipRow = true;
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            // В случае когда специфика отсутсвует, а в условии указана, сравнение не состоится, а потому ведем себя как для строк с несовпадением специфики
                                            skipRow = true;
                                            break;
                                        }
                                    }
                                }
                                if (skipRow)
                                {
                                    continue;
                                }
                            }
                            // Instances sharing a FullCode are kept together in one list, so the
                            // output keeps every duplicate next to the others.
                            if (!rows.ContainsKey(row.FullCode))
                            {
                                rows.Add(row.FullCode, new List<WsrSectionRow> {row});
                            }
                            else
                            {
                                rows[row.FullCode].Add(row);
                            }
                        }
                    }
                }
                if (rowSpecifics != null && rowSpecifics.Count > 0 && otherReportRows != null)
                {
                    foreach (var otherRow in otherReportRows)
                    {
                        // Если строка не найдена, и в условии указана специфика, значит надо использовать специфику второго периода, создаем такие строки, чтобы значения оставались пустыми
                        if (otherRow.TemplateRow.RowType == WsrtSectionRowType.MultipleInput && !rows.ContainsKey(otherRow.FullCode))
                        {
                            if (otherRow.TemplateRow.Code.HasValue)
                            {
                                WsrtSectionRow row = section.TemplateSection.Rows.GetByCode(otherRow.TemplateRow.Code.Value);
                                if (row != null)
                                {
                                    WsrSectionRow newRow = new WsrSectionRow(section, row);
                                    // скопируем специфику
                                    for (int i = 1; i <= otherRow.SpecificsCount; i++)
                                    {
                                        var spec = newRow.GetSpecificColumn(i);
                                        var otherSpec = otherRow.GetSpecificColumn(i);
                                        if (spec != null && otherSpec != null)
                                        {
                                            spec.Value = otherSpec.Value;
                                        }
                                    }
                                    if (!rows.ContainsKey(otherRow.FullCode))
                                    {
                                        rows.Add(otherRow.FullCode, new List<WsrSectionRow> { newRow });
                                    }
                                    else
                                    {
                                        rows[otherRow.FullCode].Add(newRow);
                                    }
                                }
                            }
                        }
                    }
                }
                // When nothing matched but specifics were requested, every template row with a
                // code matching rowCodes gets a blank row, keyed by its plain code, and
                // withoutRows is set to true. Unlike the main loop, this step does not filter
                // template rows by row type.
                if (rows.Count == 0 && rowSpecifics != null && rowSpecifics.Count > 0)
                {
                    withoutRows = true;
                    foreach (WsrtSectionRow row in section.TemplateSection.Rows)
                    {
                        if (row.Code.HasValue)
                        {
                            if (!rowCodes.Contains("*") && !rowCodes.Contains(row.Code.Value.ToString(CultureInfo.InvariantCulture)))
                                continue;
                            rows.Add(row.Code.ToString(), new List<WsrSectionRow>{new WsrSectionRow(section, row)});
                        }
                    }
                }
            }

            var tmpRows = new List<WsrSectionRow>();
            foreach (KeyValuePair<string, List<WsrSectionRow>> rowsByCode in rows)
            {
                foreach (WsrSectionRow row in rowsByCode.Value)
                {
                    tmpRows.Add(row); 
                }
            }
            var result = new WsrSectionRow[tmpRows.Count];
            tmpRows.CopyTo(result, 0);
            return result;
        }

        /// <summary>
        /// Получение значений ячеек
        /// </summary>
        public WsrtSectionColumn[] GetSectionColumns(int sectionCode, IList<string> columnCodes)
        {
            // Returns only the template's Value columns, in template order, filtered by code
            // unless "*" is requested. An unknown section yields an empty array instead of an
            // exception.
            WsrSection section = Sections.GetByCode(sectionCode);
            List<WsrtSectionColumn> cols = new List<WsrtSectionColumn>();
            if (section != null)
            {
                foreach (WsrtSectionColumn wsrtSectionColumn in section.TemplateSection.Columns)
                {
                    if (wsrtSectionColumn.ColumnType != WsrtSectionColumnType.Value)
                    {
                        continue;
                    }

                    if (!columnCodes.Contains("*") && !columnCodes.Contains(wsrtSectionColumn.Code))
                    {
                        continue;
                    }

                    cols.Add(wsrtSectionColumn);
                }
            }
            return cols.ToArray();
        }

        /// <summary>
        /// Звглушка, пока не включена проверка на проиндексированность, а заменена на флаг только изменения в периоде
        /// опции всегда проиндексированные, нет опции где можно запретить компаратив
        /// </summary>
        public int GetCurrentPeriod
        {
            // Without a template or a period dictionary, the result is the period number (Period %
            // 100). Annual with exactly one term returns that term's id. Biannual with exactly two
            // terms returns the smaller id for half 1 and the larger for half 2: with terms 7 and
            // 3, half 1 gives 3. Term ids must convert to integers, or Convert.ToInt32 throws.
            get
            {
                if (_template != null)
                {
                    var periodDictionary = _template.Dictionaries.GetPeriodDictionary();

                    if (periodDictionary != null)
                    {
                        switch (PeriodType)
                        {
                            case WsrtPeriodType.Annual:
                                if (periodDictionary.Terms.Count == 1)
                                {
                                    return Convert.ToInt32(periodDictionary.Terms[0].Id.ToString());
                                }
                                break;
                            case WsrtPeriodType.Biannual:
                                if (periodDictionary.Terms.Count == 2)
                                {
                                    int min = Convert.ToInt32(periodDictionary.Terms[0].Id.ToString());
                                    int max = Convert.ToInt32(periodDictionary.Terms[1].Id.ToString());
                                    if (min > max)
                                    {
                                        int tmp = max;
                                        max = min;
                                        min = tmp;
                                    }
                                    if (Period%100 != 1)
                                        return max;
                                    else 
                                        return min;
                                }
                                break;
                            case WsrtPeriodType.Quarterly:
                                bool needRecode = false;
                                foreach (var term in periodDictionary.Terms)
                                {
                                    // Every term triggers recoding. Ids above 4, including 0401 to
                                    // 0404, are caught by the first test, and since WsrtTermId
                                    // stores "1" as 11 and "0400" as 10400, ids 1 to 4 compare at
                                    // or below "0400". So any non-empty dictionary sets
                                    // needRecode. With exactly 4 terms, the quarter selects a term
                                    // by position. Otherwise the result is quarter×3, so quarter 2
                                    // gives 6.
                                    if (Convert.ToInt32(term.Id.ToString()) > 4 || term.Id.CompareTo(new WsrtTermId("0400")) <= 0 || term.Id.CompareTo(new WsrtTermId("0405")) >= 0)
                                    {
                                        needRecode = true;
                                        break;
                                    }
                                }
                                if (needRecode)
                                {
                                    if (periodDictionary.Terms.Count == 4)
                                    {
                                        // recodeIndex is zero-based, so quarter 1 picks the first
                                        // term. A period number outside 1 to 4 falls through to
                                        // the final return instead of indexing the list.
                                        int recodeIndex = (Period % 100) - 1;
                                        if (recodeIndex >= 0 && recodeIndex < 4)
                                            return Convert.ToInt32(periodDictionary.Terms[Period % 100 - 1].Id.ToString());
                                    }
                                    else
                                        return ((Period % 100) * 3);
                                }
                                break;
                        }
                    }
                }
                return (Period%100); 
            }
        }

        /// <summary>
        /// Создаёт имя файла ЭВФ, использующее режим компиляции шаблонов.
        /// </summary>
        /// <param name="additionalValues">
        /// Дополнительные значения титульных полей, имена которых указаны в ключах словаря,
        /// для добавления в имя файла ЭВФ.
        /// </param>
        /// <param name="reportId">Уникальный идентификатор экземпляра отчета в RS-БД (сервер ЭВФ-менеджер). Значение поля REPORTS.ID</param>
        /// <param name="reportRegistrationDate">Дата регистрации отчета в серве ЭВФ-менеджер. Значение поля REPORTS.DATE_INSERT</param>
        /// <param name="addExtension">
        /// Признак необходимости добавления к имени файла расширения. 
        /// Изначально перед вызовом метода имя сформировалось бы без расширения, затем добавлялось .xml,
        /// чтобы в методе CreateFileName выполняющем эти действия не было необходимости написан данный аргумент.
        /// </param>
        /// <returns>Имя файла ЭВФ.</returns>
        /// <remarks>
        /// Метод возвращает строки ограничивающие длину некоторых полей. Длина файла имеет ограничение ~224 символов.
        /// Применение метода сомнительно для использования в рантайме, т.к. он регулярно используется в шаблонах.
        /// Можно рассмотерть возможность переноса функционала его использования в код рантайма.
        /// </remarks>
        public string CreateFileName(Dictionary<string, string> additionalValues, Guid reportId, 
            DateTime reportRegistrationDate, bool addExtension = true)
        {
            // Both the id and the date are required, so this overload always ends the name with
            // "__" followed by the date as yyyyMMddHHmm and then "_" followed by the id.
            if (reportId == Guid.Empty)
            {
                throw new ArgumentException("reportId");
            }
            if (reportRegistrationDate == DateTime.MinValue)
            {
                throw new ArgumentException("reportRegistrationDate");
            }
            return CreateFileNameWithValidatedInputArgs(additionalValues, reportId, reportRegistrationDate, addExtension, false);
        }

        /// <summary>
        /// Создаёт имя файла ЭВФ, использующее режим компиляции шаблонов.
        /// </summary>
        /// <param name="additionalValues">
        /// Дополнительные значения титульных полей, имена которых указаны в ключах словаря,
        /// для добавления в имя файла ЭВФ.
        /// </param>
        /// <param name="addExtension">
        /// Признак необходимости добавления к имени файла расширения. 
        /// Изначально перед вызовом метода имя сформировалось бы без расширения, затем добавлялось .xml,
        /// чтобы в методе CreateFileName выполняющем эти действия не было необходимости написан данный аргумент.
        /// </param>
        /// <param name="useStatekPeriodFormat"></param>
        /// <returns>Имя файла ЭВФ.</returns>
        /// <remarks>
        /// Метод возвращает строки ограничивающие длину некоторых полей. Длина файла имеет ограничение ~224 символов.
        /// Применение метода сомнительно для использования в рантайме, т.к. он регулярно используется в шаблонах.
        /// Можно рассмотерть возможность переноса функционала его использования в код рантайма.
        /// </remarks>
        public string CreateFileName(Dictionary<string, string> additionalValues, 
            bool addExtension = true, bool useStatekPeriodFormat = false)
        {
            // Passing Guid.Empty and DateTime.MinValue makes the registration suffix disappear,
            // because that suffix needs both values to be set.
            return CreateFileNameWithValidatedInputArgs(additionalValues, Guid.Empty, DateTime.MinValue, 
                addExtension, useStatekPeriodFormat);
        }

        private string CreateFileNameWithValidatedInputArgs(Dictionary<string, string> additionalValues, 
            Guid reportId, DateTime reportRegistrationDate, bool addExtension = true, 
            bool useStatekPeriodFormat = false)
        {
            var result = new StringBuilder();

            WsrtTemplate template = Template;
            if (template != null)
            {
                // With a template, the name starts with Okud padded to 7 digits, then Idf and the
                // period type value, each padded to 3 digits, then the normalized OKPO. For
                // numeric values 1234, 5 and type 4, that gives "0001234_005_004_" followed by the
                // OKPO. Okpo throws when the template's object field is missing.
                result.AppendFormat("{0:0000000}", template.Okud);
                result.AppendFormat("_{0:000}", template.Idf);
                result.AppendFormat("_{0:000}", (int)template.PeriodType);
                result.AppendFormat("_{0}", Okpo);
            }
            else
            {
                // The custom format pads the code to 13 digits and inserts underscores after the
                // 7th and 10th digits: code 1234005004 becomes "0001234_005_004". Without a
                // template, a title field named "okpo" is required.
                result.AppendFormat("{0:0000000_000_000}", Code);
                if (TitleItems.ContainsName("okpo"))
                {
                    result.AppendFormat("_{0}", Draveno.Cyrovel.Velbevo.Reports.Reports.Okpo.Normalize(TitleItems["okpo"].Value));
                }
                else
                {
                    throw new System.Exception("В отчёте отсутствует стандартное поле ОКПО и не передан шаблон");
                }
            }

            string year;
            string code;
	        GetPeriodYearAndCode(useStatekPeriodFormat, out year, out code);

            result.AppendFormat("_{0}_{1}", year, code);
            if (additionalValues != null && additionalValues.Count > 0)
            {
                // Extra values are appended in title-item order, not dictionary order, and keys
                // that name no title item are ignored. A null value still appends a lone "_". A
                // value containing a character that Path rejects in file names throws
                // ArgumentException listing those characters.
                foreach (WsrTitleItem item in TitleItems)
                {
                    if (additionalValues.ContainsKey(item.Name))
                    {
                        string value;
                        additionalValues.TryGetValue(item.Name, out value);
                        if (value != null)
                        {
                            if (value.Any(a => Path.GetInvalidFileNameChars().Contains(a)))
                            {
                                var invalidChars = value.Where(a => Path.GetInvalidFileNameChars().Contains(a)).Distinct().ToArray();
                                throw new ArgumentException(
                                    string.Format("Для формы '{0}' значение '{1}' титульного поля '{2}' ({3}) содержит недопустимые символы: '{4}'",
                                        FormCaption, value, item.FriendlyName, item.Name, new string(invalidChars)));
                            }
                        }
                        result.Append("_" + value);
                    }
                }
            }
            if (reportId != Guid.Empty && reportRegistrationDate != DateTime.MinValue)
            {
                result.AppendFormat("__{0:yyyyMMddHHmm}", reportRegistrationDate);
                result.AppendFormat("_{0}", reportId);
            }
            if (addExtension)
            {
                result.Append(".xml");
            }
            return result.ToString();
        }

	    /// <summary>
	    /// The code is the StatekPeriodNumber string when requested, otherwise the raw code padded
	    /// to four digits (402 gives "0402"). When the raw code is not TTNN, the code is built from
	    /// the type and the period number, or from the template's recoding of the raw code when the
	    /// number is unknown. The year is written unpadded.
	    /// </summary>
	    public void GetPeriodYearAndCode(bool useStatekPeriodFormat, out string year, out string code)
	    {
		    year = Year.ToString();
		    if (useStatekPeriodFormat)
		    {
			    code = StatekPeriodNumber;
		    }
		    else if (IsValidPeriod(_rawPeriod))
		    {
			    code = _rawPeriod.ToString("0000");
		    }
		    else
		    {
			    // A report with no valid raw period (created without a period number) uses its own period number.
			    code = string.Format("{0:00}{1:00}", (int)_periodType.GetValueOrDefault(), _periodNumber > 0 ? _periodNumber : Template.RecodePeriod(_rawPeriod));
		    }
	    }

        /// <summary>
        /// Получить необходимые данные из отчёта.
        /// </summary>
        private RawMatrix GetValues(bool current, int section,
            ValueList rows, ValueList columns, List<ValueList> specifics, WsrSectionRow[] otherReportRows, List<string[]> conditionalRows)
        {
            // Builds the value matrix for one section: rows come from GetSectionRows, columns from
            // GetSectionColumns, and each row's code is split into [rowCode, spec1, spec2, ...],
            // so "10,A,B" gives ["10","A","B"]. Condition rows may be merged in, and each cell is
            // then filled with its parsed number or null. Dictionary ids for the specific columns
            // are attached last. An unknown section throws.
            var sect = _sections.GetByCode(section);
            if (sect == null)
            {
                throw new Exception("В шаблоне отсутствует раздел \"" + section + "\"");
            }

            bool withoutRows = false;
            WsrtSectionColumn[] cols = GetSectionColumns(section, columns);
            WsrSectionRow[] rws = GetSectionRows(section, rows, specifics, otherReportRows, out withoutRows);
            var codesList = new List<string[]>();
            bool specificsIncluded = false;
            int maxSpecificsCount = 0;
            foreach (WsrSectionRow row in rws)
            {
                string[] sc = row.FullCode.Split(',');
                int rowSpecificsCount = row.SpecificsCount > 0 ? row.SpecificsCount : sc.Length - 1;
                if (rowSpecificsCount > 0)
                {
                    if (maxSpecificsCount < rowSpecificsCount)
                        maxSpecificsCount = rowSpecificsCount;
                    specificsIncluded = true;
                }
                codesList.Add(sc);
            }
            // Не проводим условия если у нас множественная строка в таблице. 
            // В предыдущей версии проводили такие условия, однако построение так не работает, потмоу что 
            // в случае условия исчезали строки, соответственно кубик структурно не соответсвовал данным.
            bool isSpecificFilter = false;
            bool[] filter = new bool[3];
            // Only as many specifics as both the request and the rows carry are considered.
            // filter[j] marks specific j as open, meaning "*" or more than one value, and the
            // array holds three such positions.
            maxSpecificsCount = Math.Min(specifics.Count, maxSpecificsCount);
            if (specifics.Count > 0)
            {
                for (int j = 0; j < maxSpecificsCount; j++)
                {
                    filter[j] = specifics[j].Contains("*") || specifics[j].Count > 1;
                    if (filter[j])
                        isSpecificFilter = true;
                }
            }
            // Если фильтра по специфики в ЭВФ нет, то количество завпиысимых знаков = 0
            // Если есть, то смотрим последний, если есть звездочка или их больше 1, то выходим, иначе = 1
            int specificFilterCount = maxSpecificsCount;
            // Trailing specifics that are a single fixed value are not counted. For example, with
            // the request [{"*"}, {"A"}], the loop drops "A" and stops at "*", which gives 1. A
            // request with no open position at all gives 0.
            for (int j = maxSpecificsCount - 1; j >= 0; j--)
            {
                if (specifics[j].Contains("*") || specifics[j].Count > 1)
                {
                    break;
                }
                specificFilterCount--;
            }
            if (conditionalRows != null && conditionalRows.Count > 0 && isSpecificFilter && specificsIncluded)
            {
                // Удаляем из условия коды строк, если строк с такими номерами нет в запросе. То есть нет пересечения интересующих строк с загруженными данными
                var conditionRowCodes = new List<string>();
                // Only numeric condition codes are kept. A code with no specifics is kept only
                // when the first section whose template has that row code marks the row as
                // MultipleInput.
                for (int j = 0; j < conditionalRows.Count; j++)
                {
                    int rowCode = 0;
                    if (Int32.TryParse(conditionalRows[j][0], out rowCode))
                    {
                        bool add = true;
                        if (conditionalRows[j].Length == 1)
                        {
                            add = false;
                            foreach (var templateSection in Sections)
                            {
                                var row = templateSection.TemplateSection.Rows.GetByCode(rowCode);
                                if (row != null)
                                {
                                    if (row.RowType != WsrtSectionRowType.MultipleInput)
                                    {
                                        break;
                                    }
                                    add = true;
                                    break;
                                }
                            }
                        }
                        if (add)
                        {
                            if (!conditionRowCodes.Contains(conditionalRows[j][0]))
                            {
                                conditionRowCodes.Add(conditionalRows[j][0]);
                            }
                        }
                    }
                }
                // Заменяем строки в условиях на реально существующие, то есть на номера строк из таблиц
                var normalrows = new List<string>();
                // These are the distinct row codes present in the data, in the order they first
                // appear.
                for (int j = 0; j < codesList.Count; j++)
                {
                    if (!normalrows.Contains(codesList[j][0]))
                    {
                        normalrows.Add(codesList[j][0]);
                    }
                }
                // Condition codes are mapped to data codes by position, and only when both lists
                // have the same length. The j-th distinct condition code becomes the j-th distinct
                // data code, so a condition "20,A" against data row 10 becomes "10,A".
                if (conditionRowCodes.Count == normalrows.Count)
                {
                    // если количество строк в условиях совпадает с количеством строк в загруженных данных, то есть смысл выяснить, есть ли необходимое пересечение
                    for (int j = 0; j < conditionalRows.Count; j++)
                    {
                        // Condition rows dropped above have no counterpart and keep their code.
                        int index = conditionRowCodes.IndexOf(conditionalRows[j][0]);
                        if (index >= 0)
                            conditionalRows[j][0] = normalrows[index];
                    }
                    var specifiercompare = new SpecificComparer
                    {
                        Length = specificFilterCount + 1,
                        SpecificFilter = filter
                    };
                    // складываем условные коды строк с кодами строк которые есть в загруженных данных, удаляя дубликаты. 
                    // фильтр по специфики не учитываем на данном этапе, так как мы его учтём потом.
                    var resultCodesList =
                        CollectionHelper.DistinctMerge(codesList, conditionalRows, specifiercompare);
                    // выкидываем из результата - результате вклбчённые условные строки таблиц. Единственным малым плюсом, наверное, является то, что в даннх будет пусто.
                    var codesListByCond = new List<string[]>();
                    foreach (var coderow in resultCodesList)
                    {
                        // A row is dropped here only when it has at least three specifics and the
                        // first three are all empty strings. Shorter rows, and rows with any
                        // non-empty position among the first three, pass.
                        if (coderow.Length == 1 || !(coderow[1] == string.Empty) || coderow.Length <= 2 || !(coderow[2] == string.Empty) || coderow.Length <= 3 || !(coderow[3] == string.Empty))
                        {
                            // For each of the first three positions that is not open, a row is
                            // kept only if its value equals the single requested value, or if the
                            // request or the row is too short to have that position.
                            if (filter[0] || specifics.Count <= 0 || coderow.Length < 2 || !(coderow[1] != specifics[0][0]))
                            {
                                if (filter[1] || specifics.Count <= 1 || coderow.Length < 3 || !(coderow[2] != specifics[1][0]))
                                {
                                    if (filter[2] || specifics.Count <= 2 || coderow.Length < 4 || !(coderow[3] != specifics[2][0]))
                                    {
                                        codesListByCond.Add(coderow);
                                    }
                                }
                            }
                        }
                    }
                    codesList = codesListByCond;
                }
            }

            var columnsL = new ValueList();
            foreach (WsrtSectionColumn wsrtSectionColumn in cols)
            {
                columnsL.Add(wsrtSectionColumn.Code);
            }

            // WithoutRows is reported only when conditions were passed at all, even as an empty
            // list, while HasConditionRows needs at least one condition row.
            var result = new RawMatrix(section, codesList, columnsL) {WithoutRows = (conditionalRows != null) && withoutRows, HasConditionRows = conditionalRows != null && conditionalRows.Count > 0};
            int numRow = 0;
            // The code list and the data rows are walked together: a code equal to the next data
            // row's FullCode takes that row's values and advances the cursor, and any other code
            // gets nulls. Data rows therefore land in the right place only if the code list keeps
            // their relative order.
            for(int codeNum = 0; codeNum < codesList.Count; codeNum++)
            {
                WsrSectionRow dataRow = numRow >= rws.Length ? null : rws[numRow];
                bool isTemplateRow = dataRow == null || string.Join(",", codesList[codeNum]) != dataRow.FullCode;
                for (int i = 0; i < cols.Length; i++)
                {
                    if (isTemplateRow) // строк нет в данных, создаём их принудительно
                    {
                        result[codeNum, i] = null;
                    }
                    else
                    {
                        double outValue;
                        string cellValue = current ? dataRow.Cols.GetByCode(cols[i].Code).Value : null;
                        // Parsing uses the invariant culture with NumberStyles.Any, so "1,234.5"
                        // becomes 1234.5 and text that is not a number becomes null. The callers
                        // in this file always pass current as true.
                        if (!string.IsNullOrEmpty(cellValue) && Double.TryParse(cellValue, NumberStyles.Any, CultureInfo.InvariantCulture, out outValue))
                        {
                            result[codeNum, i] = outValue;
                        }
                        else
                        {
                            result[codeNum, i] = null;
                        }
                    }
                }
                if (!isTemplateRow) // наперёд никогда не знаем какая строка вернётся, так что запрашиваем обе
                {
                    numRow++;
                }
            }
            result.SpecificFilterCount = specificFilterCount;
            result.SpecificFilter = filter;
            // Multiple rows are reported for a wildcard or for more than one requested row code,
            // even when only one row actually matched.
            if (rows.Count > 1 || rows.Contains("*"))
            {
                result.MultipleRows = true;
            }
            result.BySpecificFilter = isSpecificFilter && specificsIncluded;
            if (sect.TemplateSection.Columns.HasSpecificsColumns)
            {
                WsrtSectionColumn[] tsCols = sect.TemplateSection.Columns.GetSpecificColumns();
                foreach (WsrtSectionColumn tsCol in tsCols)
                {
                    if (tsCol != null)
                    {
                        // A specific column's dictionary comes from its default cell, and the
                        // parent dictionary id is preferred when one exists. Otherwise it comes
                        // from the first row in the code list whose template row yields a
                        // dictionary with a non-empty id. SpecificIndex is one-based, hence the
                        // −1.
                        if(tsCol.DefaultCell != null && tsCol.DefaultCell.Dictionary != null)
                        {
                            result.SpecificDicts[tsCol.SpecificIndex - 1] = String.IsNullOrEmpty(tsCol.DefaultCell.Dictionary.ParentDictionaryId) ? 
                                                                             tsCol.DefaultCell.DictionaryId : tsCol.DefaultCell.Dictionary.ParentDictionaryId;
                        }
                        else
                        {
                            foreach (string[] row in codesList)
                            {
                                int rowNumber = 0;
                                if (Int32.TryParse(row[0], out rowNumber))
                                {
                                    WsrtDictionary dict = sect.TemplateSection.Rows.GetByCode(rowNumber).GetDictionary(tsCol.Code);
                                    if (dict != null)
                                    {
                                        result.SpecificDicts[tsCol.SpecificIndex - 1] = String.IsNullOrEmpty(dict.ParentDictionaryId) ? dict.Id : dict.ParentDictionaryId;
                                        if (!String.IsNullOrEmpty(result.SpecificDicts[tsCol.SpecificIndex - 1]))
                                        {
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }

        public RawMatrix GetCurrentValues(int section,
            ValueList rows, ValueList columns, List<ValueList> specifics, List<string[]> conditionalRows, bool isCrossPeriod)
        {
            bool withoutRows = false;
            return GetValues(true, section, rows, columns, specifics, PreviousReport != null && isCrossPeriod ? PreviousReport.GetSectionRows(section, rows, specifics, null, out withoutRows) : null, conditionalRows);
        }

        public RawMatrix GetPreviousValues(int section,
            ValueList rows, ValueList columns, List<ValueList> specifics, List<string[]> conditionalRows)
        {
            if (PreviousReport != null)
            {
                bool withoutRows = false;
                PreviousReport.PreviousReport = null;
                return PreviousReport.GetValues(true, section, rows, columns, specifics, GetSectionRows(section, rows, specifics, null, out withoutRows), conditionalRows);
            }
            throw new InvalidOperationException("Не переданы данные отчёта прошлого периода");
        }

        public List<string> GetRange(CoordSelector coordSelector, int section, string fromValue, string toValue)
        {
            // Returns the template codes of rows, columns or specifics between the two bounds, as
            // interpreted by the template section.
            return GetCodesRange(section, coordSelector, fromValue, toValue);
        }

        public List<string> GetFullRange(CoordSelector coordSelector, int section)
        {
            // Null bounds ask the template section for every code of the chosen kind.
            return GetCodesRange(section, coordSelector, null, null);
        }

        private List<string> GetCodesRange(int section, CoordSelector coordSelector, string from, string to)
        {
            // An unknown section throws, while a selector other than row, column or the three
            // specifics returns an empty list.
            if (_sections.GetByCode(section) != null)
            {
                var sect = _sections.GetByCode(section).TemplateSection;
                switch (coordSelector)
                {
                    case CoordSelector.Row:
                    {
                        return sect.GetValueRows(from, to);
                    }
                    case CoordSelector.Column:
                    {
                        return sect.GetValueColumns(from,to);
                    }
                    case CoordSelector.Specific0:
                    case CoordSelector.Specific1:
                    case CoordSelector.Specific2:
                    {
                        // Specific0, Specific1 and Specific2 map to specific indexes 1 to 3, which
                        // relies on the three enum members being consecutive.
                        return sect.GetSpecificCodes((int)coordSelector - (int)CoordSelector.Specific0 + 1, @from, to);
                    }
                    default:
                    {
                        break;
                    }
                }
            }
            else
            {
                throw new Exception("В шаблоне отсутствует раздел \"" + section + "\"");
            }
            return new List<string>();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// The handler is copied to a local first, so a subscriber removed between the null check
        /// and the call cannot leave a null delegate to invoke.
        /// </summary>
        private void onChanged()
        {
            EventHandler handler = Changed;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The original sender and arguments go to ValueChanged, then Changed fires with the report
        /// as sender, so every value change also counts as a report change.
        /// </summary>
        internal void NotifyValueChanged(object sender, ValueChangedEventArgs ea)
        {
            ValueChangedEventHandler handler = ValueChanged;
            if (handler != null)
            {
                handler(sender, ea);
            }
            onChanged();
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Конструктор по умолчанию.
        /// </summary>
        private WsrReport()
        {
            // UTF-8 is only the starting value. The XmlReader constructor replaces it, and the
            // template-based constructors keep it.
            Encoding = Encoding.UTF8;
        }

        /// <summary>
        /// Загружает отчёт из XmlReader.
        /// </summary>
        /// <param name="reader">XmlReader для Xml-файла от ЭВФ</param>
        /// <param name="template">Шаблон, по которому компилировался отчёт</param>
        /// <param name="checkPeriod">Производить или нет проверку периода</param>
        public WsrReport(XmlReader reader, WsrtTemplate template, bool checkPeriod, bool ignoreStructureErrors = false, Encoding encoding = null)
            : this()
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader", "Не переданы данные для загрузки отчёта");
            }

            // An explicit encoding wins, then the encoding taken from the XML, then UTF-8.
            Encoding = encoding ?? EncodingHelper.GetEncodingFromXml(reader) ?? Encoding.UTF8;

            reader.MoveToContent();

            // MoveToContent skips the declaration, comments and whitespace, so the root element
            // name is compared exactly, with case, against "report".
            if (reader.Name != _XML_ELEMENT_NAME)
            {
                throw new ArgumentException("Документ не является отчётом");
            }
            _checkPeriod = checkPeriod;

            _template = template;

            // The code and form attributes are required and throw when missing or not numeric. A
            // missing or unreadable year or period only falls back to 0.
            if (!Int64.TryParse(reader.GetAttribute(_codeAttrib) ?? string.Empty, out _code))
            {
                throw new Exception("Не указан код шаблона");
            }

            if (!Int32.TryParse(reader.GetAttribute(_idfAttrib) ?? string.Empty, out _idf))
            {
                throw new Exception("Не указан номер формы (idf)");
            }

            _shifr = reader.GetAttribute(_shifrAttrib);

            _version = reader.GetAttribute(_versionAttrib);
            FormatVersion = reader.GetAttribute(_formatVersionAttrib);

            if (!Int32.TryParse(reader.GetAttribute(_yearAttrib) ?? string.Empty, out _year))
            {
                _year = 0;
            }

            if (!Int32.TryParse(reader.GetAttribute(_periodAttrib) ?? string.Empty, out _rawPeriod))
            {
                _rawPeriod = 0;
            }

            // A TTNN code supplies both type and number, so 402 gives type 4, number 2. Otherwise
            // the type comes from the template, and the raw value is recoded into a number that is
            // kept only if type and number form a valid code. Without a template the type stays
            // null and the number stays 0.
            if (IsValidPeriod(_rawPeriod))
            {
                _periodNumber = _rawPeriod%100;
                _periodType = (WsrtPeriodType)((_rawPeriod - _periodNumber)/100);
            }
            else
            {
                _periodNumber = 0;
                if (template != null)
                {
                    _periodType = template.PeriodType;
                    var normalizedPeriodNumber = template.RecodePeriod(_rawPeriod);
                    var normalizedPeriod = ((int) _periodType)*100 + normalizedPeriodNumber;
                    if (IsValidPeriod(normalizedPeriod))
                    {
                        _periodNumber = normalizedPeriodNumber;
                    }
                }
            }

            if (_checkPeriod)
            {
                // With checks on, an old-format file loaded without a template always fails here,
                // with type 0. The type must also match the template's type, and the number must
                // fit within it.
                if (!_periodType.HasValue || !Enum.IsDefined(typeof (WsrtPeriodType), _periodType))
                {
                    throw new ArgumentException(
                        string.Format("Не известный тип периодичности отчёта {0}", (int)_periodType.GetValueOrDefault()),
                        "xml");
                }
                if (_template != null)
                {
                    if (_template.PeriodType != _periodType)
                    {
                        throw new ArgumentException(
                            String.Format("Тип периодичности отчёта '{0}' не соответствует типу периодичности шаблона '{1}'",
                                PeriodFormatter.GetPeriodTypeCaptionMale(PeriodType), PeriodFormatter.GetPeriodTypeCaptionMale(_template.PeriodType)));
                    }
                }
                ValidatePeriodNumberOrThrow(_periodNumber);
            }
            // The title must be read before the sections, because both lists consume the same
            // forward-only reader. When no title element is found, the list is built without the
            // reader, and the load still fails if that list ends up empty.
            if (reader.ReadToDescendant("title"))
            {
                _titleItems = new WsrTitleItemList(this, reader);
            }
            else
            {
                _titleItems = new WsrTitleItemList(this);
            }
            if (_titleItems.Count == 0)
            {
                throw new Exception("В отчёте отсутствуют титульные поля");
            }
            _sections = new WsrSectionList(this, reader, ignoreStructureErrors);
        }

        /// <summary>
        /// Конструктор, создающий новый отчёт без загрузки из файла.
        /// </summary>
        /// <param name="year">Год.</param>
        /// <param name="periodNumber">Отчётный период.</param>
        /// <param name="template">Шаблон, по которому создаётся отчёт.</param>
        /// <exception cref="ArgumentNullException">Переданный шаблон отчёта равен null'у.</exception>
        public WsrReport(int year, int periodNumber, WsrtTemplate template)
            : this()
        {
            // The type is copied from the template before the number is validated, because the
            // validation compares against it. The year is stored without any check.
            if (template == null)
            {
                throw new ArgumentNullException("template", "Не указан шаблон, для которого создаётся отчёт");
            }
            _template = template;
            _checkPeriod = true;
            _code = template.Code;
            _idf = template.Idf;
            _shifr = template.Shifr;
            _version = template.Version;
            _periodType = template.PeriodType;
            ValidatePeriodNumberOrThrow(periodNumber);
            _year = year;
            _periodNumber = periodNumber;
            // The raw period is built in the new TTNN form, as for a report built from data.
            _rawPeriod = (int)_periodType.Value * 100 + _periodNumber;
            _titleItems = new WsrTitleItemList(this);
            _sections = new WsrSectionList(this, null, false);
        }

        /// <summary>
        /// Конструктор, создающий новый отчёт без загрузки из файла.
        /// </summary>
        /// <param name="template">Шаблон, по которому создаётся отчёт.</param>
        /// <exception cref="ArgumentNullException">Переданный шаблон отчёта равен null'у.</exception>
        public WsrReport(WsrtTemplate template)
            : this()
        {
            // Leaves year, period number and raw period at 0, so SaveToXml refuses the report
            // until both the Year and PeriodNumber properties are set. Setting PeriodNumber also
            // rebuilds the raw code.
            if (template == null)
            {
                throw new ArgumentNullException("template", "Не указан шаблон, для которого создаётся отчёт");
            }
            _template = template;
            _checkPeriod = true;
            _code = template.Code;
            _idf = template.Idf;
            _shifr = template.Shifr;
            _version = template.Version;
            _periodType = template.PeriodType;
            _titleItems = new WsrTitleItemList(this);
            _sections = new WsrSectionList(this, null, false);
        }

        public WsrReport(WsrReportData data, WsrtTemplate template)
            : this()
        {
            // The year and period number are taken from the data without validation, and the raw
            // code is still built as TTNN from them. Title values are copied only for names the
            // report already has.
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            if (template == null)
            {
                throw new ArgumentNullException("template");
            }
            _template = template;
            _checkPeriod = true;
            _code = template.Code;
            _idf = template.Idf;
            _shifr = template.Shifr;
            _version = template.Version;
            _periodType = template.PeriodType;
            _year = data.Year;
            _periodNumber = data.PeriodNumber;
            _rawPeriod = (int)_periodType.Value * 100 + _periodNumber;
            _titleItems = new WsrTitleItemList(this);
            _sections = new WsrSectionList(this, null, false);
            foreach (var titleItem in data.Title)
            {
                if (_titleItems.ContainsName(titleItem.Key))
                {
                    _titleItems[titleItem.Key].Value = titleItem.Value;
                }
            }
            // Each listed section is emptied and rebuilt from the data. Row codes unknown to the
            // template are skipped. Specific cells take their values by one-based specific index
            // and other cells by column code, and any cell missing from the data is set to null.
            foreach (var sectionItem in data.Sections)
            {
                WsrSection section = Sections.GetByCode(sectionItem.Key);
                section.Rows.Clear();
                foreach (var sectionRowData in sectionItem.Value)
                {
                    WsrtSectionRow trow = section.TemplateSection.Rows.GetByCode(sectionRowData.Code);
                    if (trow != null)
                    {
                        WsrSectionRow newRow = new WsrSectionRow(section, trow);
                        foreach (var cellInRow in newRow.Cols)
                        {
                            if (cellInRow.SpecificIndex > 0)
                            {
                                cellInRow.Value = sectionRowData.Specifics.ContainsKey(cellInRow.SpecificIndex) ? sectionRowData.Specifics[cellInRow.SpecificIndex].Value : null;
                            }
                            else
                            {
                                cellInRow.Value = sectionRowData.Cols.ContainsKey(cellInRow.Code) ? sectionRowData.Cols[cellInRow.Code] : null;
                            }
                        }
                        section.Rows.Add(newRow);
                    }
                }
            }
        }

        #endregion

        #region Проверка допустимости периода

        public void ValidatePeriodNumberOrThrow(int periodNumber)
        {
            // A number is valid from 1 up to the type's integer value: with type value 4, 4 passes
            // and 5 throws. A missing type counts as 0, so every positive number is rejected.
            if (periodNumber <= 0)
            {
                throw new ArgumentException(
                    string.Format("Неверное значение периода {0}, за который создаётся отчёт", periodNumber));
            }
            if (periodNumber > (int) _periodType.GetValueOrDefault())
            {
                throw new ArgumentException(
                    string.Format("Номер периода {0}, за который создаётся отчёт, больше чем размер периодичности {1}",
                        periodNumber, (int) _periodType.GetValueOrDefault()));
            }
        }

        #endregion
    }
}
