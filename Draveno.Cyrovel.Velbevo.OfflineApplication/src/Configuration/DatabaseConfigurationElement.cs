/*
 * Defines the nested elements of the offlineConfiguration section: database connection, report
 * editor autosave, TOGS details and proxy. Each property reads and writes the ConfigurationElement
 * indexer under its attribute name. When the attribute is absent from the file, the DefaultValue
 * declared on the property is returned, so string properties give "" rather than null. Every class
 * overrides IsReadOnly to return false, like OfflineConfiguration, so the settings window can
 * change values at run time before OfflineConfiguration.Save writes them.
 * ProxyConfigurationElement also converts its values into the ProxySettings consumed by
 * OnlineIntegrationClient.
 */
using System;
using System.Configuration;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Configuration
{
    /// <summary>
    /// Настройки соединения с БД
    /// </summary>
    public class DatabaseConfigurationElement : ConfigurationElement
    {
        /// <summary>
        /// Тип БД
        /// </summary>
        [ConfigurationProperty("dbType", DefaultValue = OfflineDbType.Local)]
        public OfflineDbType DbType
        {
            // A missing dbType attribute yields OfflineDbType.Local. The configuration system
            // converts the attribute text to the enum by member name.
            get { return (OfflineDbType)this["dbType"]; }
            set { this["dbType"] = value; }
        }

        /// <summary>
        /// Имя сервера БД
        /// </summary>
        [ConfigurationProperty("serverName", DefaultValue = "")]
        public string ServerName
        {
            // The empty default means code must test with IsNullOrEmpty, not for null.
            get { return (string)this["serverName"]; }
            set { this["serverName"] = value; }
        }

        /// <summary>
        /// Название (путь) БД
        /// </summary>
        [ConfigurationProperty("dbName", DefaultValue = "")]
        public string DbName
        {
            get { return (string)this["dbName"]; }
            set { this["dbName"] = value; }
        }

        /// <summary>
        /// Порт; пустое значение - порт по умолчанию
        /// </summary>
        public int? Port
        {
            // The text form is converted on every read. "" gives null (default port), and "3050"
            // gives 3050. Non-numeric text makes int.Parse throw FormatException, and a number
            // outside the int range makes it throw OverflowException.
            get { return string.IsNullOrEmpty(PortText) ? (int?)null : int.Parse(PortText); }
            // Writing null stores "", so a later read returns null again. Any other value is
            // stored as its decimal text.
            set { PortText = value.HasValue ? value.Value.ToString() : string.Empty; }
        }

        /// <summary>
        /// The port is stored as a string so that an empty attribute stays valid. An int property
        /// could not represent "no port", so Port does the conversion.
        /// </summary>
        [ConfigurationProperty("port", DefaultValue = "")]
        private string PortText
        {
            get { return (string)this["port"]; }
            set { this["port"] = value; }
        }

        /// <summary>
        /// Пользователь
        /// </summary>
        [ConfigurationProperty("userName", DefaultValue = "")]
        public string UserName
        {
            get { return (string)this["userName"]; }
            set { this["userName"] = value; }
        }

        /// <summary>
        /// Пароль
        /// </summary>
        [ConfigurationProperty("password", DefaultValue = "")]
        public string Password
        {
            get { return (string)this["password"]; }
            set { this["password"] = value; }
        }

        /// <summary>
        /// Returning false keeps every setter writable after the element is loaded from file, so
        /// settings can be edited while the program runs.
        /// </summary>
        public override bool IsReadOnly()
        {
            return false;
        }
    }

    /// <summary>
    /// Настройки редактора отчётов
    /// </summary>
    public class ReportEditorConfigurationElement : ConfigurationElement
    {
        /// <summary>
        /// Сохранять черновик автоматически
        /// </summary>
        [ConfigurationProperty("isAutoSaveEnabled", DefaultValue = true)]
        public bool IsAutoSaveEnabled
        {
            // When the attribute is absent, autosave is on.
            get { return (bool)this["isAutoSaveEnabled"]; }
            set { this["isAutoSaveEnabled"] = value; }
        }

        /// <summary>
        /// Интервал автосохранения
        /// </summary>
        [ConfigurationProperty("autoSaveInterval", DefaultValue = "00:05:00")]
        public TimeSpan AutoSaveInterval
        {
            // The default text "00:05:00" is converted to a TimeSpan of five minutes.
            get { return (TimeSpan)this["autoSaveInterval"]; }
            set { this["autoSaveInterval"] = value; }
        }

        public override bool IsReadOnly()
        {
            return false;
        }
    }

    /// <summary>
    /// Сведения о ТОГС
    /// </summary>
    public class TogsInfoConfigurationElement : ConfigurationElement
    {
        /// <summary>
        /// ТОГС работает через централизованный сервер
        /// </summary>
        [ConfigurationProperty("centralized", DefaultValue = false)]
        public bool Centralized
        {
            // When the attribute is absent, the value is false.
            get { return (bool)this["centralized"]; }
            set { this["centralized"] = value; }
        }

        /// <summary>
        /// ОКПО ТОГС
        /// </summary>
        [ConfigurationProperty("okpo", DefaultValue = "")]
        public string Okpo
        {
            get { return (string)this["okpo"]; }
            set { this["okpo"] = value; }
        }

        public override bool IsReadOnly()
        {
            return false;
        }
    }

    /// <summary>
    /// Настройки прокси-сервера
    /// </summary>
    public class ProxyConfigurationElement : ConfigurationElement
    {
        /// <summary>
        /// Использовать системный прокси
        /// </summary>
        [ConfigurationProperty("useDefaultProxy", DefaultValue = false)]
        public bool UseDefaultProxy
        {
            // When OnlineIntegrationClient builds a proxy, this flag takes precedence. If it is
            // true, ProxyUrl is ignored and the system proxy is used.
            get { return (bool)this["useDefaultProxy"]; }
            set { this["useDefaultProxy"] = value; }
        }

        /// <summary>
        /// Адрес прокси
        /// </summary>
        [ConfigurationProperty("proxyUrl", DefaultValue = "")]
        public string ProxyUrl
        {
            get { return (string)this["proxyUrl"]; }
            set { this["proxyUrl"] = value; }
        }

        /// <summary>
        /// Использовать учётные данные текущего пользователя
        /// </summary>
        [ConfigurationProperty("useDefaultCredentials", DefaultValue = false)]
        public bool UseDefaultCredentials
        {
            // When this is true, the client sends the current Windows credentials, and
            // UserName/UserPwd are ignored.
            get { return (bool)this["useDefaultCredentials"]; }
            set { this["useDefaultCredentials"] = value; }
        }

        /// <summary>
        /// Пользователь прокси
        /// </summary>
        [ConfigurationProperty("userName", DefaultValue = "")]
        public string UserName
        {
            get { return (string)this["userName"]; }
            set { this["userName"] = value; }
        }

        /// <summary>
        /// Пароль пользователя прокси
        /// </summary>
        [ConfigurationProperty("userPwd", DefaultValue = "")]
        public string UserPwd
        {
            get { return (string)this["userPwd"]; }
            set { this["userPwd"] = value; }
        }

        /// <summary>
        /// Поддержка работы устаревших прокси (заголовок Expect: 100-continue)
        /// </summary>
        [ConfigurationProperty("expect100Continue", DefaultValue = false)]
        public bool Expect100Continue
        {
            get { return (bool)this["expect100Continue"]; }
            set { this["expect100Continue"] = value; }
        }

        /// <summary>
        /// Настройки прокси для соединения с сервером
        /// </summary>
        public ProxySettings GetProxySettings()
        {
            // Each call builds a new ProxySettings from the current values, so settings changed
            // after the call are not seen by a client that already holds the result.
            return new ProxySettings
            {
                UseDefaultProxy = UseDefaultProxy,
                ProxyUrl = ProxyUrl,
                UseDefaultCredentials = UseDefaultCredentials,
                UserName = UserName,
                UserPwd = UserPwd
            };
        }

        /// <summary>
        /// Returning false keeps the proxy settings editable at run time, like the other elements.
        /// </summary>
        public override bool IsReadOnly()
        {
            return false;
        }
    }
}
