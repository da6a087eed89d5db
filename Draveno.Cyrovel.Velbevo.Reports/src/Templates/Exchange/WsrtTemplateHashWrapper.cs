/*
 * Wraps the template hash under a "template" JSON property, so the hash can be read from a
 * document whose root holds that key.
 */
using Newtonsoft.Json;

namespace Draveno.Cyrovel.Velbevo.Reports.Templates.Exchange
{
    /// <summary>
    /// Обертка хеша шаблон
    /// </summary>
    public class WsrtTemplateHashWrapper
    {
        [JsonProperty("template")]
        public WsrtTemplateHash Template { get; set; }
    }
}
