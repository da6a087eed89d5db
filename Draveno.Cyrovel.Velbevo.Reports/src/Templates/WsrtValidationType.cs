using System;
using System.Xml.Serialization;

namespace Draveno.Cyrovel.Velbevo.Reports.Templates
{
    /// <summary>
    /// Тип проверки.
    /// </summary>
    [Serializable]
    public enum WsrtValidationType
    {
        /// <summary>
        /// Без проверки.
        /// </summary>
        [XmlEnum("0")] None = 0,

        /// <summary>
        /// Проверка по справочнику.
        /// </summary>
        [XmlEnum("1")] Dictionary = 1,

        /// <summary>
        /// Проверка по диапазону.
        /// </summary>
        [XmlEnum("2")] VldRange = 2,

        /// <summary>
        /// Проверка по перечислению.
        /// </summary>
        [XmlEnum("3")] VldEnum = 3,

        /// <summary>
        /// Проверка на программной основе.
        /// </summary>
        [XmlEnum("4")] VldApplication = 4,

        /// <summary>
        /// Проверка по строке регулярного выражения – в теге <c>Value</c>.
        /// </summary>
        [XmlEnum("5")] VldFilter = 5,

        /// <summary>
        /// Имя проверки по перечислению в редакторе отчёта (OfflineApplication.Controls).
        /// </summary>
        [XmlIgnore] Domain = VldEnum,
    }
}
