using System;
using System.Configuration;
using Draveno.Stat.Signature;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Configuration
{
    /// <summary>
    /// Конфигурация приложения (секция offlineConfiguration файла конфигурации программы).
    /// </summary>
    public class OfflineConfiguration : ConfigurationSection
    {
        /// <summary>
        /// Имя секции в файле конфигурации.
        /// </summary>
        public const string SECTION_NAME = "offlineConfiguration";

        private static readonly object _sync = new object();
        private static OfflineConfiguration _default;
        private static System.Configuration.Configuration _file;

        /// <summary>
        /// Конфигурация программы, прочитанная из её файла конфигурации; без секции в файле - значения по умолчанию.
        /// </summary>
        public static OfflineConfiguration Default
        {
            get
            {
                lock (_sync)
                {
                    if (_default == null)
                    {
                        _file = ConfigurationManager.OpenMappedExeConfiguration(
                            new ExeConfigurationFileMap { ExeConfigFilename = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile },
                            ConfigurationUserLevel.None);
                        _default = _file.GetSection(SECTION_NAME) as OfflineConfiguration;
                        if (_default == null)
                        {
                            _default = new OfflineConfiguration();
                            _file.Sections.Add(SECTION_NAME, _default);
                        }
                    }
                    return _default;
                }
            }
        }

        /// <summary>
        /// Сохраняет конфигурацию в файл конфигурации программы.
        /// </summary>
        public void Save()
        {
            lock (_sync)
            {
                _file.Save(ConfigurationSaveMode.Full);
            }
        }

        /// <summary>
        /// Отбрасывает несохранённые изменения: следующее обращение к Default читает файл конфигурации заново.
        /// </summary>
        public static void Reload()
        {
            lock (_sync)
            {
                _default = null;
            }
        }

        /// <summary>
        /// Режим работы приложения
        /// </summary>
        [ConfigurationProperty("mode", DefaultValue = OfflineApplicationMode.Togs)]
        public OfflineApplicationMode Mode
        {
            get { return (OfflineApplicationMode)this["mode"]; }
            set { this["mode"] = value; }
        }

        /// <summary>
        /// Номер ТОГС (код НСИ)
        /// </summary>
        [ConfigurationProperty("togsNumber", DefaultValue = "")]
        public string TogsNumber
        {
            get { return (string)this["togsNumber"]; }
            set { this["togsNumber"] = value; }
        }

        /// <summary>
        /// Идентификатор (ОКПО) ТОГС - получателя отчётов
        /// </summary>
        [ConfigurationProperty("togsId", DefaultValue = "")]
        public string TogsId
        {
            get { return (string)this["togsId"]; }
            set { this["togsId"] = value; }
        }

        /// <summary>
        /// Адрес защищённого сервиса интеграции (отправка отчётов, уведомления)
        /// </summary>
        [ConfigurationProperty("secureServiceUrl", DefaultValue = "http://127.0.0.1:8095/secure")]
        public string SecureServiceUrl
        {
            get { return (string)this["secureServiceUrl"]; }
            set { this["secureServiceUrl"] = value; }
        }

        /// <summary>
        /// Адрес открытого сервиса интеграции (шаблоны, версия приложения)
        /// </summary>
        [ConfigurationProperty("unsecureServiceUrl", DefaultValue = "http://127.0.0.1:8095/public")]
        public string UnsecureServiceUrl
        {
            get { return (string)this["unsecureServiceUrl"]; }
            set { this["unsecureServiceUrl"] = value; }
        }

        /// <summary>
        /// Адрес сайта, с которого скачиваются обновления приложения
        /// </summary>
        [ConfigurationProperty("unsecureOnlineAppUrl", DefaultValue = "http://127.0.0.1:8095")]
        public string UnsecureOnlineAppUrl
        {
            get { return (string)this["unsecureOnlineAppUrl"]; }
            set { this["unsecureOnlineAppUrl"] = value; }
        }

        /// <summary>
        /// Время ожидания операции сервиса интеграции
        /// </summary>
        [ConfigurationProperty("serviceOperationTimeout", DefaultValue = "00:05:00")]
        public TimeSpan ServiceOperationTimeout
        {
            get { return (TimeSpan)this["serviceOperationTimeout"]; }
            set { this["serviceOperationTimeout"] = value; }
        }

        /// <summary>
        /// Последний введённый логин (запоминается в файле конфигурации)
        /// </summary>
        [ConfigurationProperty("lastLogin", DefaultValue = "")]
        public string LastLogin
        {
            get { return (string)this["lastLogin"]; }
            set
            {
                this["lastLogin"] = value;
                Save();
            }
        }

        /// <summary>
        /// Провайдер подписания XML
        /// </summary>
        [ConfigurationProperty("xmlSignerType", DefaultValue = XmlSignerType.WindowsCryptoAPI)]
        public XmlSignerType XmlSignerType
        {
            get { return (XmlSignerType)this["xmlSignerType"]; }
            set { this["xmlSignerType"] = value; }
        }

        /// <summary>
        /// Версия приложения
        /// </summary>
        [ConfigurationProperty("version", DefaultValue = "1.0.0.0")]
        public string Version
        {
            get { return (string)this["version"]; }
            set { this["version"] = value; }
        }

        /// <summary>
        /// Настройки прокси-сервера
        /// </summary>
        [ConfigurationProperty("proxy")]
        public ProxyConfigurationElement Proxy
        {
            get { return (ProxyConfigurationElement)this["proxy"]; }
        }

        /// <summary>
        /// Сведения о ТОГС
        /// </summary>
        [ConfigurationProperty("togsInfo")]
        public TogsInfoConfigurationElement TogsInfo
        {
            get { return (TogsInfoConfigurationElement)this["togsInfo"]; }
        }

        /// <summary>
        /// Настройки редактора отчётов
        /// </summary>
        [ConfigurationProperty("reportEditor")]
        public ReportEditorConfigurationElement ReportEditorSettings
        {
            get { return (ReportEditorConfigurationElement)this["reportEditor"]; }
        }

        /// <summary>
        /// Настройки соединения с БД
        /// </summary>
        [ConfigurationProperty("database")]
        public DatabaseConfigurationElement DatabaseSettings
        {
            get { return (DatabaseConfigurationElement)this["database"]; }
        }

        /// <summary>
        /// Изменять конфигурацию можно и во время работы (окно настроек).
        /// </summary>
        public override bool IsReadOnly()
        {
            return false;
        }
    }
}
