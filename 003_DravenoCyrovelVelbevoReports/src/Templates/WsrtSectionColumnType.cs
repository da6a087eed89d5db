using System;
using System.Xml.Serialization;

namespace Draveno.Cyrovel.Velbevo.Reports.Templates
{
    /// <summary>
    /// Типы колонок секционного шаблона.
    /// </summary>
    [Serializable]
    public enum WsrtSectionColumnType
    {
        /// <summary>
        /// Колонки, в которых хранится заголовок секции
        /// </summary>
        [XmlEnum("B")]
        Header,

        /// <summary>
        /// Колонки, в которых хранится значение для секции
        /// </summary>
        [XmlEnum("Z")]
        Value,

        /// <summary>
        /// Колонки со специфической обработкой в секции.
        /// </summary>
        [XmlEnum("S")]
        Specific,

        /// <summary>
        /// Колонки для отображения в секции.
        /// </summary>
        [XmlEnum("V")]
        View,
    }
}
