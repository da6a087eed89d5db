using System;
using System.Collections.Generic;
using System.Text;

using System.Xml.Serialization;
using Draveno.Cyrovel.Velbevo.Reports.Validation;
using Draveno.Cyrovel.Velbevo.Reports.Templates;

namespace Draveno.Cyrovel.Velbevo.Reports
{
    /// <summary>
    /// Абстрактный класс который является базовым для всех классов-контейнеров для хранения значений. Значения могут иметь свойства валидации.
    /// </summary>
    public abstract class WsrValueContainer
    {
        #region Public Properties
        /// <summary>
        /// Значение ячейки
        /// </summary>
        [XmlIgnore]
        public string Value
        {
            get { return _value; }
            // Whitespace-only input is stored as null, so "" and "   " both mean an empty cell.
            set
            {
                // Упорядочиваем значения 
                if (value != null && value.Trim() == string.Empty)
                    value = null;

                if (value != null)
                {
                    // Trimming is skipped only for a section cell whose template cell has a
                    // dictionary, because such values must match dictionary entries including
                    // spaces. Title fields and other values are always trimmed.
                    WsrSectionCol wsrCol = this as WsrSectionCol;

                    // Значение выбирается из справочника - пробелы не обрезаются
                    if (wsrCol == null || wsrCol.TemplateCell == null ||
                        wsrCol.TemplateCell.Dictionary == null)
                        value = value.Trim();
                }

                // No event is raised when the normalized value equals the stored one, e.g. setting
                // " 5 " over "5".
                if (_value == value)
                    return;
                
                // Сохраняем старое значение
                string oldValue = _value;

                // Устанавливаем новое значение
                _value = value;

                // Вызываем событие "Изменилось значение"
                OnValueChanged(oldValue);
            }
        }

        /// <summary>
        /// Адрес объекта в виде дружественного имени
        /// </summary>
        /// <returns>Дружественное имя адреса, если адрес отсутствует то пустая строка</returns>
        [XmlIgnore]
        public virtual string FriendlyName
        {
            get { return Address; }
        }

        /// <summary>
        /// Адрес ячейки
        /// </summary>
        [XmlIgnore]
        public abstract string Address { get; }

        /// <summary>
        /// Set to true only when the cell's validation is done against an application or filter
        /// dictionary.
        /// </summary>
        public bool IsValidatedByDictionary { get; private set; }

        protected FilterValidator FilterValidator { get; private set; }

        #endregion

        #region Events

        /// <summary>
        /// Обработчик события "Значение ячейки изменено"
        /// </summary>
        public event ValueChangedEventHandler ValueChanged;

        #endregion

        #region Methods

        /// <summary>
        /// Проверяет значение на корректность. Вложенный код валидации вызывается в порядке добавления.
        /// </summary>
        /// <param name="value">Значение для проверки</param>
        /// <param name="isMandatoryApplicable">Применяется ли условие Mandatory (имеет значение для внутреннего использования)</param>
        /// <returns>Сообщение об ошибке или NULL если ошибок нет</returns>
        public string Validate(string value, bool isMandatoryApplicable)
        {
            // Сообщение о проверке
            string validateMessage = null;
            
            // Проинициализировали коллекцию валидаторов
            AssertInitialized();

            // Blank input counts as empty here too, so the mandatory check treats "  " like null.
            if (value != null && value.Trim() == string.Empty)
                value = null;

            // Ячейка пуста ?
            if (value == null)
            {
                // В соответствии с условиями заполнения, она обязательна к заполнению ?
                if(_isMandatory && isMandatoryApplicable)
                    return FormatMessage("поле обязательно для заполнения");

                // В принципе пустое поле доступно
                return null;
            }

            // Нет вложенного кода валидации ?
            if (_validators == null) 
                // Условия заполнения проверены, нет вложенного кода валидации значит значение верно
                return null;

            // Проверяем по всем условиям
            foreach (IValueValidator v in _validators)
            {
                // Условие не выполняется ?
                if ((validateMessage = v.Validate(value)) != null)
                    // Возвращаем сообщение с именем объекта вызвавшего ошибку
                    return FormatMessage(validateMessage);
            }

            // Все условия выполнены
            return null;
        }

        /// <summary>
        /// Проверяет значение на корректность
        /// </summary>
        /// <returns></returns>
        public string Validate()
        {
            // Validates the stored value with the mandatory rule applied.
            return Validate(_value, true);
        }
        #endregion

        #region Protected Members

        /// <summary>
        /// Инициализация свойств объекта
        /// </summary>
        /// <exception cref="WsrException">Ошибка инициализации объекта</exception>
        protected void AssertInitialized()
        {
            // Свойство инициализивано и не нужно проводить повторную инициализацию ?
            if (_validators != null)
                return;

            // Проинициализировали
            _validators = new List<IValueValidator>();

            // Это не ячейка ?
            WsrSectionCol col = this as WsrSectionCol;
            // Non-cells and cells without a template end up with an empty validator list, so any
            // non-empty value passes.
            if (col == null || col.TemplateCell == null)
                return;

            // Ячейка обязательна в дополнительных строках многострочного раздела или по условию шаблона
            if ((col.OwnerRow.IsMultiline && col.SpecificIndex > 0) ||
                (col.TemplateCell.InputType == WsrtInputType.Mandatory))
                _isMandatory = true;

            // Добавляем валидатор формата
            try
            {
                // A format of type Unknown adds no format check. Construction errors are swallowed,
                // leaving the cell without format validation.
                if (col.TemplateCell.CellFormat != null && col.TemplateCell.CellFormat.FormatType != WsrtCellFormatType.Unknown)
                {
                    AddValidator(new FormatValidator(col.TemplateCell.CellFormat));
                }
            }
            catch
            {
            }
            
            // Проверяем зависимости
            IValueValidator valueValidator = null;
            try
            {
                // At most one dependency validator is added, and it runs after the format
                // validator. If its constructor throws, it is skipped silently.
                switch (col.TemplateCell.ValidationType)
                {
                    case WsrtValidationType.Dictionary:

                        // Подразумевается выбор из справочника
                        if (col.TemplateCell.Dictionary != null)
                            valueValidator = new DictionaryValidator(col.TemplateCell);
                        break;
                    case WsrtValidationType.VldRange:
                        // An empty range clause adds no range check.
                        if (!string.IsNullOrEmpty(col.TemplateCell.ValidationClause))
                            valueValidator = new RangeValidator(col.TemplateCell.ValidationClause, col.TemplateCell.CellFormat);
                        break;

                    case WsrtValidationType.VldEnum:
                        valueValidator = new EnumValidator(col.TemplateCell.ValidationClause);
                        break;

                    case WsrtValidationType.VldApplication:
                        // Set before the validator is built, so it stays true even if the
                        // constructor throws.
                        IsValidatedByDictionary = true;
                        valueValidator = new ApplicationValidator(col.TemplateCell);
                        break;

                    case WsrtValidationType.VldFilter:
                        IsValidatedByDictionary = true;
                        // Kept in FilterValidator so derived classes can reach the same instance
                        // that validates the value.
                        var fVal = new FilterValidator(col);
                        FilterValidator = fVal;
                        valueValidator = fVal;
                        break;
                }
            }
            catch
            {
            }

            // Valiation type set ?
            if (valueValidator != null)
                AddValidator(valueValidator);
        }

        /// <summary>
        /// Вызывает событие "Значение ячейки изменено"
        /// </summary>
        /// <returns>Параметр события</returns>
        protected virtual ValueChangedEventArgs OnValueChanged(string oldValue)
        {
            // Событие определено ?
            ValueChangedEventHandler handler = ValueChanged;
            // The handler is copied to a local first, so a subscriber removed on another thread
            // cannot cause a null call. Returns null when no one is subscribed.
            if (handler != null)
            {
                // Формируем аргументы события
                ValueChangedEventArgs args = new ValueChangedEventArgs();
                args.OldValue = oldValue;

                // Вызываем событие
                handler(this, args);

                // Возвращаем аргумент события
                return args;
            }
            return null;
        }

        #endregion

        #region Private Members

        /// <summary>
        /// Добавляет объект проверки значения
        /// </summary>
        /// <param name="validator">Объект проверки значения</param>
        void AddValidator(IValueValidator validator)
        {
            // Коллекция не определена ?
            if (_validators == null)
                _validators = new List<IValueValidator>();

            // Добавляем
            _validators.Add(validator);
        }

        /// <summary>
        /// Форматирует сообщение об ошибке добавляя к нему имя объекта вызвавшего ошибку
        /// </summary>
        /// <param name="message">Сообщения об ошибке</param>
        /// <returns>Отформатированное сообщение об ошибке</returns>
        string FormatMessage(string message)
        {
            // Prefixes the friendly name when one exists. For example, an address "A1" and the
            // message "x" give "A1: x".
            StringBuilder result = new StringBuilder();

            if (!string.IsNullOrEmpty(FriendlyName))
                result.AppendFormat("{0}: ", FriendlyName);

            result.Append(message);

            return result.ToString();
        }
        #endregion

        #region Constructors

        protected WsrValueContainer()
        {
        }

        /// <summary>
        /// Validators are not built here; AssertInitialized builds them lazily on first validation.
        /// </summary>
        protected WsrValueContainer(string value)
        {
            IsValidatedByDictionary = false;
            _value = value;
        }
        protected WsrValueContainer(string value, WsrtTitleItem templateTitleItem)
        {
            IsValidatedByDictionary = false;
            _value = value;
            // Title fields get their validators at construction. AssertInitialized then sees a
            // non-null list and adds nothing more.
            InitValidators(templateTitleItem);
        }
        
        protected void InitValidators(WsrtTitleItem templateTitleItem)
        {
            // The mandatory check always comes first, so later validators can assume it ran.
            _validators = new List<IValueValidator>();

            // добавляем валидатор обязательности заполнения
            _validators.Add(new MandatoryValidator());

            bool matched = false;
            foreach (var pair in FieldValidators)
            {
                // A substring match, so a field id such as "org_okpo" takes the "okpo" validator.
                // Only the first matching key in dictionary enumeration order is used. Keys with
                // null validators still stop the search, which keeps names like "phone" from
                // getting the object's OKPO check.
                if (templateTitleItem.FieldId.IndexOf(pair.Key, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    matched = true;
                    if (pair.Value != null)
                        _validators.Add(pair.Value);
                    break;
                }
            }

            //для поля объекта отчёта без иного валидатора добавляем проверку кода ОКПО
            //и делаем поле обязательным для заполнения
            if (templateTitleItem.FieldId == templateTitleItem.OwnerTemplate.Object)
                if (!matched)// нет совпадений с другими заранее заготвленными идентификаторами ?
                {
                    // Only when no key matched at all, so the object field, for example "okpo" or
                    // an id with no known key, gets the OKPO pattern and becomes mandatory.
                    _validators.Add(FieldValidators["okpo"]);
                    _isMandatory = true;
                }

            //Для начального списка полей титула - проверяется наличие заполненного справочника для поля титула
            if (!string.IsNullOrEmpty(templateTitleItem.DictionaryId))
                if (templateTitleItem.OwnerTemplate.Dictionaries != null)
                    if (templateTitleItem.OwnerTemplate.Dictionaries.GetById(templateTitleItem.DictionaryId) != null)
                        _validators.Add(new DictionaryValidator(templateTitleItem));
        }

        #endregion
        #region Private Members
        /// <summary>
        /// Значение ячейки
        /// </summary>
        protected string _value;

        /// <summary>
        /// Обязательное заполнение данных;
        /// </summary>
        protected bool _isMandatory;

        /// <summary>
        /// Проверки ячейки
        /// </summary>
        protected List<IValueValidator> _validators = null;

        /// <summary>
        /// Shared static instances used by every title field, so these validators must hold no
        /// per-value state. A null entry means no pattern check for that field kind.
        /// </summary>
        internal static Dictionary<string, IValueValidator> FieldValidators = new Dictionary<string, IValueValidator>()
        {
            { "okpo", new RegularExpressionValidator("^[0-9]{1,14}$", "Код ОКПО должен содержать только цифры, от 1 до 14 знаков (включая лидирующие нули)") },
            { "okato", new RegularExpressionValidator("^[0-9]{2,11}$", "Код ОКАТО должен содержать только цифры, от 2 до 11 знаков (включая лидирующие нули)") },
            { "okved", new RegularExpressionValidator("^([0-9]{2})(\\.[0-9]{2}){0,1}(\\.[0-9]{1,2}){0,1}$", "Код ОКВЭД должен содержать только цифры и точки, от 2 до 8 знаков, в формате xx.xx.xx") },
            { "okfs", new RegularExpressionValidator("^[1-9][0-9]$", "Код ОКФС должен содержать ровно две цифры, без лидирующих нулей") },
            { "okcm", new RegularExpressionValidator("^[0-9]{1,3}$", "Код ОКСМ должен содержать только цифры, от 1 до 3 знаков (включая лидирующие нули)") },
            { "name", null },
            { "phone", null },
            { "leader_fio", null },
            { "responsible_fio", null },
            { "responsible_post", null }
        };

        #endregion
    }
}
