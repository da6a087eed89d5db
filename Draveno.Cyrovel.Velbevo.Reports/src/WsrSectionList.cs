using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace Draveno.Cyrovel.Velbevo.Reports {
    /// <summary>
    /// Коллекция разделов в отчете-ЭВФ
    /// </summary>
    public class WsrSectionList : IEnumerable<WsrSection> {
        #region Constants

        /// <summary>
        /// Имя элемента, содержащего разделы, в XML-формате отчета-ЭВФ
        /// </summary>
        internal const string _XML_CONTAINER_NAME = "sections";

        #endregion

        #region Internal fields

        /// <summary>
        /// Родительский отчет
        /// </summary>
        private readonly WsrReport _ownerReport;

        /// <summary>
        /// Разделы
        /// </summary>
        private readonly SortedList<int, WsrSection> 
            _items = new SortedList<int, WsrSection>();

        #endregion

        #region Properties

        /// <summary>
        /// Возвращает родительский отчет
        /// </summary>
        public WsrReport OwnerReport {
            get { return _ownerReport; }
        }

        /// <summary>
        /// Возвращает количество разделов в коллекции
        /// </summary>
        public int Count {
            get { return _items.Count; }
        }

        /// <summary>
        /// Возвращает признак отсутствия в коллекции значащих разделов
        /// </summary>
        public bool IsEmpty { get; internal set; }

        /// <summary>
        /// Возвращает раздел по его индексу
        /// </summary>
        public WsrSection this[int index] {
            // The indexer looks up by position in ascending code order; an out-of-range
            // position throws rather than returning null, unlike GetByCode.
            get { return _items.Values[index]; }
        }
        #endregion

        #region Constructor

        /// <summary>
        /// Инициализирует объект заранее известными значениями
        /// </summary>
        /// <param name="ownerReport">Родительский отчет</param>
        /// <param name="reader">Данные, содержащие список разделов</param>
        /// <param name="ignoreStructureErrors">Признак того, что необходимо пытаться создать объект, несмотря на замеченные в данных структурные ошибки</param>
        internal WsrSectionList(WsrReport ownerReport, XmlReader reader = null, bool ignoreStructureErrors = false) {
            if (ownerReport == null)
                throw new ArgumentNullException("ownerReport", "Не передан родительский отчёт");
            // IsEmpty starts true so that a null reader, a missing container or a container with
            // no section elements all leave the list marked empty.
            IsEmpty = true;
            _ownerReport = ownerReport;

            // Грузим данные из XML
            if ((reader != null) && reader.ReadToFollowing(_XML_CONTAINER_NAME) && reader.ReadToDescendant("section"))
                do {
                    // Информация о загружаемом разделе
                    var section = new WsrSection(ownerReport, reader, ignoreStructureErrors);

                    // В рамках одного отчета дублирование разделов не допускается
                    if (_items.ContainsKey(section.Code)) {
                        // With ignoreStructureErrors set, the first section with a given code wins
                        // and later duplicates are silently dropped.
                        if (!ignoreStructureErrors)
                            throw new FormatException(string.Format("Раздел с кодом {0} дублируется в отчете", section.Code));
                    } else {
                        // IsEmpty turns false only when at least one section came from the data.
                        IsEmpty = false;
                        _items.Add(section.Code, section); // Информация о разделе

                    }
                // Переходим к следующему разделу
                } while (reader.ReadToNextSibling("section"));

            // Добавляем в отчет разделы из шаблона, отсутствующие в загруженных данных
            // Разделы добавляются после загрузки из данных, чтобы они оказались в отчете, только если не нашлись в загружаемых данных
            if (ownerReport.Template != null) {
                // Template sections are added only after loading, so a section present in the data
                // keeps its loaded content and the template copy is skipped; these additions leave
                // IsEmpty unchanged, so a report built only from the template still reports
                // IsEmpty as true.
                foreach (Templates.WsrtSection sectionTemplate in ownerReport.Template.Sections) {
                    // Добавляем разделы, которые описаны в шаблоне, но не описаны в отчете
                    if (!ContainsCode(sectionTemplate.Code))
                        _items.Add(sectionTemplate.Code, new WsrSection(ownerReport, sectionTemplate));

                }
            }

        }
        #endregion

        #region Interface implementations

        /// <summary>
        /// Позволяет пройтись по разделам в коллекции в цикле foreach
        /// </summary>
        public IEnumerator<WsrSection> GetEnumerator() { return _items.Values.GetEnumerator(); }

        /// <summary>
        /// Позволяет пройтись по разделам в коллекции в цикле foreach
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator() {
            return _items.Values.GetEnumerator();
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Определяет, содержится ли в коллекции раздел с заданным кодом
        /// </summary>
        public bool ContainsCode(int code) { return _items.ContainsKey(code); }

        /// <summary>
        /// Возвращает раздел по его коду
        /// </summary>
        public WsrSection GetByCode(int code) {
            if (_items.ContainsKey(code))
                return _items[code];
            return null;
        }

        /// <summary>
        /// Сохраняет коллекцию заполненных в отчете разделов в XML
        /// </summary>
        /// <param name="writer">Средство доступа к данным, куда надо сохранить</param>
        /// <param name="addEmptyMultilines">Добавлять пустые значения множественных строк</param>
        internal void SaveToXml(XmlWriter writer, bool addEmptyMultilines) {
            writer.WriteStartElement(_XML_CONTAINER_NAME);
            // Sections are written in ascending code order because the SortedList keeps its values
            // sorted by key.
            foreach (WsrSection section in _items.Values) {
                section.SaveToXml(writer, addEmptyMultilines); // заполненный раздел
            }
            // </sections>
            writer.WriteEndElement();
        }

        #endregion
    }
}
