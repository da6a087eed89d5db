using System;
using System.Xml.Serialization;

namespace Draveno.Cyrovel.Velbevo.Reports.Templates
{
    /// <summary>
    /// Описывает типы строк в секционном шаблоне.
    /// </summary>
    [Serializable]
    public enum WsrtSectionRowType
    {
        /// <summary>
        /// Строка только для чтения (текст, без значений).
        /// </summary>
        [XmlEnum("C")]
        Text,

        /// <summary>
        /// Строка с входными полями.</summary>
        [XmlEnum("F")]
        SingleInput,

        /// <summary>
        /// Строка с полями, допускающими произвольное количество сущностей/объектов
        /// </summary>
        [XmlEnum("M")]
        MultipleInput,
    }
}
