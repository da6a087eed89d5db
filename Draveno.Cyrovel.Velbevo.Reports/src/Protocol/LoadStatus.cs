using System;
using System.Xml.Serialization;

namespace Draveno.Cyrovel.Velbevo.Reports.Protocol
{
    /// <summary>
    /// Описывает коды, которые могут быть записаны в значении атрибута LoadStatus
    /// </summary>
    [Serializable]
    public enum LoadStatus
    {
        /// <summary>
        /// The XmlEnum names are the values written to and read from the LoadStatus attribute.
        /// Renaming a member is safe, but changing a string breaks existing protocols.
        /// </summary>
        [XmlEnum("systemNotReady")] SystemNotReady,                 // Система не готова принимать данные
        [XmlEnum("notXml")] NotXml,                                 // Не XML-формат
        [XmlEnum("draftReport")] DraftReport,
        [XmlEnum("xmlSchema")] XmlSchema,                           // XML не соответствует XML-схеме
        [XmlEnum("attributMissing")] AttributMissing,               // Одного из обязательных атрибутов нет
        [XmlEnum("wrongPeriod")] WrongPeriod,                       // Неверный период

        // Далее коды, содержащиеся в системном сообщении
        [XmlEnum("SQLXMLerror")] SQLXMLerror,
        /// <summary>
        /// The serialized names are not uniform in casing. They must be matched exactly as they are
        /// written.
        /// </summary>
        [XmlEnum("referenceTitle")] ReferenceTitle,
        [XmlEnum("missingKO")] MissingKO,
        [XmlEnum("XSLT")] XSLT,
        [XmlEnum("SQL")] SQL,
        [XmlEnum("dataError")] DataError,                           // Ошибки в данных
        [XmlEnum("systemError")] SystemError,                       // Ошибки в работе системы
        [XmlEnum("other")] Other                                    // Все другие случаи
    }
}
