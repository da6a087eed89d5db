using Draveno.Cyrovel.Velbevo.Reports.Templates;
using System;
using System.Xml;

namespace Draveno.Cyrovel.Velbevo.Reports {
    /// <summary>
    /// Элемент титульного листа отчета-ЭВФ ("название поля":"значение поля")
    /// </summary>
    public class WsrTitleItem : WsrValueContainer {
        #region Constants

        /// <summary>
        /// Имя атрибута, содержащего название поля титульного листа, в XML-формате отчета-ЭВФ
        /// </summary>
        internal const string _XML_NAME_ATTRIBUTE_NAME = "name";

        /// <summary>
        /// Имя атрибута, содержащего значение поля титульного листа, в XML-формате отчета-ЭВФ
        /// </summary>
        internal const string _XML_VALUE_ATTRIBUTE_NAME = "value";

        /// <summary>
        /// Имя элемента, содержащего данные о поле титульного листа, в XML-формате отчета-ЭВФ
        /// </summary>
        internal const string _XML_ELEMENT_NAME = "item";
        #endregion

        #region Internal fields

        /// <summary>
        /// Родительский отчет
        /// </summary>
        private readonly WsrReport _ownerReport;

        /// <summary>
        /// Шаблон поля титульного листа
        /// </summary>
        private readonly WsrtTitleItem _templateTitleItem;

        /// <summary>
        /// Название поля титульного листа
        /// </summary>
        private readonly string _name;
        #endregion

        #region Properties

        /// <summary>
        /// Возвращает родительский отчет
        /// </summary>
        public WsrReport OwnerReport {
            get { return _ownerReport; }
        }

        /// <summary>
        /// Возвращает соответствующий шаблон поля титульного листа либо null, если соответствующий шаблон отсутствует
        /// </summary>
        public WsrtTitleItem TemplateTitleItem {
            get { return _templateTitleItem; }
        }

        /// <summary>
        /// Возвращает название поля титульного листа
        /// </summary>
        public string Name {
            get { return _name; }
        }

        /// <summary>
        /// Возвращает мнемонический адрес ячейки в формате "Название_поля_титульного_листа"
        /// </summary>
        public override string Address {
            get { return Name; }
        }

        /// <summary>
        /// Возвращает название поля из шаблона, а при отсутствии шаблона - название поля титульного листа
        /// </summary>
        public override string FriendlyName {
            get {
                if (TemplateTitleItem != null)
                    return TemplateTitleItem.Name;
                return Name;
            }
        }
        #endregion

        #region Event invokers

        /// <summary>
        /// Запускает события при изменении значения ячейки
        /// </summary>
        /// <param name="oldValue">Изменяемое значение</param>
        protected override ValueChangedEventArgs OnValueChanged(string oldValue) {
            // The base class raises the item's own event first, and then the change is passed up
            // to the report.
            ValueChangedEventArgs ea = base.OnValueChanged(oldValue);
            if (_ownerReport != null)
                _ownerReport.NotifyValueChanged(this, ea);
            return ea;
        }
        #endregion

        #region Internal methods

        /// <summary>
        /// Сохраняет данные об поле в XML
        /// </summary>
        /// <param name="writer">Объект, представляющий доступ к сохранению данных в XML</param>
        internal void SaveToXml(XmlWriter writer) {
            // <item>
            writer.WriteStartElement(_XML_ELEMENT_NAME);

            // @name
            writer.WriteAttributeString(_XML_NAME_ATTRIBUTE_NAME, _name);

            // @value
            writer.WriteAttributeString(_XML_VALUE_ATTRIBUTE_NAME, _value ?? String.Empty);

            // </item>
            writer.WriteEndElement();
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Создаёт экземпляр класса на основе шаблона 
        /// </summary>
        /// <param name="ownerReport">Родительский отчет</param>
        /// <param name="templateTitleItem">Шаблон поля титульного листа</param>
        /// <exception cref="System.ArgumentNullException">Не передан обязательный параметр</exception>
        /// <exception cref="System.ArgumentException">Нарушено бизнес-правило</exception>
        internal WsrTitleItem(WsrReport ownerReport, WsrtTitleItem templateTitleItem)
            : base(null, templateTitleItem) {
            // Необходимые организационные проверки
            if (ownerReport == null)
                throw new ArgumentNullException("ownerReport", "Не передан родительский отчёт");
            if (templateTitleItem == null)
                throw new ArgumentNullException("templateTitleItem", "Не передан шаблон элемента титульного листа");

            // Бизнес-правила
            if (!ReferenceEquals(ownerReport.Template, templateTitleItem.OwnerTemplate))
                throw new ArgumentException("Шаблон элемента титульного листа отличается от шаблона отчёта");

            // Проверок на необходимость генерирования исключений больше нет - передаём управление дальше
            _ownerReport = ownerReport;
            _templateTitleItem = templateTitleItem;

            // Назначаем _name значением, заданным в шаблоне
            _name = templateTitleItem.FieldId.Trim();

            // Проверяем, было ли вообще что-то задано в шаблоне
            if (_name == String.Empty)
                throw new Exception("В шаблоне задано титульное поле без идентификатора");
        }

        /// <summary>
        /// Создаёт экземпляр класса на основе XmlReader
        /// </summary>
        /// <param name="ownerReport">Родительский отчет</param>
        /// <param name="reader">Объект, представляющий доступ к чтению данных из XML</param>
        /// <exception cref="System.ArgumentNullException">Не передан обязательный параметр</exception>
        /// <exception cref="System.Exception">Не заданы сведения о коде в загружаемых данных</exception>
        public WsrTitleItem(WsrReport ownerReport, XmlReader reader) {
            if (ownerReport == null)
                throw new ArgumentNullException("ownerReport", "Не передан родительский отчёт");
            if (reader == null)
                throw new ArgumentNullException("reader", "Не переданы данные для загрузки");

            // Необходимая привязка и код колонки
            _ownerReport = ownerReport;
            // A missing name attribute and a blank one are both rejected after trimming.
            _name = (reader.GetAttribute(_XML_NAME_ATTRIBUTE_NAME) ?? String.Empty).Trim();
            // Проверяем, было ли вообще что-то задано
            if (_name == String.Empty)
                throw new Exception("В отчёте задано титульное поле без идентификатора");

            // Получаем само значение
            _value = reader.GetAttribute(_XML_VALUE_ATTRIBUTE_NAME);

            // Соответствующий исполняемый шаблон

            if (ownerReport.Template != null) {
                // A name unknown to the template leaves the item without a template and without
                // validators, and FriendlyName then falls back to the raw name.
                _templateTitleItem = ownerReport.Template.TitleItems[_name];
                if (_templateTitleItem != null)
                    InitValidators(_templateTitleItem);
            }
        }

        #endregion
    }
}
