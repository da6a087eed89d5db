using System;
using System.Xml.Serialization;

namespace Draveno.Cyrovel.Velbevo.Reports.Templates
{
    /// <summary>
    /// Признак обязательности ввода значения в ячейку по нормативному документу
    /// </summary>
    [Serializable]
    public enum WsrtInputType
    {
        /// <summary>
        /// ячейка с автоматической простановкой значения или с текстом-заголовком
        /// </summary>
        [XmlEnum("0")]
        ReadOnly,

        /// <summary>
        /// ячейка, требующая обязательного введения в нее значения
        /// </summary>
        [XmlEnum("1")]
        Mandatory,

        /// <summary>
        /// ячейка, допускающая "пропуск" в заполнении
        /// </summary>
        [XmlEnum("2")]
        Optional,

        /// <summary>
        /// Имя ячейки без ввода в редакторе отчёта (OfflineApplication.Controls).
        /// </summary>
        [XmlIgnore] Controll = ReadOnly,

        /// <summary>
        /// Ячейка с текстом-заголовком в выгрузке в Excel (Reports.Export).
        /// </summary>
        [XmlIgnore] Text = ReadOnly,
    }
}
