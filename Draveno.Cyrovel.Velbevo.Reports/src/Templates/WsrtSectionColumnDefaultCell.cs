using System;
using System.ComponentModel;
using System.Threading;
using System.Xml.Serialization;

namespace Draveno.Cyrovel.Velbevo.Reports.Templates
{
    /// <summary>
    /// Умолчания для их переопределения в ячейках столбца
    /// </summary>
    [XmlInclude(typeof(WsrtSectionCell))]
    public class WsrtSectionColumnDefaultCell
    {
        /// <summary>
        /// Caches for the lookups below; each is refreshed when its code or id no longer matches,
        /// so changing the code after load is picked up.
        /// </summary>
        protected WsrtSectionColumn _column;

        protected WsrtDictionary _dictionary;

        protected WsrtDictionary _validationDictionary;

        [XmlIgnore]
        private WsrtCellFormat _cellFormat;

        /// <summary>
        /// Получить родительский шаблон
        /// </summary>
        [XmlIgnore]
        public WsrtTemplate OwnerTemplate
        {
            get { return OwnerSection.OwnerTemplate; }
        }

        /// <summary>
        /// Получить родительский раздел
        /// </summary>
        [XmlIgnore]
        public virtual WsrtSection OwnerSection
        {
            get { return OwnerColumn.OwnerSection; }
        }

        /// <summary>
        /// Получить или задать столбец-владелец ячейки
        /// </summary>
        [XmlIgnore]
        public WsrtSectionColumn OwnerColumn { get; set; }

        /// <summary>
        /// Получить или задать код столбца, связав его со столбцом данных
        /// (атрибут тэга cell)
        /// (атрибут поддерживает синтаксис разделов: section="1" cell="GUID")
        /// </summary>
        [XmlAttribute("column")]
        public string ColumnCode { get; set; }

        /// <summary>
        /// Получить или задать строку-владельца ячейки
        /// </summary>
        [XmlIgnore]
        public virtual WsrtSectionRow OwnerRow { get; set; }

        /// <summary>
        /// Получить ассоциированный столбец данных
        /// </summary>
        [XmlIgnore]
        public WsrtSectionColumn Column
        {
            get
            {
                // Empty code clears the cache so a later code change does not return a stale
                // column.
                if (String.IsNullOrEmpty(ColumnCode))
                {
                    _column = null;
                }
                else if (_column == null || _column.Code != ColumnCode)
                {
                    // Needs links set, since OwnerSection goes through OwnerColumn or, for a cell,
                    // OwnerRow; a code missing from the section yields null and is looked up again
                    // on each read.
                    _column = OwnerSection.Columns.GetByCode(ColumnCode);
                }
                return _column;
            }
        }

        /// <summary>
        /// Получить или задать подстановочную таблицу для значения по умолчанию
        /// (атрибут тэга cell)
        /// (атрибут поддерживает синтаксис разделов: section="1" cell="GUID")
        /// </summary>
        [XmlAttribute("dic")]
        public string DictionaryId { get; set; }

        /// <summary>
        /// Получить единственную подстановочную таблицу для значения по умолчанию
        /// </summary>
        [XmlIgnore]
        public WsrtDictionary Dictionary
        {
            get
            {
                if (String.IsNullOrEmpty(DictionaryId))
                {
                    _dictionary = null;
                }
                else if (_dictionary == null || _dictionary.Id != DictionaryId)
                {
                    // The true argument is passed straight to the template's lookup; an unknown id
                    // that returns null is retried on each read.
                    _dictionary = OwnerTemplate.Dictionaries.GetById(DictionaryId, true);
                }
                return _dictionary;
            }
        }

        /// <summary>
        /// Получить или задать формат ячейки
        /// (атрибут тэга cell)
        /// </summary>
        [XmlAttribute("format")]
        public string Format { get; set; }

        [XmlIgnore]
        public WsrtCellFormat CellFormat
        {
            get
            {
                // Built once; a later change to Format is not reflected, unlike Column and
                // Dictionary.
                if (_cellFormat == null)
                {
                    var cellFormat = Format != null ? new WsrtCellFormat(Format) : new WsrtCellFormat();
                    // Only the first format built by racing threads is published.
                    Interlocked.CompareExchange(ref _cellFormat, cellFormat, null);
                }

                return _cellFormat;
            }
        }

        /// <summary>
        /// Получить или задать значение по умолчанию
        /// (атрибут тэга cell)
        /// </summary>
        [XmlAttribute("default")]
        public string DefaultValue { get; set; }

        /// <summary>
        /// Получить или задать тип доступа [Optional - необходимо заполнить],
        /// [Required - обязательно для заполнения],
        /// [Protected - отображается, но защищено от заполнения],
        /// [Deny - недоступно]
        /// (атрибут тэга cell)
        /// </summary>
        [XmlAttribute("inputType")]
        public WsrtInputType InputType { get; set; }

        /// <summary>
        /// Получить или задать тип проверки данных (cell)
        /// </summary>
        [XmlAttribute("vldType")]
        [DefaultValue(WsrtValidationType.None)]
        public WsrtValidationType ValidationType { get; set; }

        [XmlAttribute("vld")]
        public string ValidationClause { get; set; }

        [XmlIgnore]
        public WsrtDictionary ValidationDictionary
        {
            get
            {
                // Only VldApplication with a clause uses its own lookup; every other case falls
                // back to the default-value lookup, which may be null.
                if (ValidationType == WsrtValidationType.VldApplication && !String.IsNullOrEmpty(ValidationClause))
                {
                    if (_validationDictionary == null || _validationDictionary.Id != ValidationClause)
                    {
                        _validationDictionary = OwnerTemplate.Dictionaries.GetById(ValidationClause, true);
                    }
                    // Переопределение подстановочной таблицы от ячейки может привести
                    // к тому, что ссылка на таблицу будет NULL.
                    // Значит надо вернуть дефолтную таблицу.
                    if (_validationDictionary == null)
                    {
                        return Dictionary;
                    }
                }
                else
                {
                    return Dictionary;
                }

                return _validationDictionary;
            }
        }

        /// <summary>
        /// Only used for a column's default cell; a cell sets OwnerRow instead, so its OwnerColumn
        /// stays null.
        /// </summary>
        internal void UpdateInternalLinks(WsrtSectionColumn owner)
        {
            OwnerColumn = owner;
        }

        /// <summary>
        /// Defaults that apply when the XML attributes are absent.
        /// </summary>
        public WsrtSectionColumnDefaultCell()
        {
            InputType = WsrtInputType.Optional;
            ValidationType = WsrtValidationType.None;
        }
    }
}
