using Draveno.Cyrovel.Velbevo.Reports.Templates;
using Draveno.Cyrovel.Velbevo.Reports.Validation.Reports;
using System;
using System.Text;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace Draveno.Cyrovel.Velbevo.Reports {
    /// <summary>
    /// Строка раздела в отчёте-ЭВФ
    /// </summary>
    public class WsrSectionRow {
        #region Constants

        /// <summary>
        /// Имя атрибута, содержащего код строки, в XML-формате отчета-ЭВФ
        /// </summary>
        internal const string _XML_CODE_ATTRIBUTE_NAME = "code";

        /// <summary>
        /// Имя элемента, содержащего строку, в XML-формате отчета-ЭВФ
        /// </summary>
        internal const string _XML_ELEMENT_NAME = "row";

        /// <summary>
        /// Префикс имени атрибута, содержащего уточняющее имя колонки, в XML-формате отчета-ЭВФ
        /// </summary>
        internal const string _XML_SPECIFIC_NAME_PREFIX = "n";

        /// <summary>
        /// Имя атрибута, содержащего дополнительное поле для идентификации строки, в XML-формате отчета-ЭВФ
        /// </summary>
        internal const string _XML_SPECIFIC_CAPTION_PREFIX = "caption";

        #endregion

        #region Internal fields

        /// <summary>
        /// Код строки
        /// </summary>
        private readonly int _code;

        /// <summary>
        /// Количество мнемоник в текстовом представлении строки
        /// </summary>
        private readonly int _specificsCount;

        /// <summary>
        /// Родительский раздел отчёта
        /// </summary>
        private readonly WsrSection _ownerSection;

        /// <summary>
        /// Шаблон строки
        /// </summary>
        private readonly WsrtSectionRow _templateRow;

        /// <summary>
        /// Ячейки строки
        /// </summary>
        private readonly WsrSectionColList _cols;

        /// <summary>
        /// Колонки - мнемоники в текстовом представлении строки
        /// </summary>
        private readonly SortedList<int, WsrSectionCol> 
            _specifics = new SortedList<int, WsrSectionCol>();

        #endregion

        #region Properties

        /// <summary>
        /// Возвращает код строки
        /// </summary>
        public int Code { get { return _code; } }

        /// <summary>
        /// Возвращает количество колонок в текстовом представлении строки
        /// </summary>
        /// <remarks>
        /// Функция возвращает количество внесённых вводом колонок, если у строки нет шаблона
        /// </remarks>
        public  int SpecificsCount { get { return _specificsCount; } }

        /// <summary>
        /// Возвращает ячейки, содержащиеся в строке
        /// </summary>
        public WsrSectionColList Cols { get { return _cols;} }

        /// <summary>
        /// Возвращает родительский отчет
        /// </summary>
        public WsrReport OwnerReport {
            get { return _ownerSection.OwnerReport; }
        }

        /// <summary>
        /// Возвращает родительский раздел
        /// </summary>
        public WsrSection OwnerSection {
            get { return _ownerSection; }
        }

        /// <summary>
        /// Возвращает шаблон, описывающий данную строку
        /// </summary>
        public WsrtSectionRow TemplateRow {
            get { return _templateRow; }
        }

        /// <summary>
        /// Возвращает признак того, является ли строка множественной
        /// </summary>
        public bool IsMultiline {
            get {
                if (_templateRow == null)
                    return false;
                return (_templateRow.RowType == WsrtSectionRowType.MultipleInput);
            }
        }

        /// <summary>
        /// Возвращает порядковый номер строки в списке множественных строк
        /// </summary>
        /// <exception cref="System.InvalidOperationException">Строка не является множественной</exception>
        public int MultilineSeqNo {
            get {
                if (!IsMultiline)
                    throw new InvalidOperationException(
                        "Номер строки в списке множественных строк с одинаковым кодом " +
                        "доступен только для множественных строк");
                // The position is found by reference among rows sharing this code; if this row is
                // not in the section's list, the result equals the number of rows with that code.
                int i = 0;
                var thisrows = _ownerSection.Rows.GetByCode(Code);
                while (i < thisrows.Length && this != thisrows[i]) i++;

                return i;
            }
        }

        /// <summary>
        /// Возвращает адрес в формате "[Код_раздела][Код_строки][Название_колонки][Номер_в_списке_множественных_строк]" в котором могут быть опущены необязательные части =)
        /// </summary>
        public string Address {
            get {
                var result = new StringBuilder();

                // мнемонический код раздела и строки в разделе
                result.AppendFormat("[{0}][{1}][*]", _ownerSection.Code, _code);

                // мнемонический код колонки и порядковый номер множественной строки
                if (IsMultiline)
                    result.AppendFormat("[][{0}]", MultilineSeqNo);

                return result.ToString();
            }
        }

        /// <summary>
        /// Возвращает дружественное представление адреса строки
        /// </summary>
        public string FriendlyAddress {
            get {
                var result = new StringBuilder();

                // мнемонический код раздела и строки в разделе
                result.AppendFormat(" Раздел: {0}, Строка: {1}", _ownerSection.Code, _code);

                // мнемонический код колонки и порядковый номер множественной строки
                if (IsMultiline)
                    result.AppendFormat(", Индекс строки {0}", MultilineSeqNo + 1);

                return result.ToString();
            }
        }

        /// <summary>
        /// Свойство возвращает мнемонический код, которым строка будет идентифицироваться в xml
        /// В формате Код строки + Мнемо_1 + "," + Мнемо_2 + "," + ... + Мнемо_N 
        /// </summary>
        public string FullCode {
            get {
                var sb = new StringBuilder();

                sb.Append(_code.ToString(CultureInfo.InvariantCulture));

                // если обычная строка
                if (TemplateRow.RowType == WsrtSectionRowType.SingleInput) {
                    WsrtSectionColumn[] specificColumns = OwnerSection.TemplateSection.Columns.GetSpecificColumns();

                    var values = new StringBuilder();
                    bool hasCaption = false;
                    foreach (WsrtSectionColumn specificColumn in specificColumns) {
                        if (specificColumn != null) {
                            WsrtSectionColumnDefaultCell cell = TemplateRow.Cells.GetByCode(specificColumn.Code);
                            // A cell with no default of its own falls back to the default cell of
                            // its column.
                            if (cell != null && cell.DefaultValue == null)
                                cell = cell.Column.DefaultCell;

                            string value = Cols.ContainsCode(specificColumn.Code) && Cols.GetByCode(specificColumn.Code).HasValue
                                ? Cols.GetByCode(specificColumn.Code).Value
                                : cell != null ? cell.DefaultValue : null;

                            // A comma is appended for every specific column, even an empty one, so
                            // positions stay aligned: code 10 with values A and empty gives
                            // "10,A,". The whole suffix is dropped when every value is empty,
                            // leaving just "10".
                            values.Append(",");
                            if (!string.IsNullOrEmpty(value)) {
                                values.Append(value);
                                hasCaption = true;
                            }
                        }
                    }

                    if (hasCaption)
                        sb.Append(values);
                } // если множественная строка
                else if (Cols != null && Cols.Count != 0) {
                    int maxSpecificIndex = 0;
                    var capcol = new SortedList<int, string>();
                    foreach (WsrSectionCol col in Cols) {
                        if (col.SpecificIndex > 0) {
                            // A duplicate SpecificIndex among the cells would throw here because
                            // SortedList does not allow duplicate keys.
                            capcol.Add(col.SpecificIndex, col.Value);
                            if (maxSpecificIndex < col.SpecificIndex)
                                maxSpecificIndex = col.SpecificIndex;
                        }
                    }

                    if (maxSpecificIndex != 0) {
                        // Indices that are missing between 1 and the maximum still produce a
                        // comma, so cells with s1=X and s3=Y give "10,X,,Y".
                        for (int i = 1; i <= maxSpecificIndex; i++) {
                            sb.Append(",");
                            if (capcol.ContainsKey(i) && !string.IsNullOrEmpty(capcol[i]))
                                sb.Append(capcol[i]);
                        }
                    }
                }

                return sb.ToString();
            }
        }

        /// <summary>
        /// Возникает после каждого изменения значения любой ячейки, содержащейся в строке
        /// </summary>
        public event ValueChangedEventHandler ValueChanged;

        #endregion

        #region Event invokers

        internal void NotifyValueChanged(object sender, ValueChangedEventArgs ea) {
            // The delegate is copied to a local before the null check so a handler removed on
            // another thread cannot cause a null call; the change is then always passed up to the
            // section.
            var valueChanged = ValueChanged;
            if (valueChanged != null)
                valueChanged(sender, ea);
            _ownerSection.NotifyValueChanged(sender, ea);
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Создаёт экземпляр класса на основе шаблона
        /// </summary>
        /// <param name="ownerSection">Родительский раздел</param>
        /// <param name="templateRow">Шаблон строки</param>
        /// <exception cref="ArgumentNullException">Не передан обязательный параметр</exception>
        /// <exception cref="ArgumentException">Нарушено бизнес-правило</exception>
        internal WsrSectionRow(WsrSection ownerSection, WsrtSectionRow templateRow) {
            // Необходимые организационные проверки
            if (ownerSection == null)
                throw new ArgumentNullException("ownerSection", "Не передан родительский раздел отчёта");
            if (templateRow == null)
                throw new ArgumentNullException("templateRow", "Не передан шаблон строки");

            // Бизнес-правила
            if (!ReferenceEquals(ownerSection.TemplateSection, templateRow.OwnerSection))
                throw new ArgumentException(
                    "Шаблон строки задан в шаблоне раздела, отличном от шаблона родительского раздела");
            if (!templateRow.Code.HasValue)
                throw new ArgumentException("Шаблон строки не задаёт код строки", "templateRow");

            // Проверок на необходимость генерирования исключений больше нет - передаём управление дальше
            _ownerSection = ownerSection;
            _templateRow = templateRow;

            _specificsCount = templateRow.SpecificColumnCount;
            _code = templateRow.Code.Value;
            _cols = new WsrSectionColList(this);

            // Добавляем в коллекцию мнемоники
            foreach (WsrSectionCol col in _cols) {
                // Template-built rows take their specifics count from the template; the _specifics
                // map is keyed by SpecificIndex, so two cells with the same index would throw
                // here.
                if (col.SpecificIndex > 0) _specifics.Add(col.SpecificIndex, col);
            }
        }

        /// <summary>
        /// Создаёт экземпляр класса на основе шаблона и с заполнением ячеек в соответствии с переданными данными
        /// </summary>
        /// <param name="ownerSection">Родительский раздел</param>
        /// <param name="templateRow">Шаблон строки</param>
        /// <param name="reader">Данные, из которых необходимо загрузить строку</param>
        /// <exception cref="ArgumentNullException">Не передан обязательный параметр</exception>
        /// <exception cref="ArgumentException">Нарушено бизнес-правило</exception>
        internal WsrSectionRow(WsrSection ownerSection, WsrtSectionRow templateRow, XmlReader reader) {
            // Необходимые организационные проверки
            if (ownerSection == null)
                throw new ArgumentNullException("ownerSection", "Не передан родительский раздел отчёта");
            if (reader == null)
                throw new ArgumentNullException("reader", "Не переданы данные для загрузки");

            // Бизнес-правила
            if (templateRow != null) {
                if (ownerSection.TemplateSection == null)
                    throw new ArgumentException("Отсутствует обязательная привязка строки отчёта-ЭВФ к соответствующему шаблону раздела отчёта-ЭВФ");
                if (!ReferenceEquals(ownerSection.TemplateSection, templateRow.OwnerSection))
                    throw new ArgumentException(
                        "Шаблон строки задан в шаблоне раздела, отличном от шаблона родительского раздела");
                if (!templateRow.Code.HasValue)
                    throw new ArgumentException("Шаблон строки не задаёт код строки", "templateRow");
            }
            string codeString = (reader.GetAttribute(_XML_CODE_ATTRIBUTE_NAME) ?? String.Empty).Trim();
            if (codeString == String.Empty)
                throw new ArgumentException("Данные для загрузки строки не содержат кода строки");
            // TryParse writes straight into the readonly field, which is allowed inside a
            // constructor.
            if (!Int32.TryParse(codeString, out _code))
                throw new ArgumentException("У данных, переданных для загрузки, значение атрибута @" + _XML_CODE_ATTRIBUTE_NAME +
                                            " не является числом: " + codeString);

            // Проверяем корректность кода колонки по шаблону
            if (templateRow != null) {
                if (_code != templateRow.Code.Value)
                    throw new ArgumentException("Код строки в данных для загрузки отличается от кода строки шаблона");

                _specificsCount = templateRow.SpecificColumnCount;
                // When a template exists the code is taken from it after checking that it equals
                // the parsed value, so both sources agree.
                _code = templateRow.Code.Value;
            }

            // Проверок на необходимость генерирования исключений больше нет - передаём управление дальше
            _ownerSection = ownerSection;
            _templateRow = templateRow;

            _cols = new WsrSectionColList(this, reader);

            // Добавляем в коллекцию мнемоники
            foreach (WsrSectionCol col in _cols) {
                if (col.SpecificIndex > 0)
                    _specifics.Add(col.SpecificIndex, col);
            }

            // Если нет синхронизации с шаблоном
            if (templateRow == null) {
                // Without a template the specifics count is the number of specific cells actually
                // read, for example 2 when only s1 and s3 were present.
                _specificsCount = _specifics.Count;
            }
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Отфильтровывает и возвращает отфильтрованный справочник в соответствии с мастер-колонками
        /// </summary>
        /// <param name="columnCode">Код колонки для получения отфильтрованного справочника</param>
        public WsrtDictionaryTermList FilterDictionary(string columnCode) {
            WsrtDictionary dictionary = TemplateRow.GetDictionary(columnCode);
            if (dictionary == null)
                return null;

            var masterColumns = TemplateRow.GetMasterColumns(columnCode);
            // Если справочник не является зависимым - возвращаем простое содержимое справочника
            if (masterColumns == null)
                return dictionary.Terms;

            var filter = new WsrtDictionaryTermList();
            // Для зависимого справочника - фильтруем
            foreach (WsrtSectionColumn masterColumn in masterColumns) {
                WsrSectionCol col = Cols.GetByCode(masterColumn.Code);
                WsrtDictionary masterDictionary = TemplateRow.GetDictionary(masterColumn.Code);

                // Any master column without a value, or with a value missing from its dictionary,
                // makes the whole filter return null rather than an unfiltered list.
                if (col == null || string.IsNullOrEmpty(col.Value))
                    return null;
                // Если идентификатор не существует
                WsrtDictionaryTerm term = masterDictionary.Terms[new WsrtTermId(col.Value)];
                if (term == null)
                    return null;

                filter.Add(term);
            }
            return dictionary.Filter(filter);
        }


        /// <summary>
        /// Возвращает определения мнемоник для строки
        /// </summary>
        public SpecificData[] GetSpecificsData() {
            return (from col in _specifics select new SpecificData(col.Key, col.Value.Value)).ToArray();
        }

        /// <summary>
        /// Возвращает значение ячейки строки
        /// </summary>
        /// <param name="i">Индекс столбца</param>
        /// <remarks>
        /// Функция возвращает значение ячейки, указанной строки, если она заполнена данными
        /// </remarks>
        public string GetSpecific(int i) {
            if (!_specifics.ContainsKey(i))
                return null;
            return _specifics[i].Value;
        }

        /// <summary>
        /// Возвращает объект ячейки строки
        /// </summary>
        /// <param name="i">Индекс столбца</param>
        public WsrSectionCol GetSpecificColumn(int i) {
            if (!_specifics.ContainsKey(i))
                return null;
            return _specifics[i];
        }

        /// <summary>
        /// Возвращает объект ячейки строки
        /// </summary>
        /// <param name="templateColumn">Шаблон уточняющей колонки</param>
        public WsrSectionCol GetColumn(WsrtSectionColumn templateColumn) {
            // When the row has no cell for the column, a new cell is returned that is not added to
            // Cols.
            return _cols.GetByCode(templateColumn.Code) ?? new WsrSectionCol(this, templateColumn);
        }

        /// <summary>
        /// Возвращает сформированное поле для идентификации строки с указанием значений уточняющих колонок
        /// </summary>
        public string GetCaptionForMultiLine() {
            // Если строка не множественная
            if (TemplateRow.RowType != WsrtSectionRowType.MultipleInput)
                return TemplateRow.Name;

            var result = new StringBuilder();
            for (int i = 0; i < SpecificsCount; i++) {
                WsrSectionCol specificCol = GetSpecificColumn(i + 1);
                // Specific indices are taken as running from 1 to SpecificsCount. An empty cell
                // with a template default gets that default written into it, which changes the
                // row's value as a side effect.
                if (string.IsNullOrEmpty(specificCol.Value ?? specificCol.TemplateCell.DefaultValue))
                    continue;
                if (string.IsNullOrEmpty(specificCol.Value))
                    specificCol.Value = specificCol.TemplateCell.DefaultValue;
                if (result.Length > 0) result.Append(", ");
                result.Append(specificCol.SpecificValue.Trim());
            }
            return result.ToString();
        }

        /// <summary>
        /// Возвращает признак того, что все колонки строки не имеют значения
        /// Для множественных строк учитывает дефолтные значения из шаблона
        /// </summary>
        public bool IsEmpty {
            get {
                bool hasValues = false;
                foreach (WsrSectionCol col in Cols) {
                    if (col.HasValue) {
                        // In multiline rows, a value equal to its template default does not count,
                        // so rows with only defaults are treated as empty and not saved.
                        if (TemplateRow != null && TemplateRow.RowType == WsrtSectionRowType.MultipleInput
                            && col.TemplateColumn != null) {
                            WsrtSectionColumnDefaultCell cell = TemplateRow.Cells.GetByCode(col.Code);
                            if (cell != null && cell.DefaultValue == null)
                                cell = cell.Column.DefaultCell;
                            if (cell != null && col.Value == cell.DefaultValue)
                                continue;
                        }
                        hasValues = true;
                        break;
                    }
                }
                return !hasValues;
            }
        }

        /// <summary>
        /// Возвращает значение колонки либо её дефолтное значение
        /// </summary>
        /// <param name="specificColumn">Колонка</param>
        public string GetDefaultValue(WsrtSectionColumn specificColumn) {
            if (specificColumn == null) throw new ArgumentNullException("specificColumn");

            WsrtSectionColumnDefaultCell defaultCell = TemplateRow.Cells.GetByCode(specificColumn.Code);
            if (defaultCell != null && defaultCell.DefaultValue == null)
                defaultCell = defaultCell.Column.DefaultCell;

            // A cell that is missing or has no value falls back to the cell default, then to the
            // column default, and otherwise to null.
            if (!Cols.ContainsCode(specificColumn.Code) || !Cols.GetByCode(specificColumn.Code).HasValue)
                return defaultCell != null ? defaultCell.DefaultValue : null;
            return Cols.GetByCode(specificColumn.Code).Value;
        }

        #endregion

        #region Internal methods

        /// <summary>
        /// Сохраняет данные о строке в XML
        /// </summary>
        /// <param name="writer">Средство доступа к данным, куда надо сохранить</param>
        /// <param name="writeSpecificNames">Сохранять ли информацию об уточняющих именах колонок (используется для множественных строк на месяцах лагов)</param>
        internal void SaveToXml(XmlWriter writer, bool writeSpecificNames) {
            // Критические ошибки
            if (_cols == null || _cols.Count == 0)
                return;

            // Если строка не заполнена, нечего её сохранять в отчёт
            if (IsEmpty) return;

            // <row>
            writer.WriteStartElement(_XML_ELEMENT_NAME);

            // @code
            writer.WriteAttributeString(_XML_CODE_ATTRIBUTE_NAME, _code.ToString());

            // Для множественных строк - caption
            if (writeSpecificNames && _specifics.Count > 0)
                writer.WriteAttributeString(_XML_SPECIFIC_CAPTION_PREFIX, GetCaptionForMultiLine());

            // Сохраняем уточняющие колонки
            foreach (WsrSectionCol col in _specifics.Values) {
                if (col.HasValue && col.SpecificIndex > 0)
                    WriteSpecificValue(writer, writeSpecificNames, col.SpecificIndex, col.Value, col.SpecificValue);
            }

            // Для колонок с дефолтными значениями, которых нет в сохраняемых данных
            if (_ownerSection != null && TemplateRow != null && _ownerSection.TemplateSection != null
                && _ownerSection.TemplateSection.Columns != null) {

                WsrtSectionColumn[] specificColumns = _ownerSection.TemplateSection.Columns.GetSpecificColumns();
                foreach (WsrtSectionColumn specificColumn in specificColumns) {
                    if (specificColumn == null)
                        continue;

                    WsrtSectionColumnDefaultCell defaultCell = TemplateRow.Cells.GetByCode(specificColumn.Code);
                    if (defaultCell != null && defaultCell.DefaultValue == null)
                        defaultCell = defaultCell.Column.DefaultCell;
                    if (defaultCell == null || string.IsNullOrEmpty(defaultCell.DefaultValue))
                        continue;

                    // проверяем есть ли эта колонка в сохраняемых данных
                    bool exists = false;
                    foreach (WsrSectionCol col in _specifics.Values) {
                        if (col.HasValue && col.SpecificIndex == specificColumn.SpecificIndex) {
                            exists = true;
                            break;
                        }
                    }

                    if (!exists)
                        WriteSpecificValue(writer, false, specificColumn.SpecificIndex, defaultCell.DefaultValue, null);
                }

            }

            // Для остальных колонок
            foreach (WsrSectionCol col in Cols) {
                col.SaveToXml(writer);
            }

            // </row>
            writer.WriteEndElement();
        }

        private static void WriteSpecificValue(XmlWriter writer, bool writeSpecificNames, int specificIndex, string value, string specificValue) {
            // @s1,@s2,...
            writer.WriteAttributeString(string.Format("{0}{1}", WsrSectionCol._XML_SPECIFIC_PREFIX, specificIndex), value);

            // @n1,@n2,...
            if (writeSpecificNames && !string.IsNullOrEmpty(specificValue))
                writer.WriteAttributeString(string.Format("{0}{1}", _XML_SPECIFIC_NAME_PREFIX, specificIndex), specificValue);
        }
        #endregion
    }
}
