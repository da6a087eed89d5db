using Draveno.Cyrovel.Velbevo.OfflineApplication.Misc;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business
{
    /// <summary>
    /// Captions are shown to users. None has an empty caption, so it displays as blank.
    /// </summary>
    public enum ReportAccessType
    {
        /// <summary>
        /// Для служебного пользования
        /// </summary>
        [EnumCaption("")]
        None = 0,

        /// <summary>
        /// Секретно
        /// </summary>
        [EnumCaption("Секретный")]
        Secret = 1,

        /// <summary>
        /// Совершенно секретно
        /// </summary>
        [EnumCaption("Совершенно секретный")]
        SuperSecret = 2,

        /// <summary>
        /// Особый доступ (совершенно секретный отчет)
        /// </summary>
        Special = SuperSecret
    }

    /// <summary>
    /// The values 0 and 1 here differ from the numbers used by DocflowTranType, so the two must not
    /// be cast into each other.
    /// </summary>
    public enum ReportNotificationType
    {
        /// <summary>
        /// Уведомление
        /// </summary>
        [EnumCaption("Уведомление")]
        Notification = 0,

        /// <summary>
        /// Квитанция
        /// </summary>
        [EnumCaption("Квитанция")]
        Ticket = 1,

        /// <summary>
        /// Квитанция (другое имя)
        /// </summary>
        Receipt = Ticket
    }
}
