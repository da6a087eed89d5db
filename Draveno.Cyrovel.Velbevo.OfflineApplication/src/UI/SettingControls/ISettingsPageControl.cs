using System.Windows.Forms;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Configuration;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.UI.SettingControls
{
    /// <summary>
    /// Страница окна настроек
    /// </summary>
    public interface ISettingsPageControl
    {
        /// <summary>
        /// Элемент управления страницы
        /// </summary>
        Control UiControl { get; }

        /// <summary>
        /// Заголовок страницы
        /// </summary>
        string SettingCaption { get; }

        /// <summary>
        /// Показать текущие настройки
        /// </summary>
        void LoadSetting(OfflineConfiguration currentSettings);

        /// <summary>
        /// Перенести введённые значения в настройки
        /// </summary>
        SettingsUpdateResult UpdateSettings(OfflineConfiguration currentSettings);
    }
}
