/*
 * Checks that the settings window saves editor and database settings into the running program's
 * configuration file. They are read back through a freshly opened file mapping, not the default
 * object being edited. Also checks that the database settings control demands values only for a
 * network database. The first test restores and saves the shared default configuration in finally;
 * the second works on a new configuration object.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Windows.Forms;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Configuration;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.SettingControls;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Windows;
using Xunit;

namespace OfflineApplication.Tests.App
{
    /// <summary>
    /// The settings window and the program's configuration section (saved to the running program's .config file).
    /// </summary>
    public class SettingsTests
    {
        private static T Find<T>(Control parent, string name) where T : Control
        {
            // Searches all nested controls; Single fails when the name matches none or more than
            // one.
            return (T)parent.Controls.Find(name, true).Single();
        }

        /// <summary>The configuration as the next start reads it: the section from the file, parsed anew.</summary>
        private static OfflineConfiguration ReadBack()
        {
            var file = ConfigurationManager.OpenMappedExeConfiguration(
                new ExeConfigurationFileMap { ExeConfigFilename = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile },
                ConfigurationUserLevel.None);
            // The cast assumes the file holds the section; GetSection returns null when it does
            // not.
            return (OfflineConfiguration)file.GetSection(OfflineConfiguration.SECTION_NAME);
        }

        [Fact]
        public void SettingsWindow_SavesEditorAndDatabaseSettings_ReadBackOnNextStart()
        {
            var configuration = OfflineConfiguration.Default;
            var editor = configuration.ReportEditorSettings;
            var database = configuration.DatabaseSettings;
            bool oldAutoSave = editor.IsAutoSaveEnabled;
            TimeSpan oldInterval = editor.AutoSaveInterval;
            try
            {
                // Set on the shared configuration before the window opens; the read-back shows the
                // window saves them, with the database type Local.
                database.ServerName = "127.0.0.1";
                database.DbName = "/var/lib/firebird/offline.fdb";
                database.Port = 3050;
                using (var window = new SettingsForm())
                {
                    Find<CheckBox>(window, "_saveAutoCheckBox").Checked = !oldAutoSave;
                    // The interval box counts minutes: 17 reads back as TimeSpan.FromMinutes(17).
                    Find<NumericUpDown>(window, "_intervalNumericUpDown").Value = 17;
                    Assert.True(window.SaveSettings());
                }

                var next = ReadBack();
                Assert.Equal(!oldAutoSave, next.ReportEditorSettings.IsAutoSaveEnabled);
                Assert.Equal(TimeSpan.FromMinutes(17), next.ReportEditorSettings.AutoSaveInterval);
                Assert.Equal(OfflineDbType.Local, next.DatabaseSettings.DbType);
                Assert.Equal("127.0.0.1", next.DatabaseSettings.ServerName);
                Assert.Equal("/var/lib/firebird/offline.fdb", next.DatabaseSettings.DbName);
                Assert.Equal(3050, next.DatabaseSettings.Port);
            }
            finally
            {
                editor.IsAutoSaveEnabled = oldAutoSave;
                editor.AutoSaveInterval = oldInterval;
                // Names go back to empty and the port to null, not to their earlier values; the
                // final assertion checks that a null port survives saving.
                database.ServerName = database.DbName = string.Empty;
                database.Port = null;
                configuration.Save();
            }
            Assert.Null(ReadBack().DatabaseSettings.Port);
        }

        [Fact]
        public void DatabaseSettings_EmptyRequiredValueRefusedForNetworkDatabaseOnly()
        {
            // A new configuration object that is never saved, so the configuration file is not
            // touched.
            var settings = new OfflineConfiguration();
            settings.DatabaseSettings.DbType = OfflineDbType.NetworkFirebird;
            settings.DatabaseSettings.ServerName = "127.0.0.1";
            settings.DatabaseSettings.DbName = string.Empty;
            settings.DatabaseSettings.UserName = "SYSDBA";
            settings.DatabaseSettings.Password = "masterkey";
            settings.DatabaseSettings.Port = 3050;
            using (var form = new Form())
            {
                var control = new DatabaseSettingControl();
                form.Controls.Add(control);
                form.CreateControl();
                control.LoadSetting(settings);

                var dbName = Find<TextBox>(control, "_dbNameTextBox");
                // The private error provider is read to see which box carries a message.
                var errors = (ErrorProvider)typeof(DatabaseSettingControl).GetField("_errorProvider", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(control);
                // ValidationConstraints.None validates every child, so the empty database name
                // fails validation while the filled server name gets no message.
                Assert.False(control.ValidateChildren(ValidationConstraints.None));
                Assert.Equal("Значение должно быть заполнено", errors.GetError(dbName));
                Assert.Equal(string.Empty, errors.GetError(Find<TextBox>(control, "_serverNameTextBox")));

                dbName.Text = "/var/lib/firebird/offline.fdb";
                // Once filled, validation passes and GetError returns an empty string for the box.
                Assert.True(control.ValidateChildren(ValidationConstraints.None));
                Assert.Equal(string.Empty, errors.GetError(dbName));

                // The local database needs none of these values.
                Find<ComboBox>(control, "_dbTypeComboBox").SelectedValue = OfflineDbType.Local;
                Find<TextBox>(control, "_serverNameTextBox").Text = string.Empty;
                Assert.True(control.ValidateChildren(ValidationConstraints.None));
                Assert.False(Find<GroupBox>(control, "_dbSettingsGroup").Enabled);
            }
        }
    }
}
