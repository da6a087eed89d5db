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

        /// <summary>
        /// Имена, под которыми типы строк читает редактор отчёта (OfflineApplication.Controls).
        /// </summary>
        [XmlIgnore] Empty = Text,
        [XmlIgnore] Simple = SingleInput,
        [XmlIgnore] MultilineOpen = MultipleInput,

        /// <summary>
        /// Имена, под которыми типы строк читает выгрузка в Excel (Reports.Export).
        /// </summary>
        [XmlIgnore] Plain = Text,
        [XmlIgnore] OneTypeRow = SingleInput,
        [XmlIgnore] Multiline = MultipleInput,
    }
}
