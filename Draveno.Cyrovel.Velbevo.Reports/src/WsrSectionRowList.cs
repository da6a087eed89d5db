using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace Draveno.Cyrovel.Velbevo.Reports {
    /// <summary>
    /// Коллекция строк раздела в отчёте-ЭВФ
    /// </summary>
    public class WsrSectionRowList : IEnumerable<List<WsrSectionRow>> {
        #region Internal fields

        /// <summary>
        /// Родительский раздел
        /// </summary>
        private readonly WsrSection _ownerSection;

        /// <summary>
        /// Строки раздела
        /// </summary>
        private readonly SortedList<int, List<WsrSectionRow>> 
            _items = new SortedList<int, List<WsrSectionRow>>();

        #endregion

        #region Properties

        /// <summary>
        /// Возвращает родительский отчет
        /// </summary>
        public WsrReport OwnerReport {
            get { return _ownerSection.OwnerReport; }
        }

        /// <summary>
        /// Возвращает родительский раздел
        /// </summary>
        public WsrSection OwnerSection
        {
            get{ return _ownerSection; }
        }

        #endregion

        #region Interface implementations

        /// <summary>
        /// Позволяет пройтись по строкам в коллекции в цикле foreach
        /// </summary>
        public IEnumerator<List<WsrSectionRow>> GetEnumerator() { return _items.Values.GetEnumerator(); }

        /// <summary>
        /// Позволяет пройтись по строкам в коллекции в цикле foreach
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
        #endregion

        #region Internal methods

        /// <summary>
        /// Добавляет строку раздела в коллекцию
        /// </summary>
        /// <param name="sectionRow">Добавляемая строка раздела</param>
        /// <exception cref="System.ArgumentNullException">В качестве аргумента передана пустая ссылка на объект</exception>
        /// <exception cref="System.ArgumentException">В коллекции уже содержится данная строка раздела</exception>
        internal void Add(WsrSectionRow sectionRow) {
            if (sectionRow == null)
                throw new ArgumentNullException("sectionRow", "Не передана строка отчёта-ЭВФ");
            // The same row object may not be added twice, but different rows with the same code
            // may be added; this is how multiline rows are stored.
            if (_items.ContainsKey(sectionRow.Code) && _items[sectionRow.Code].Contains(sectionRow))
                throw new ArgumentException("Раздел отчёта-ЭВФ уже содержит данную строку", "sectionRow");
            if (!_items.ContainsKey(sectionRow.Code))
                _items.Add(sectionRow.Code, new List<WsrSectionRow>());

            _items[sectionRow.Code].Add(sectionRow);
        }

        /// <summary>
        /// Удаляет строку раздела из коллекции
        /// </summary>
        /// <param name="sectionRow">Удаляемая строка раздела</param>
        /// <exception cref="System.ArgumentNullException">В качестве аргумента передана пустая ссылка на объект</exception>
        /// <exception cref="System.ArgumentException">В коллекции отсутствует данная строка раздела или данная строка не является множественной строкой</exception>
        internal void Remove(WsrSectionRow sectionRow) {
            if (sectionRow == null)
                throw new ArgumentNullException("sectionRow", "Не передана строка отчёта-ЭВФ");
            if (!sectionRow.IsMultiline)
                throw new ArgumentException("Удаляемая строка не является множественной строкой");
            if (!_items.ContainsKey(sectionRow.Code) || !_items[sectionRow.Code].Contains(sectionRow))
                throw new ArgumentException("Раздел отчёта-ЭВФ не содержит данной строки", "sectionRow");

            _items[sectionRow.Code].Remove(sectionRow);

            // When the last multiline row with a code is removed, a fresh template row takes its
            // place, so a multiline code always keeps at least one row.
            if (sectionRow.IsMultiline && _ownerSection.TemplateSection != null && !ContainsCode(sectionRow.Code)) {
                var templateRow = _ownerSection.TemplateSection.Rows.GetByCode(sectionRow.Code);
                if (templateRow != null)
                    AddRow(templateRow);
            }

        }

        /// <summary>
        /// Удаляет многострочные строки
        /// </summary>
        internal void RemoveAllMultiline() {
            foreach (var item in _items) {
                // The kind of row is judged from the first row in each list. Lists are emptied but
                // their keys stay, and ContainsCode treats an empty list as absent.
                if (item.Value.Count > 0 && item.Value[0].IsMultiline)
                    item.Value.Clear();
            }
        }

        /// <summary>
        /// Очищает строки
        /// </summary>
        internal void Clear() {
            foreach (var item in _items) {
                item.Value.Clear();
            }
        }

        /// <summary>
        /// Создаёт пустую коллекцию строк раздела
        /// </summary>
        internal WsrSectionRowList(WsrSection ownerSection) {
            if (ownerSection == null)
                throw new ArgumentNullException("ownerSection", "Не передан родительский отчёт");
            if (ownerSection.TemplateSection == null)
                throw new ArgumentException("Для родительского раздела не задан шаблон", "ownerSection");

            _ownerSection = ownerSection;

            // Если раздел содержит фиксированные строки ввода, заполняем строки в соответствии с шаблоном
            foreach (var templateRow in ownerSection.TemplateSection.Rows) {
                AddRow(templateRow);
            }

        }

        /// <summary>
        /// Создаёт коллекцию строк раздела на основе XmlReader
        /// </summary>
        /// <param name="reader">Объект, представляющий доступ к чтению данных из XML</param>
        /// <param name="ownerSection">Родительский раздел</param>
        /// <param name="ignoreStructureErrors">Признак того, что необходимо пытаться создать объект, несмотря на замеченные в данных структурные ошибки</param>
        public WsrSectionRowList(WsrSection ownerSection, XmlReader reader, bool ignoreStructureErrors = false) {
            if (ownerSection == null)
                throw new ArgumentNullException("ownerSection", "Не передан родительский раздел");
            if (reader == null)
                throw new ArgumentNullException("reader", "Не переданы данные для загрузки");

            _ownerSection = ownerSection;

            // Грузим данные
            if (reader.Name == "section" && reader.ReadToDescendant("row"))
                do {
                    // Код строки раздела
                    int rowCode;
                    // Валидность описания строки
                    if (!Int32.TryParse(reader.GetAttribute(WsrSectionRow._XML_CODE_ATTRIBUTE_NAME), out rowCode))
                        throw new Exception("Отчёт содержит строку, код которой не указан");

                    // Соответствующий исполняемый вариант описания
                    Templates.WsrtSectionRow sectionRowTemplate = null;
                    // Если есть исполняемый шаблон, создаём экземпляр класса на его основе, заполняя данными согласно его описанию в XML
                    if (ownerSection.TemplateSection != null) {
                        sectionRowTemplate = ownerSection.TemplateSection.Rows.GetByCode(rowCode);
                        // Для данной строки не описан исполняемый шаблон
                        if (sectionRowTemplate == null) {
                            // With ignoreStructureErrors set, a row unknown to the template is
                            // loaded without a template.
                            if (!ignoreStructureErrors)
                                throw new Exception("В шаблоне не определена строка отчёта с кодом " + rowCode);
                        }
                        else if (sectionRowTemplate.RowType == Templates.WsrtSectionRowType.SingleInput && ContainsCode(rowCode))
                            throw new Exception("В отчёте для строки " + rowCode + " задано более одного значения" +
                                                " (строка в шаблоне НЕ множественная)");
                    }

                    // Заполняем строку данными из reader
                    WsrSectionRow row = new WsrSectionRow(ownerSection, sectionRowTemplate, reader);

                    // Если в коллекции ещё нет строк с данным кодом
                    if (!_items.ContainsKey(row.Code))
                        _items.Add(row.Code, new List<WsrSectionRow>());

                    _items[row.Code].Add(row);

                } while (reader.ReadToNextSibling("row"));

            // After loading, template rows are added only for codes that still have no rows, so
            // loaded data always takes precedence.
            if (ownerSection.TemplateSection != null) {
                foreach (Templates.WsrtSectionRow templateRow in ownerSection.TemplateSection.Rows) {
                    AddRow(templateRow);
                }
            }
        }
        #endregion
        #region Public methods

        /// <summary>
        /// Определяет, содержится ли в разделе отчёта-ЭВФ строка с заданным кодом
        /// </summary>
        public bool ContainsCode(int code) {
            return _items.ContainsKey(code) && _items[code].Count > 0;
        }

        /// <summary>
        /// Возвращает массив строк с заданным кодом
        /// </summary>
        /// <param name="code">Код строки</param>
        public WsrSectionRow[] GetByCode(int code) {
            if (_items.ContainsKey(code))
                return _items[code].ToArray();
            // An unknown code gives an empty array rather than null, so callers can iterate
            // without checks.
            return new WsrSectionRow[0];
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Пробует добавить строку из шаблона
        /// </summary>
        /// <param name="templateRow">Шаблон строки</param>
        private void AddRow(Templates.WsrtSectionRow templateRow) {
            if (!templateRow.Code.HasValue)
                return;
            // Only input rows get instances; other template row kinds and rows without a code are
            // skipped.
            if (templateRow.RowType != Templates.WsrtSectionRowType.SingleInput &&
                templateRow.RowType != Templates.WsrtSectionRowType.MultipleInput)
                return;
            if (!ContainsCode(templateRow.Code.Value)) {
                if (!_items.ContainsKey(templateRow.Code.Value))
                    _items.Add(templateRow.Code.Value, new List<WsrSectionRow>());
                _items[templateRow.Code.Value].Add(new WsrSectionRow(_ownerSection, templateRow));
            }
        }
        #endregion
    }
}
