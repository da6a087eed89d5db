using Newtonsoft.Json;

namespace Draveno.Cyrovel.Velbevo.Reports.Templates.Exchange
{
    /// <summary>
    /// Модель ячейки шаблона в формате JSON
    /// </summary>
    public class WsrtTemplateCellHash
    {
        /// <summary>
        /// Код колонки
        /// </summary>
        [JsonProperty("column")]
        public string Column { get; set; }
        /// <summary>
        /// Формат ячейки
        /// </summary>
        [JsonProperty("format")]
        public string Format { get; set; }
    }
}
