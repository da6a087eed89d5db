using System;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.IntegrationClient.OnlineIntegrationService
{
    /// <summary>
    /// Идентификация отчёта при запросе уведомлений.
    /// </summary>
    public class ReportIdentification
    {
        /// <summary>
        /// Идентификатор отчёта в локальной базе.
        /// </summary>
        public int OfflineId { get; set; }

        /// <summary>
        /// Идентификатор отчёта на сервере ТОГС.
        /// </summary>
        public string OnlineId { get; set; }

        /// <summary>
        /// ОКПО организации.
        /// </summary>
        public string Okpo { get; set; }

        /// <summary>
        /// Код шаблона.
        /// </summary>
        public string TemplateCode { get; set; }

        /// <summary>
        /// Версия шаблона.
        /// </summary>
        public string TemplateVersion { get; set; }

        /// <summary>
        /// Отчётный год.
        /// </summary>
        public int Year { get; set; }

        /// <summary>
        /// Номер отчётного периода.
        /// </summary>
        public int Period { get; set; }

        /// <summary>
        /// Титул отчёта.
        /// </summary>
        public ArrayOfKeyValueOfstringstringKeyValueOfstringstring[] ReportTitle { get; set; }
    }

    /// <summary>
    /// Пара "поле титула - значение".
    /// </summary>
    public class ArrayOfKeyValueOfstringstringKeyValueOfstringstring
    {
        /// <summary>
        /// Код поля.
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// Значение.
        /// </summary>
        public string Value { get; set; }
    }

    /// <summary>
    /// Свойства уведомления, подготовленного сервером для отчёта.
    /// </summary>
    public class NotificationProperties
    {
        /// <summary>
        /// Идентификатор уведомления.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Имя файла уведомления.
        /// </summary>
        public string Filename { get; set; }

        /// <summary>
        /// Время создания уведомления.
        /// </summary>
        public DateTime CreationDate { get; set; }

        /// <summary>
        /// Отчёт, к которому относится уведомление.
        /// </summary>
        public ReportIdentification ReportIdentification { get; set; }
    }
}
