using System;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.IntegrationClient
{
    /// <summary>
    /// Сведения об актуальной версии программы на сервере.
    /// </summary>
    public class ApplicationVersionInfo
    {
        /// <summary>
        /// Номер версии.
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Путь к пакету обновления относительно адреса сайта.
        /// </summary>
        public string RelativeDownloadPath { get; set; }
    }

    /// <summary>
    /// Результат приёма отчёта сервером.
    /// </summary>
    public class UploadedReportInfo
    {
        /// <summary>
        /// Имя файла отчёта.
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Идентификатор принятого отчёта (пустой, если отчёт не принят).
        /// </summary>
        public Guid SsoId { get; set; }

        /// <summary>
        /// Причина отказа в приёме.
        /// </summary>
        public string Message { get; set; }
    }

    /// <summary>
    /// Способ обновления программы.
    /// </summary>
    public enum ApplicationUpdateType
    {
        /// <summary>
        /// По команде пользователя.
        /// </summary>
        Manual,

        /// <summary>
        /// Спросить пользователя, когда доступна новая версия.
        /// </summary>
        AskWhenAvailable,

        /// <summary>
        /// Обновить без вопроса.
        /// </summary>
        Automatic
    }
}
