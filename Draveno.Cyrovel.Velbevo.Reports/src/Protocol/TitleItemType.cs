using System;
using System.Xml.Serialization;

namespace Draveno.Cyrovel.Velbevo.Reports.Protocol
{
    /// <summary>
    /// Описывает перечень возможных элементов титульной информации (шапки) отчета, использующийся в протоколе
    /// </summary>
    [Serializable]
    public enum TitleItemType
    {
        /// <summary>
        /// The member names are identical to their XML names, so renaming a member also changes the
        /// value that is written.
        /// </summary>
        [XmlEnum("dt_send")] dt_send,
        [XmlEnum("dt_load")] dt_load,
        [XmlEnum("ko")] ko,
        [XmlEnum("form_code")] form_code,
        [XmlEnum("file")] file,
        [XmlEnum("form_name")] form_name,
        [XmlEnum("year")] year,
        [XmlEnum("period")] period,
        [XmlEnum("obj")] obj,
    }
}
