using System;
using System.Xml.Serialization;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.IntegrationClient.PublicOnlineIntegrationService
{
    /// <summary>
    /// Сведения о шаблоне, опубликованном на сервере ТОГС.
    /// </summary>
    public class TemplateInfo
    {
        /// <summary>
        /// Код шаблона.
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// Шифр формы.
        /// </summary>
        public string Shifr { get; set; }

        /// <summary>
        /// Версия шаблона (ДД-ММ-ГГГГ).
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Код по ОКУД.
        /// </summary>
        public string Okud { get; set; }

        /// <summary>
        /// Периодичность.
        /// </summary>
        public int PeriodType { get; set; }

        /// <summary>
        /// Название формы.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Идентификатор шаблона на сервере.
        /// </summary>
        public string ObjectId { get; set; }

        /// <summary>
        /// Шаблон архивный.
        /// </summary>
        public bool IsArchive { get; set; }

        /// <summary>
        /// Признак архивности передан сервером.
        /// </summary>
        [XmlIgnore]
        public bool IsArchiveSpecified { get; set; }

        /// <summary>
        /// Время обновления шаблона на сервере.
        /// </summary>
        public DateTime UpdateTime { get; set; }

        /// <summary>
        /// Время обновления передано сервером.
        /// </summary>
        [XmlIgnore]
        public bool UpdateTimeSpecified { get; set; }

        /// <summary>
        /// Коды титульных полей - дополнительных ключей отчёта.
        /// </summary>
        public string[] ExtraKeys { get; set; }
    }

    /// <summary>
    /// Какие шаблоны запросить у сервера.
    /// </summary>
    public enum TemplatesToGetMode
    {
        /// <summary>
        /// Все шаблоны, включая архивные.
        /// </summary>
        All,

        /// <summary>
        /// Только действующие (не архивные) шаблоны.
        /// </summary>
        Actual,

        /// <summary>
        /// Получение отменено или не удалось.
        /// </summary>
        Error
    }
}
