using System;
using System.Xml.Serialization;

namespace Draveno.Cyrovel.Velbevo.Reports.Protocol
{
    /// <summary>
    /// Протокол загрузки
    /// </summary>
    [Serializable]
    public class Load
    {
        /// <summary>
        /// Код загрузки
        /// </summary>
        [XmlAttribute("type")]
        public LoadStatus Type { get; set; }

        /// <summary>
        /// Сообщение
        /// </summary>
        [XmlAttribute("msg")]
        public string Msg { get; set; }
    }
}
