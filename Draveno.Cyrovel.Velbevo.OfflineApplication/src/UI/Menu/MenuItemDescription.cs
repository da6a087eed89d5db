namespace Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Menu
{
    /// <summary>
    /// Описание пункта меню: действие и разделитель после него
    /// </summary>
    public class MenuItemDescription
    {
        /// <summary>
        /// Идентификатор действия
        /// </summary>
        public string Action { get; set; }

        /// <summary>
        /// После пункта ставится разделитель
        /// </summary>
        public bool SeparatorAfter { get; set; }
    }
}
