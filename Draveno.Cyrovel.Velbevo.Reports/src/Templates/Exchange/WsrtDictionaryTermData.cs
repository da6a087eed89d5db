namespace Draveno.Cyrovel.Velbevo.Reports.Templates.Exchange
{
    /// <summary>
    /// Модель данных значений в словаре
    /// </summary>
    public class WsrtDictionaryTermData
    {
        protected WsrtDictionaryTermData()
        {}
        /// <summary>
        /// The numeric term id becomes a string key, so 5 gives "5".
        /// </summary>
        public WsrtDictionaryTermData(WsrtDictionaryTerm term)
        {
            this.Key = term.Id.ToString();
            this.Value = term.Value;
        }
        public WsrtDictionaryTermData(string id, string value)
        {
            this.Key = id;
            this.Value = value;
        }
        /// <summary>
        /// id значения
        /// </summary>
        public string Key { get; set; }
        /// <summary>
        /// Значение
        /// </summary>
        public string Value { get; set; }
    }
}
