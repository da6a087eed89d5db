using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Configuration;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.SettingControls;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Windows
{
    /// <summary>
    /// Окно настроек приложения: страницы настроек, сохранение в конфигурацию, перезапуск при необходимости
    /// </summary>
    public class SettingsForm : Form
    {
        private readonly TabControl _tabs = new TabControl();
        private readonly List<ISettingsPageControl> _pages = new List<ISettingsPageControl>();

        public SettingsForm()
        {
            Text = "Настройки";
            Size = new Size(620, 300);
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;

            var okButton = new Button { Text = "ОК", Anchor = AnchorStyles.Bottom | AnchorStyles.Right, Location = new Point(420, 230) };
            var cancelButton = new Button { Text = "Отмена", Anchor = AnchorStyles.Bottom | AnchorStyles.Right, Location = new Point(510, 230), DialogResult = DialogResult.Cancel };
            okButton.Click += (sender, e) =>
            {
                if (SaveSettings())
                {
                    DialogResult = DialogResult.OK;
                }
            };
            _tabs.Location = new Point(5, 5);
            _tabs.Size = new Size(595, 220);
            _tabs.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            Controls.Add(_tabs);
            Controls.Add(okButton);
            Controls.Add(cancelButton);
            AcceptButton = okButton;
            CancelButton = cancelButton;

            AddPage(new DatabaseSettingControl());
            AddPage(new EditorSettingControl());
        }

        private void AddPage(ISettingsPageControl page)
        {
            // Страница сразу получает размер вкладки: иначе до разметки окна она сжимается до размера пустой вкладки,
            // и под Mono поле типа БД после этого не показывает выбранное значение
            var tab = new TabPage(page.SettingCaption) { Size = _tabs.DisplayRectangle.Size };
            page.UiControl.Dock = DockStyle.Fill;
            tab.Controls.Add(page.UiControl);
            _tabs.TabPages.Add(tab);
            _pages.Add(page);
            page.LoadSetting(OfflineConfiguration.Default);
        }

        /// <summary>
        /// Нужен перезапуск приложения, чтобы сохранённые настройки вступили в силу
        /// </summary>
        public bool RestartNeeded { get; private set; }

        /// <summary>
        /// Переносит значения страниц в конфигурацию и сохраняет её; при неверных значениях остаётся на странице
        /// </summary>
        /// <returns>true - настройки сохранены</returns>
        public bool SaveSettings()
        {
            var configuration = OfflineConfiguration.Default;
            var restartNeeded = false;
            for (int i = 0; i < _pages.Count; i++)
            {
                var result = _pages[i].UpdateSettings(configuration);
                if (!result.Valid)
                {
                    // Страница уже перенесла отвергнутые значения в конфигурацию (например, при неудачной проверке
                    // соединения с БД): они отбрасываются, конфигурация остаётся такой, как в файле
                    OfflineConfiguration.Reload();
                    _tabs.SelectedIndex = i;
                    return false;
                }
                restartNeeded |= result.RestartNeeded;
            }
            configuration.Save();
            RestartNeeded = restartNeeded;
            return true;
        }
    }
}
