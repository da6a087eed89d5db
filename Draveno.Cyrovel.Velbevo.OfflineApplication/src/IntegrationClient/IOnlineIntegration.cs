using System;
using System.Collections.Generic;
using Draveno.Cyrovel.Velbevo.OfflineApplication.IntegrationClient.OnlineIntegrationService;
using Draveno.Cyrovel.Velbevo.OfflineApplication.IntegrationClient.PublicOnlineIntegrationService;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.IntegrationClient
{
    /// <summary>
    /// Операции сервера ТОГС, доступные программе.
    /// </summary>
    public interface IOnlineIntegration : IDisposable
    {
        /// <summary>
        /// Задаёт имя и пароль пользователя для защищённых операций.
        /// </summary>
        void SetCredentials(string login, string password);

        /// <summary>
        /// Возвращает актуальную версию программы.
        /// </summary>
        ApplicationVersionInfo GetActualVersion();

        /// <summary>
        /// Возвращает список шаблонов сервера.
        /// </summary>
        TemplateInfo[] GetTemplatesInfo(TemplatesToGetMode mode, string okpo);

        /// <summary>
        /// Возвращает тело шаблона (zip-архив с XML шаблона).
        /// </summary>
        byte[] GetTemplateBody(Guid objectId);

        /// <summary>
        /// Передаёт пакет отчётов на сервер.
        /// </summary>
        UploadedReportInfo[] UploadReports(byte[] package);

        /// <summary>
        /// Возвращает свойства уведомлений по отчётам.
        /// </summary>
        NotificationProperties[] GetNotificationsProperties(List<ReportIdentification> reports);

        /// <summary>
        /// Возвращает файл уведомления.
        /// </summary>
        byte[] GetNotification(string id);
    }
}
