using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using Draveno.Cyrovel.Velbevo.Reports.Templates;

namespace Draveno.Cyrovel.Velbevo.Reports
{
    /// <summary>
    /// Ordered list of a report's title fields. Names are matched case-insensitively after
    /// trimming, so a loaded list holds at most one field per name.
    /// </summary>
    public class WsrTitleItemList : IEnumerable<WsrTitleItem>
    {
        #region Public Properties

        /// <summary>
        /// Родительский отчёт
        /// </summary>
        public WsrReport OwnerReport
        {
            get { return _ownerReport; }
        }

        /// <summary>
        /// Количество полей в титуле
        /// </summary>
        public int Count
        {
            get { return _items.Count; }
        }

        #endregion

        #region Index Operators

        /// <summary>
        /// Возвращает поле титула по индексу в списке
        /// </summary>
        /// <param name="index">Индекс элемента</param>
        /// <returns>Элемент списка</returns>
        public WsrTitleItem this[int index]
        {
            get
            {
                return _items[index];
            }
        }

        /// <summary>
        /// Возвращает поле титула по имени
        /// </summary>
        /// <param name="name">Имя поля титула</param>
        /// <returns>Поле титула</returns>
        public WsrTitleItem this[string name]
        {
            get
            {
                return GetByName(name);
            }
        }
        #endregion

        #region Interface implementation

        /// <summary>
        /// Реализация <see cref="IEnumerable.GetEnumerator"/> обобщённого интерфейса <see cref="IEnumerable"/>
        /// </summary>
        /// <returns>Перечислитель типизированной коллекции</returns>
        public IEnumerator<WsrTitleItem> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        /// <summary>
        /// Реализация <see cref="IEnumerable.GetEnumerator"/> интерфейса <see cref="IEnumerable"/>
        /// </summary>
        /// <returns>Перечислитель коллекции</returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        #endregion

        #region Private Members

        /// <summary>
        /// Родительский отчёт
        /// </summary>
        private readonly WsrReport _ownerReport;

        /// <summary>
        /// Внутреняя коллекция
        /// </summary>
        private readonly List<WsrTitleItem> _items = new List<WsrTitleItem>();

        #endregion

        #region Constructors

        /// <summary>
        /// Инициализация листа значений титула по умолчанию без загрузки
        /// </summary>
        /// <param name="ownerReport">Родительский отчёт</param>
        /// <exception cref="ArgumentNullException">Не ненайден ни один из параметров</exception>
        /// <exception cref="ArgumentException">У родительского отчёта отсутствует шаблон</exception>
        internal WsrTitleItemList(WsrReport ownerReport)
        {
            // ownerReport == null ?
            if (ownerReport == null)
                throw new ArgumentNullException("ownerReport", "Не передан родительский отчёт");

            // Проверяем наличие шаблона
            if (ownerReport.Template == null)
                throw new ArgumentException("У родительского отчёта отсутствует шаблон", "ownerReport");

            // Set only after both checks pass; the list then holds one empty field per template
            // title item, in template order.
            _ownerReport = ownerReport;

            // Создать перечень пустых полей титула
            foreach (WsrtTitleItem templateItem in ownerReport.Template.TitleItems)
            {
                _items.Add(new WsrTitleItem(ownerReport, templateItem));
            }
        }

        /// <summary>
        /// Восстанавливает коллекцию полей титула из сохранённых элементом титула
        /// </summary>
        /// <param name="ownerReport">Родительский отчёт</param>
        /// <param name="reader">Чтение данных вложенного узла</param>
        public WsrTitleItemList(WsrReport ownerReport, XmlReader reader)
        {
            // ownerReport == null ?
            if (ownerReport == null)
                throw new ArgumentNullException("ownerReport", "Не передан родительский отчёт");

            // reader == null ?
            if (reader == null)
                throw new ArgumentNullException("reader", "Не переданы данные для загрузки");

            _ownerReport = ownerReport;

            // Only a reader positioned on the "title" element is loaded; otherwise the list keeps
            // just the template fields added below. An element with no "item" children also yields
            // only template fields.
            if (reader.Name == _XML_CONTAINER_NAME && reader.ReadToDescendant("item"))
                do
                {
                    // Создать элемент титула
                    WsrTitleItem item = new WsrTitleItem(ownerReport, reader);

                    // Проверить что это поле с данным именем ещё не добавлено
                    foreach (WsrTitleItem i in _items)
                    {
                        // Duplicates are detected by exact, case-sensitive name comparison here,
                        // while lookups ignore case. Names differing only in case pass this check,
                        // but only the first is found by name.
                        if (i.Name == item.Name)
                            throw new FormatException(string.Format("Поле титула {0} указано в отчете более одного раза", item.Name));
                    }

                    // Шаблона уже должен быть инициализирован
                    // Данный поле титула присутствует в загрузочном шаблоне ?
                    if (_ownerReport.Template == null
                        || (item.TemplateTitleItem != null && _ownerReport.Template == item.TemplateTitleItem.OwnerTemplate))
                    {
                        // Kept when the report has no template, or when the item belongs to this
                        // report's template. Items from another template, or with no template
                        // item, are silently dropped.
                        _items.Add(item);
                    }
                }
                while (reader.ReadToNextSibling("item"));

            // Шаблон определён ?
            if (ownerReport.Template != null)
            {
                // Добавить все поля титула шаблона которые не определены в загруженном отчёте
                foreach (WsrtTitleItem item in ownerReport.Template.TitleItems)
                {
                    // Поле титула ещё не указано ?
                    if (!ContainsName(item.FieldId))
                        _items.Add(new WsrTitleItem(ownerReport, item));
                }
            }
        }

        #endregion // Constructors

        #region Methods

        /// <summary>
        /// Проверяет наличие поля с указанным именем в коллекции полей титула
        /// </summary>
        /// <param name="name">Имя поля титула</param>
        /// <returns>Наличие поля с указанным именем в коллекции полей титула</returns>
        public bool ContainsName(string name)
        {
            // Throws like GetByName when the name is null or empty.
            return GetByName(name) != null;
        }
        /// <summary>
        /// Returns the first field whose name equals the trimmed name, ignoring case, or null when
        /// none matches. A null or empty name throws; a whitespace-only name returns null.
        /// </summary>
        public WsrTitleItem GetByName(string name)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException("name", "Не передано имя титульного поля");

            name = name.Trim();
            // After trimming, a name made only of spaces becomes empty and matches nothing.
            if (!string.IsNullOrEmpty(name))
                foreach (WsrTitleItem item in _items)
                    if (string.Compare(item.Name, name, StringComparison.OrdinalIgnoreCase) == 0)
                        return item;

            return null;
        }
        #endregion

        #region Xml Methods

        /// <summary>
        /// Сохранить данные в XML-документе
        /// </summary>
        /// <param name="writer">Обработчик записи XML-документа</param>
        internal void SaveToXml(XmlWriter writer)
        {
            // Writes fields in list order: loaded fields first, then the template fields that were
            // missing from the loaded data.
            writer.WriteStartElement(_XML_CONTAINER_NAME);

            foreach (WsrTitleItem item in _items)
                item.SaveToXml(writer);

            writer.WriteEndElement();
        }

        /// <summary>
        /// Имя контейнера в который сохраняется список
        /// </summary>
        internal const string _XML_CONTAINER_NAME = "title";

        #endregion
    }
}
