/*
 * Lets the user pick the database type (local, network Firebird or network Microsoft SQL Server)
 * and edit the connection fields for the network types. It also writes those choices back into the
 * configuration's DatabaseSettings. The combo box is filled in the constructor. LoadSetting then
 * fills the fields from the configuration and only afterwards attaches the type-change handler.
 * UpdateSettings copies changed values into the configuration. For network types it checks them by
 * opening a real connection. It returns whether the result is valid and whether a restart is
 * needed. The Validating handlers flag empty fields only while a network type is selected.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Data.SqlClient;
using System.Windows.Forms;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Configuration;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Helpers;
using FirebirdSql.Data.FirebirdClient;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.UI.SettingControls
{
  /// <summary>
  /// Поставщик настроек соединения с сетью БД
  /// </summary>
  public partial class DatabaseSettingControl : UserControl, ISettingsPageControl
  {
    private const string RESTART_MESSAGE = "Изменена конфигурация соединения с БД. Приложение будет перезапущено, чтобы изменения вступили в силу.";

    /// <summary>
    /// Read once when the control is created; it is used only to decide which database types the
    /// combo box offers.
    /// </summary>
    private OfflineApplicationMode _mode = OfflineConfiguration.Default.Mode;

    /// <summary>
    /// Конструктор
    /// </summary>
    public DatabaseSettingControl()
    {
      InitializeComponent();
      // положение иконки ошибки (кружочек) на полях ввода
      _errorProvider.SetIconAlignment(_serverNameTextBox, ErrorIconAlignment.TopLeft);
      _errorProvider.SetIconPadding(_serverNameTextBox, 2);
      _errorProvider.SetIconAlignment(_dbNameTextBox, ErrorIconAlignment.TopLeft);
      _errorProvider.SetIconPadding(_dbNameTextBox, 2);
      _errorProvider.SetIconAlignment(_portUpDown, ErrorIconAlignment.TopLeft);
      _errorProvider.SetIconPadding(_portUpDown, 2);
      _errorProvider.SetIconAlignment(_userNameTextBox, ErrorIconAlignment.TopLeft);
      _errorProvider.SetIconPadding(_userNameTextBox, 2);
      _errorProvider.SetIconAlignment(_passwordTextBox, ErrorIconAlignment.TopLeft);
      _errorProvider.SetIconPadding(_passwordTextBox, 2);
      _errorProvider.BlinkStyle = ErrorBlinkStyle.BlinkIfDifferentError;
      // Must run after InitializeComponent, because it binds the combo box that
      // InitializeComponent creates.
      FillModeComboBox();
    }

    private void FillModeComboBox()
    {
      var comboBoxSource = new List<object>();
      //пропускаем варианты, которые не были указаны при запуске приложения
      foreach (OfflineDbType item in Enum.GetValues(typeof(OfflineDbType)))
      {
        // The Firebird option is dropped only in TogsSpec mode; the other values are always
        // offered. Any enum value without a caption in the switch below is then skipped by the
        // empty-caption check.
        if (item != OfflineDbType.NetworkFirebird || this._mode != OfflineApplicationMode.TogsSpec)
        {
          string caption = string.Empty;
          switch (item)
          {
            case OfflineDbType.Local:
              caption = "Локальная БД";
              break;
            case OfflineDbType.NetworkFirebird:
              caption = "Сетевая БД Firebird ";
              break;
            case OfflineDbType.NetworkMsSQL:
              caption = "Сетевая БД Microsoft SQL Server";
              break;
          }

          if (!string.IsNullOrEmpty(caption))
          {
            // The anonymous properties are bound by name through DisplayMember "Name" and
            // ValueMember "Value", so SelectedValue yields the boxed OfflineDbType. Renaming
            // either property breaks the binding.
            comboBoxSource.Add(new { Name = caption, Value = item });
          }
        }
      }

      _dbTypeComboBox.DataSource = comboBoxSource;
      _dbTypeComboBox.DisplayMember = "Name";
      _dbTypeComboBox.ValueMember = "Value";
    }

    /// <summary>
    /// Puts in default port and user name when the user switches to a network type. Server,
    /// database name and password keep their current text, and Local changes nothing.
    /// </summary>
    private void FillNetworkDbSettings(OfflineDbType dbType)
    {
      if (dbType == OfflineDbType.NetworkFirebird)
      {
        _portUpDown.Value = 3050;
        _userNameTextBox.Text = "SYSDBA";
      }
      if (dbType == OfflineDbType.NetworkMsSQL)
      {
        // Clears the visible port. UpdateSettings reads an empty Text as "no port" and stores
        // null.
        _portUpDown.ResetText();
        _userNameTextBox.Text = "sa";
      }
    }

    private void FillDbSettings(DatabaseConfigurationElement dbSettings)
    {
      _serverNameTextBox.Text = dbSettings.ServerName;
      _dbNameTextBox.Text = dbSettings.DbName;
      if (dbSettings.Port != null)
      {
        // Port is nullable, and a null port is shown as an empty field. A stored value outside the
        // designer range of 1 to 65535 makes NumericUpDown throw here.
        _portUpDown.Value = (int)dbSettings.Port;
      }
      else
      {
        _portUpDown.ResetText();
      }

      _userNameTextBox.Text = dbSettings.UserName;
      _passwordTextBox.Text = dbSettings.Password;
    }

    /// <summary>
    /// Only Microsoft SQL Server gets SqlConnection; every other type goes through the Firebird
    /// branch, so callers must not pass Local. The connection is opened and disposed at once. Any
    /// exception is shown to the user and turned into false.
    /// </summary>
    private bool TestConnection(DatabaseConfigurationElement configuration)
    {
      if (configuration.DbType == OfflineDbType.NetworkMsSQL)
      {
        var connString = OfflineMsSQLNetworkInitializer.CreateConnectionStringFromConfig(configuration);

        try
        {
          using (var conn = new SqlConnection(connString))
          {
            conn.Open();
          }

        }
        catch (Exception exc)
        {
          UserNotifications.ShowErrorMessage("Ошибка при попытке соединения с БД:", "Ошибка", exc);
          return false;
        }
      }
      else
      {
        var connString = OfflineFbNetworkInitializer.CreateConnectionStringFromConfig(configuration);

        try
        {
          using (var conn = new FbConnection(connString))
          {
            conn.Open();
          }
        }
        catch (Exception exc)
        {
          UserNotifications.ShowErrorMessage("Ошибка при попытке соединения с БД:", "Ошибка", exc);
          return false;
        }
      }

      return true;
    }

    #region ISettingsPageControl members

    /// <summary>
    /// Провайдер настроек
    /// </summary>
    public Control UiControl
    {
      get { return this; }
    }

    /// <summary>
    /// Инициализировать значения элементов управления из файла конфигурации
    /// </summary>
    public void LoadSetting(OfflineConfiguration currentSettings)
    {
      var dbConfig = currentSettings.DatabaseSettings;
      // The change handler is not attached yet, so setting the selection here does not overwrite
      // the loaded values with FillNetworkDbSettings defaults.
      _dbTypeComboBox.SelectedValue = dbConfig.DbType;
      if (dbConfig.DbType == OfflineDbType.Local)
      {
        _dbSettingsGroup.Enabled = false;
      }
      // The fields are filled even for Local, so they still hold the stored values if the user
      // switches to a network type.
      FillDbSettings(dbConfig);
      _dbTypeComboBox.SelectedIndexChanged += _dbTypeComboBox_SelectedIndexChanged;
    }

    /// <summary>
    /// Обновить значения настройки в файле конфигурации
    /// </summary>
    public SettingsUpdateResult UpdateSettings(OfflineConfiguration currentSettings)
    {
      var changed = false;
      var dbSettings = currentSettings.DatabaseSettings;

      // The cast requires a selected item; SelectedValue holds the boxed OfflineDbType from the
      // bound list.
      if (dbSettings.DbType != (OfflineDbType)_dbTypeComboBox.SelectedValue)
      {
        changed = true; // значения изменилось
        dbSettings.DbType = (OfflineDbType)_dbTypeComboBox.SelectedValue;
      }

      // For Local the connection fields are neither copied nor tested. The result is valid, and a
      // restart is needed only if the type itself changed.
      if (dbSettings.DbType == OfflineDbType.Local)
      {
        if (changed)
        {
          UserNotifications.ShowInformationMessage(RESTART_MESSAGE, "Внимание");
        }
        return new SettingsUpdateResult(true, changed);
      }

      if (dbSettings.ServerName != _serverNameTextBox.Text)
      {
        changed = true; // значения изменилось
        dbSettings.ServerName = _serverNameTextBox.Text;
      }

      if (dbSettings.DbName != _dbNameTextBox.Text)
      {
        changed = true; // значения изменилось
        dbSettings.DbName = _dbNameTextBox.Text;
      }

      // Empty text with a stored port of 3050 stores null. Text showing 1433 with a stored null
      // compares null != 1433 as true, so 1433 is stored. Matching values leave changed untouched.
      if ((_portUpDown.Text != string.Empty && dbSettings.Port != (int) _portUpDown.Value) || 
          (_portUpDown.Text == string.Empty && dbSettings.Port != null))
      {
        changed = true; // значения изменилось
        if (_portUpDown.Text == string.Empty)
        {
          dbSettings.Port = null;
        }
        else
        {
          dbSettings.Port = (int) _portUpDown.Value;
        }
      }

      if (dbSettings.UserName != _userNameTextBox.Text)
      {
        changed = true; // значения изменилось
        dbSettings.UserName = _userNameTextBox.Text;
      }

      if (dbSettings.Password != _passwordTextBox.Text)
      {
        changed = true; // значения изменилось
        dbSettings.Password = _passwordTextBox.Text;
      }

      // The values are already written into currentSettings before this test, and the test runs
      // even when nothing changed. RestartNeeded reports the change even if the test fails. The
      // restart message appears only when both hold.
      var testValid = TestConnection(dbSettings);
      if (testValid && changed)
      {
        UserNotifications.ShowInformationMessage(RESTART_MESSAGE, "Внимание");
      }
      return new SettingsUpdateResult(testValid, changed);
    }

    /// <summary>
    /// Заголовок настроек
    /// </summary>
    public string SettingCaption
    {
      get { return "Соединение с БД"; }
    }

    /// <summary>
    /// Shared by the four text boxes, so sender must be a TextBox. While Local is selected it
    /// returns early and leaves any earlier error icon in place. Setting e.Cancel keeps focus in
    /// the empty field.
    /// </summary>
    private void DbSettings_Validating(object sender, CancelEventArgs e)
    {
      if ((OfflineDbType)_dbTypeComboBox.SelectedValue == OfflineDbType.Local)
      {
        return;
      }

      var valid = !string.IsNullOrEmpty(((TextBox) sender).Text);
      _errorProvider.SetError(((Control) sender), valid ? string.Empty : "Значение должно быть заполнено");
      e.Cancel = !valid;
    }

    private void PortUpDown_Validating(object sender, CancelEventArgs e)
    {
      if ((OfflineDbType)_dbTypeComboBox.SelectedValue == OfflineDbType.Local)
      {
        return;
      }
      // Shows or clears the port error icon in the same way as the text boxes.
      var valid = _portUpDown.Value > 0;
      _errorProvider.SetError(((Control)sender), valid ? string.Empty : "Порт должен быть больше 0");
      e.Cancel = !valid;
    }

    private void _dbTypeComboBox_SelectedIndexChanged(object sender, EventArgs e)
    {
      // The type check skips the case where SelectedValue does not hold an OfflineDbType, such as
      // when nothing is selected.
      if (_dbTypeComboBox.SelectedValue is OfflineDbType)
      {
        if ((OfflineDbType) _dbTypeComboBox.SelectedValue == OfflineDbType.Local)
        {
          _dbSettingsGroup.Enabled = false;
          // Only the password is cleared when switching to Local; the other fields keep their
          // text.
          _passwordTextBox.ResetText();
          return;
        }
        // Switching back to a network type overwrites the port and user name with that type's
        // defaults.
        FillNetworkDbSettings((OfflineDbType) _dbTypeComboBox.SelectedValue);
        _dbSettingsGroup.Enabled = true;
      }
    }

    #endregion
  }
}
