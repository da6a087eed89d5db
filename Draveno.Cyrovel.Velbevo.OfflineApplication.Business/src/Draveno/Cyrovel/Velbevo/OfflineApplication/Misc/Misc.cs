namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Misc
{
    ///<summary>
    ///Тип электронного документооборота
    ///</summary>
    public enum DocflowType
    {
        ESSO     = 0,

        /// <summary>
        /// Обычный документ
        /// </summary>
        NormalDocument = 1
    }

    /// <summary>
    /// Numeric values are the stored codes. Members that share a value cannot be told apart once
    /// stored.
    /// </summary>
    public enum DocflowTranType
    {
        /// <summary>
        /// Отчет
        /// </summary>
        Report = 1,

        /// <summary>
        /// Квитанция на прием пакета
        /// </summary>
        Ticket = 2,

        /// <summary>
        /// Уведомление о принятии отчета
        /// </summary>
        Notification = 2,

        /// <summary>
        /// Выгруженный документ
        /// </summary>
        Downloaded = 3
    }
}
