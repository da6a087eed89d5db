using System;
using System.Xml.Serialization;

namespace Draveno.Cyrovel.Velbevo.Reports.Templates
{

    /// <summary>
    /// Столбец раздела
    /// </summary>
    public class WsrtSectionColumn
    {
        /// <summary>
        /// Size of the array from GetSpecificColumns; valid specific indexes are 1 through this
        /// value.
        /// </summary>
        public const int SpecificColumnCount = 3;

        [XmlIgnore]
        private string _specificFieldId;

        /// <summary>
        /// Получить родительский шаблон
        /// </summary>
        public WsrtTemplate OwnerTemplate
        {
            // Throws until UpdateInternalLinks has set OwnerSection.
            get { return OwnerSection.OwnerTemplate; }
        }

        /// <summary>
        /// Получить родительский раздел
        /// </summary>
        [XmlIgnore]
        public WsrtSection OwnerSection { get; set; }

        [XmlElement("default-cell")]
        public WsrtSectionColumnDefaultCell DefaultCell { get; set; }

        /// <summary>
        /// Получить или задать код столбца
        /// (атрибут тэга column)
        /// </summary>
        [XmlAttribute("code")]
        public string Code { get; set; }

        /// <summary>
        /// Получить или задать тип столбца
        /// (атрибут тэга column)
        /// </summary>
        [XmlAttribute("type")]
        public WsrtSectionColumnType ColumnType { get; set; }

        /// <summary>
        /// Получить или задать номер графы
        /// (атрибут тэга column)
        /// </summary>
        [XmlAttribute("nb")]
        public string _Nb { get; set; }

        /// <summary>
        /// Получить или задать идентификатор графы
        /// (атрибут тэга column)
        /// </summary>
        [XmlAttribute("id")]
        public string _Id { get; set; }

        /// <summary>
        /// Получить или задать тип специфики
        /// (атрибут тэга column)
        /// </summary>
        [XmlAttribute("fld")]
        public string SpecificFieldId
        {
            // Null or empty stays as before, so SpecificIndex stays 0 for columns without a fld
            // attribute.
            get { return _specificFieldId; }
            set
            {
                if (!String.IsNullOrEmpty(value))
                {
                    _specificFieldId = value;
                    int specIndex = 0;
                    // The first character is skipped and the rest must be an integer, e.g. "s2"
                    // gives 2; a one-character value parses an empty string and throws.
                    if (!Int32.TryParse(_specificFieldId.Substring(1), out specIndex))
                    {
                        throw new Exception("Неверный формат имени столбца специфики: " + value);
                    }
                    // Outside 1..SpecificColumnCount the index would fall outside the array in
                    // GetSpecificColumns.
                    if (specIndex < 1 || specIndex > SpecificColumnCount)
                    {
                        throw new Exception("Недопустимый номер специфики: " + value + " (" + specIndex + ")");
                    }
                    SpecificIndex = specIndex;
                }
            }
        }

        [XmlIgnore]
        public int SpecificIndex { get; protected set; }

        /// <summary>
        /// Получить или задать название столбца
        /// (атрибут тэга column)
        /// </summary>
        [XmlAttribute("name")]
        public string Name { get; set; }

        /// <summary>
        /// Получить или задать выражение признака неактивности
        /// (атрибут тэга column)
        /// </summary>
        [XmlAttribute("pr_inp")]
        public string InactiveClause { get; set; }

        /// <summary>
        /// Specific columns are checked here rather than at parse time because fld may be absent
        /// from the XML, leaving SpecificIndex at 0.
        /// </summary>
        internal void UpdateInternalLinks(WsrtSection owner)
        {
            OwnerSection = owner;

            if (ColumnType == WsrtSectionColumnType.Specific)
            {
                if (SpecificIndex <= 0 || SpecificIndex > SpecificColumnCount)
                {
                    throw new Exception(String.Format("Для столбца-специфики {0} в разделе {1} не задана или задана некорректно специфика ({2})",
                                                       Code, OwnerSection.Code, SpecificFieldId));
                }
            }

            // The default cell is optional; when absent, rows without their own cell get no lookup
            // in GetSpecificCodes.
            if (DefaultCell != null)
            {
                DefaultCell.UpdateInternalLinks(this);
            }
        }
    }
}
