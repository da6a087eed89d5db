using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Draveno.Cyrovel.Velbevo.Reports.Protocol
{
    /// <summary>
    /// Результаты проверки страницы
    /// </summary>
    [Serializable]
    public class Group
    {
        /// <summary>
        /// тип группы проверок
        /// </summary>
        [XmlAttribute("type")]
        public ProtocolStatus Type { get; set; }

        /// <summary>
        /// текст сообщения
        /// </summary>
        [XmlAttribute("msg")]
        public string Msg { get; set; }

        /// <summary>
        /// список проверок
        /// </summary>
        [XmlElement("control")]
        public List<Control> Controls { get; set; }

        /// <summary>
        /// Протокол загрузки
        /// </summary>
        [XmlElement("load")]
        public List<Load> Loads { get; set; }
    }
}
