using Draveno.Cyrovel.Velbevo.OfflineApplication.Misc;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business
{
    public enum OrganizationType
    {
        /// <summary>
        /// The explicit values start at 1, so 0 is not a valid member.
        /// </summary>
        Master = 1,

        Slave = 2
    }

    public enum ReportDocumentType
    {
        Incoming,
        Outgoing,
        Internal
    }

    /// <summary>
    /// The values have gaps and are persisted, so existing members must keep their numbers.
    /// CanModify treats everything from Sent upward as read-only.
    /// </summary>
    public enum ReportState
    {
        Unknown = 0,
        Saved = 2,
        Signed = 4,
        Sent = 6,
        Ok = 7,
        Error = 8,
        Obsolete = 9
    }

    /// <summary>
    /// Тип нотификации по результатам сдачи отчета
    /// </summary>
    public enum ReportNotificationType
    {
        /// <summary>
        /// Уведомление об ошибке
        /// </summary>
        [EnumCaption("Уведомление")]
        Notification = 0,

        /// <summary>
        /// Квитанция об успешной сдаче
        /// </summary>
        [EnumCaption("Квитанция")]
        Ticket = 1
    }
}
