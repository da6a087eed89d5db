namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Configuration
{
    /// <summary>
    /// Режим работы приложения
    /// </summary>
    public enum OfflineApplicationMode
    {
        /// <summary>
        /// ТОГС
        /// </summary>
        Togs,
        /// <summary>
        /// ТОГС, специальный режим
        /// </summary>
        TogsSpec,
        /// <summary>
        /// РОГС
        /// </summary>
        Rogs,
        /// <summary>
        /// Сдача отчётов с подписанием
        /// </summary>
        Sos
    }

    /// <summary>
    /// Тип используемой БД
    /// </summary>
    public enum OfflineDbType
    {
        /// <summary>
        /// Локальная БД (встроенный Firebird)
        /// </summary>
        Local,
        /// <summary>
        /// Сетевая БД Firebird
        /// </summary>
        NetworkFirebird,
        /// <summary>
        /// Сетевая БД Microsoft SQL Server
        /// </summary>
        NetworkMsSQL
    }
}
