namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Misc
{
    /// <summary>
    /// Тип транзакции.
    /// </summary>
    public enum DocflowTranType
    {
        /// <summary>
        /// Отчет.
        /// </summary>
        Report = 1,

        /// <summary>
        /// Нотификация.
        /// </summary>
        Notification = Ticket,

        /// <summary>
        /// Квитанция.
        /// </summary>        
        Ticket = 2,
    }

    /// <summary>
    /// Тип сервиса.
    /// </summary>
    public enum DocflowType
    {
        /// <summary>
        /// ЕССО.
        /// </summary>
        ESSO = 0,
    }
}
