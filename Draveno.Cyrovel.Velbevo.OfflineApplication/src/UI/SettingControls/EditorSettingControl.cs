using System;
using System.Windows.Forms;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Configuration;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.UI.SettingControls
{
  /// <summary>
  /// Настройки редактора отчётов.
  /// </summary>
  public partial class EditorSettingControl : UserControl, ISettingsPageControl
  {
    #region Constructors

    public EditorSettingControl()
    {
      InitializeComponent();
    }

    #endregion

    #region ISettingsPageControl

    /// <summary>
    /// Логический элемент UI, связанный с данным контролом.
    /// </summary>
    public Control UiControl
    {
      get { return this; }
    }

    /// <summary>
    /// Заголовок настроек.
    /// </summary>
    public string SettingCaption
    {
      get { return "Редактор отчётов"; }
    }

    /// <summary>
    /// Инициализировать занчения элементов управления из файла конфигурации.
    /// </summary>
    /// <param name="currentSettings">ссылка на коллекцию параметров.</param>
    public void LoadSetting(OfflineConfiguration currentSettings)
    {
      _saveAutoCheckBox.Checked = currentSettings.ReportEditorSettings.IsAutoSaveEnabled;
      // Minutes are loaded as a decimal into a box limited to 1..600. A stored value outside that
      // range makes the NumericUpDown setter throw.
      _intervalNumericUpDown.Value = Convert.ToDecimal(currentSettings.ReportEditorSettings.AutoSaveInterval.TotalMinutes);
    }

    /// <summary>
    /// Обновить значения настроек в файле конфигурации.
    /// </summary>
    /// <param name="currentSettings">ссылка на коллекцию параметров.</param>
    public SettingsUpdateResult UpdateSettings(OfflineConfiguration currentSettings)
    {
      currentSettings.ReportEditorSettings.IsAutoSaveEnabled = _saveAutoCheckBox.Checked;
      // The cast drops fractions. A stored 90-second interval loads as 1.5 and is saved back as 1
      // minute.
      currentSettings.ReportEditorSettings.AutoSaveInterval = TimeSpan.FromMinutes((int)_intervalNumericUpDown.Value);

      // Editor settings never request a restart and are always reported valid.
      return SettingsUpdateResult.ValidNoRestart;
    }

    #endregion

    private void onSaveAutoCheckBoxCheckedChanged(object sender, EventArgs e)
    {
      _intervalNumericUpDown.Enabled = _saveAutoCheckBox.Checked;
    }
  }
}
