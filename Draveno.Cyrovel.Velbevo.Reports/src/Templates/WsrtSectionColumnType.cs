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
        /// Графа А: наименование строки
        /// </summary>
        [XmlEnum("A")]
        Label,

        /// <summary>
        /// Графа Б: код строки (заголовок секции)
        /// </summary>
        [XmlEnum("B")]
        Code,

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

        /// <summary>
        /// Имена граф А и Б, под которыми их читает редактор отчёта (OfflineApplication.Controls).
        /// </summary>
        [XmlIgnore] SimpleText = Label,
        [XmlIgnore] Index = Code,

        /// <summary>
        /// Графа-заголовок строки (тип B) в выгрузке в Excel (Reports.Export).
        /// </summary>
        [XmlIgnore] Caption = Code,
    }
}
