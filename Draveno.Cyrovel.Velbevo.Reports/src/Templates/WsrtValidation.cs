using System;
using System.Xml.Serialization;

namespace Draveno.Cyrovel.Velbevo.Reports.Templates
{
    /// <summary>
    /// Действия по обработке пустых значений или значений равных нулю
    /// </summary>
    [Serializable]
    public enum WsrtValidation
    {
        /// <summary>
        /// выполнится всегда
        /// </summary>
        [XmlEnum("always")]
        Always,

        /// <summary>
        /// запросится у пользователя (с учетом разрешения конкретного пользователя не запрашивать)
        /// </summary>
        [XmlEnum("prompt")]
        Prompt,

        /// <summary>
        /// никогда не выполнится
        /// </summary>
        [XmlEnum("skip")]
        Skip,
    }
}
