using System;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Configuration;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.IntegrationClient
{
    /// <summary>
    /// Создаёт клиентов сервера ТОГС.
    /// </summary>
    public class OnlineIntegrationServiceFactory
    {
        private static readonly OnlineIntegrationServiceFactory _default = new OnlineIntegrationServiceFactory();

        /// <summary>
        /// Фабрика по умолчанию.
        /// </summary>
        public static OnlineIntegrationServiceFactory Default
        {
            get { return _default; }
        }

        /// <summary>
        /// Возвращает клиента сервиса по адресу <paramref name="url"/>.
        /// </summary>
        /// <param name="url">Адрес сервиса.</param>
        /// <param name="proxy">Настройки прокси.</param>
        /// <param name="timeout">Время ожидания ответа на операцию.</param>
        /// <param name="secure">Защищённый сервис: запросы передают имя и пароль пользователя.</param>
        /// <param name="centralized">ТОГС работает через центральный сервер (сервер-заменитель у нас один для обоих случаев).</param>
        public IOnlineIntegration GetOnlineIntegraionService(string url, ProxySettings proxy, TimeSpan timeout, bool secure, bool centralized)
        {
            return new OnlineIntegrationClient(url, proxy, timeout, secure);
        }
    }
}
