namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Misc
{
    /// <summary>
    /// Страница (список) главного окна
    /// </summary>
    public enum MasterDetailsPage
    {
        /// <summary>
        /// Шаблоны
        /// </summary>
        [EnumCaption("Шаблоны")]
        Templates,
        /// <summary>
        /// Отчёты
        /// </summary>
        [EnumCaption("Отчёты")]
        Reports,
        /// <summary>
        /// Отчёты (второе имя той же страницы)
        /// </summary>
        [EnumCaption("Отчёты")]
        ReportsList = Reports,
        /// <summary>
        /// Организации
        /// </summary>
        [EnumCaption("Организации")]
        Organizations
    }
}
