using System;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Misc;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business
{
    /// <summary>
    /// The numeric values start at 1, so 0 is not a defined member.
    /// </summary>
    public enum OrganizationType
    {
        /// <summary>
        /// Предоставление сведений (возможно формирование отчета)
        /// </summary>
        Master = 1,

        /// <summary>
        /// Прием сведений (возможно только получение отчета)
        /// </summary>
        Slave = 2
    }

    /// <summary>
    /// Тип документа из документарного потока
    /// </summary>
    public enum ReportDocumentType
    {
        /// <summary>
        /// Входящий
        /// </summary>
        Incoming,

        /// <summary>
        /// Исходящий
        /// </summary>
        Outgoing,

        /// <summary>
        /// Внутренний
        /// </summary>
        Internal
    }
}
namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business
{
    /// <summary>
    /// Статусы отчета по автомату состояний
    /// </summary>
    public enum ReportState
    {
        /// <summary>
        /// Не определено
        /// </summary>
        [EnumCaption("Не известен")]
        Unknown = 0,

        /// <summary>
        /// Отчет создан, но универсальная подпись не была сформирована
        /// </summary>
        [EnumCaption("Создан")]
        Saved = 2,

        /// <summary>
        /// Отчет подписан универсальной подписью
        /// </summary>
        [EnumCaption("Подписан")]
        Signed = 4,

        /// <summary>
        /// Отчет был передан в системе
        /// </summary>
        [EnumCaption("Отправлен")]
        Sent = 6,

        /// <summary>
        /// Отчет "Принят".
        /// </summary>
        [EnumCaption("Принят")]
        Ok = 7,

        /// <summary>
        /// Отчет "Однозначно бракованный"
        /// </summary>
        [EnumCaption("На доработке")]
        Error = 8,

        /// <summary>
        /// Отчет отчет старых версий шаблона в данной кампании
        /// </summary>
        [EnumCaption("Архивный")]
        Obsolete = 9,

        /// <summary>
        /// Отчет передан в xml и отправлен из системы 
        /// </summary>
        [EnumCaption("Выгружен в xml")]
        UnloadToXML = 10,

        /// <summary>
        /// Отклонен
        /// </summary>
        [EnumCaption("Отклонен")]
        Rejected = 11,

        /// <summary>
        /// Принят с предупреждениями
        /// </summary>
        [EnumCaption("Принят с предупреждениями")]
        Warning = 12,

        /// <summary>
        /// Удален
        /// </summary>
        [EnumCaption("Удален")]
        Deleted = 13,

        /// <summary>
        /// Загружен в программу
        /// </summary>
        [EnumCaption("Загружен в программу")]
        LoadedIntoOfflineApp = 14,

        /// <summary>
        /// Сдача не разрешена
        /// </summary>
        [EnumCaption("Не разрешен")]
        NotAllowed = 15,

        /// <summary>
        /// Разрешен к редактированию
        /// </summary>
        [EnumCaption("Разрешен к редактированию")]
        AllowedToEdit = 16,

        /// <summary>
        /// Разрешен
        /// </summary>
        [EnumCaption("Разрешен")]
        Allowed = 17,

        /// <summary>
        /// Проверен, запрошена подпись
        /// </summary>
        [EnumCaption("Проверен, запрошена подпись")]
        ValidatedSignRequest = 18,

        /// <summary>
        /// Сдан другим способом
        /// </summary>
        [EnumCaption("Сдан другим способом")]
        CompletedDifferentMethod = 20,

        // Имена, под которыми состояния известны вызывающему коду.
        Draft = Saved,
        Editing = Saved,
        Validated = Saved,
        Accepted = Ok,
        AcceptedByTogs = Ok,
        Correct = Ok,
        Completed = Ok,
        NotCorrect = Error,
        Archived = Obsolete,
        Unloaded = UnloadToXML,
        SendingToGetNotification = UnloadToXML,
        SentToVelbeVo = Sent,
        SendingAccepted = Sent,
        ValidOnline = Sent,
    }

}
