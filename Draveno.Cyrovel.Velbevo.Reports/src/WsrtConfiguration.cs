/*
 * Holds process-wide dictionary settings through one shared instance; the setters are instance
 * methods that write static properties and return that same instance, so calls can be chained from
 * Instanse.
 */
using System;
using Draveno.Cyrovel.Velbevo.Reports.Dictionaries;

namespace Draveno.Cyrovel.Velbevo.Reports
{
    /// <summary>
    /// Конфигция для работы с системой WSR
    /// </summary>
    public class WsrtConfiguration
    {
        private WsrtConfiguration()
        {
            // The query provider gets a default here; the dictionary loader has none and stays
            // null until SetDictionaryLoader is called.
            DictionaryQueryProvider = new DefaultDictionaryQueryProvider();
        }

       static WsrtConfiguration s_configuration = new WsrtConfiguration();

        public WsrtConfiguration SetDictionaryLoader(IDictionaryLoader dictLoader)
        {
            // Null is refused, so once set the loader can be replaced but never cleared back to
            // null.
            if (dictLoader == null)
                throw new ArgumentNullException("dictLoader");

            DictionaryLoader = dictLoader;
            return this;
        }
        public WsrtConfiguration SetDictionaryQueryProvider(IDictionaryQueryProvider provider)
        {
            if (provider == null)
                throw new ArgumentNullException("provider");

            DictionaryQueryProvider = provider;
            return this;
        }

        #region Public Properties
        /// <summary>
        /// Объект для загрузки справочников
        /// </summary>
        internal static IDictionaryLoader DictionaryLoader { get; private set; }

        /// <summary>
        /// Объект преобразования запросов справочников через внешнее хранилище
        /// </summary>
        internal static IDictionaryQueryProvider DictionaryQueryProvider { get; private set; }
        

        public static WsrtConfiguration Instanse
        {
            get { return s_configuration; }
        }
        #endregion
    }
}
