using System.Xml.Serialization;

namespace Draveno.Cyrovel.Velbevo.Reports.Templates
{
    /// <summary>
    /// Ячейка
    /// </summary>
    [XmlRoot("cell")]
    public class WsrtSectionCell : WsrtSectionColumnDefaultCell
    {
        /// <summary>
        /// Получить родительский шаблон
        /// </summary>
        [XmlIgnore]
        public WsrtTemplate OwnerTemplate
        {
            // Reaches the template through the row, so UpdateInternalLinks must have set OwnerRow
            // first.
            get { return OwnerSection.OwnerTemplate; }
        }

        /// <summary>
        /// Получить родительский раздел
        /// </summary>
        [XmlIgnore]
        public override WsrtSection OwnerSection
        {
            // Unlike a column default cell, a cell finds its section through its row rather than
            // through a column.
            get { return OwnerRow.OwnerSection; }
        }

        /// <summary>
        /// Получить строку-владельца ячейки
        /// </summary>
        [XmlIgnore]
        public override WsrtSectionRow OwnerRow { get; set; }

        /// <summary>
        /// Получить или задать выражение признака неактивности
        /// </summary>
        [XmlAttribute("pr_inp")]
        public string InactiveClause { get; set; }

        /// <summary>
        /// Called from the row's cell list; until then OwnerRow is null and every Owner* getter
        /// throws.
        /// </summary>
        internal void UpdateInternalLinks(WsrtSectionRow owner)
        {
            OwnerRow = owner;
        }

        /// <summary>
        /// Same defaults as the base constructor, which are kept when the XML omits inputType or
        /// vldType.
        /// </summary>
        public WsrtSectionCell()
        {
            InputType = WsrtInputType.Optional;
            ValidationType = WsrtValidationType.None;
        }
    }
}
