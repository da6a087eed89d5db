using System;
using System.Xml.Serialization;

namespace Draveno.Cyrovel.Velbevo.Reports.Templates
{
    /// <summary>
    /// Количество периодов в год.
    /// </summary>
    [Serializable]
    public enum WsrtPeriodType
    {
        /// <summary>
        /// Год (=1 интервал в году)
        /// </summary>
        [XmlEnum("1")] Annual = 1,

        /// <summary>
        /// Полугодие (=2 интервала в году)
        /// </summary>
        [XmlEnum("2")] Biannual = 2,

        /// <summary>
        /// Квартал (=4 интервала в году)
        /// </summary>
        [XmlEnum("4")] Quarterly = 4,

        /// <summary>
        /// Месяц (=12 интервалов в году)
        /// </summary>
        [XmlEnum("12")] Monthly = 12,

        /// <summary>
        /// Декада (=36 интервалов в году)
        /// </summary>
        [XmlEnum("36")] Decadely = 36,

        /// <summary>
        /// Неделя (=56 интервалов в году)
        /// </summary>
        [XmlEnum("56")] Weekly = 56,
    }
}
