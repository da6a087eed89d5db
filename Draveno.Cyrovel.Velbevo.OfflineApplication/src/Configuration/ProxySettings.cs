/*
 * Plain data holder for the proxy options used when connecting to the server; it does no
 * validation and has no logic of its own.
 */
namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Configuration
{
    /// <summary>
    /// Настройки прокси для соединения с сервером
    /// </summary>
    public class ProxySettings
    {
        /// <summary>
        /// Until set, both flags are false and all three strings are null.
        /// </summary>
        public bool UseDefaultProxy { get; set; }

        public string ProxyUrl { get; set; }

        public bool UseDefaultCredentials { get; set; }

        public string UserName { get; set; }

        public string UserPwd { get; set; }
    }
}
