/*
 * Loads a small two-section template from XML into a WsrReport, shows one section at a time as a
 * SectionControl sheet in a spread on a real form, and drives the DataGridView inside the spread
 * with the Type helper as a user would. The tests check that typed values reach the report object,
 * that text rows are locked, and that the plus button adds a repeatable row whose dictionary key
 * names it and marks duplicates. The last test saves a column width into the grid-settings file
 * under the application-data folder and loads it back. The tests run one at a time because they
 * show forms and share GridSettings.Instance and environment variables.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Controls.ReportEditor;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Controls.ReportEditor.Models.DataGridSettings;
using Draveno.Cyrovel.Velbevo.Reports;
using Draveno.Cyrovel.Velbevo.Reports.Templates;
using FarPoint.Win.Spread;
using Xunit;
using Form = System.Windows.Forms.Form;

namespace OfflineApplication.Tests.Controls
{
    /// <summary>
    /// The report-editor sheets shown in a spread on a form (under Xvfb) and edited through its grid as a user types.
    /// </summary>
    [Collection("Editor forms")]
    public class ReportEditorTests
    {
        /// <summary>
        /// Section 1: name (А), code (Б) and a number column; a value row and a text row. Section 2: one repeatable row keyed
        /// by a dictionary column. The title has the OKPO and a dictionary item.
        /// </summary>
        internal const string TemplateXml =
@"<?xml version=""1.0"" encoding=""utf-8""?>
<metaForm code=""600002"" idp=""4"" idf=""12"" shifr=""2-Т"" name=""Проба"" obj=""okpo"" OKUD=""600002"" version=""01-01-2024"" format-version=""1.3"">
  <settings><sign>false</sign><validation>always</validation><notEmpty>false</notEmpty></settings>
  <title><item field=""okpo"" name=""ОКПО"" /><item field=""okved"" name=""ОКВЭД"" dic=""s_okved"" /></title>
  <sections>
    <section code=""1"" name=""Производство"">
      <columns>
        <column code=""А"" type=""A"" name=""Наименование"" />
        <column code=""Б"" type=""B"" name=""№ строки"" />
        <column code=""3"" type=""Z"" name=""Всего""><default-cell column=""3"" format=""N(10,2)"" inputType=""1"" /></column>
      </columns>
      <rows><row code=""1"" type=""F"" name=""Выпуск"" /><row type=""C"" name=""Справочно"" /></rows>
    </section>
    <section code=""2"" name=""Продукция"">
      <columns>
        <column code=""А"" type=""A"" name=""Наименование"" />
        <column code=""Б"" type=""B"" name=""№ строки"" />
        <column code=""2"" type=""S"" fld=""s1"" name=""Вид""><default-cell column=""2"" dic=""s_prod"" format=""C(10)"" inputType=""1"" vldType=""1"" /></column>
        <column code=""3"" type=""Z"" name=""Объём""><default-cell column=""3"" format=""N(10)"" inputType=""2"" /></column>
      </columns>
      <rows><row code=""1"" type=""M"" grv=""2"" name=""Продукция"" /></rows>
    </section>
  </sections>
  <dics>
    <dic id=""s_okved"" name=""ОКВЭД""><term id=""10.1"">Мясо</term><term id=""10.2"">Рыба</term></dic>
    <dic id=""s_prod"" name=""Продукция""><term id=""01"">Колбаса</term><term id=""02"">Консервы</term></dic>
  </dics>
</metaForm>";

        /// <summary>
        /// Gives the XML to the parser as UTF-8 bytes, the input WsrtTemplate.LoadFromBytes takes.
        /// </summary>
        internal static WsrtTemplate LoadTemplate()
        {
            return WsrtTemplate.LoadFromBytes(Encoding.UTF8.GetBytes(TemplateXml));
        }

        /// <summary>Shows the sheet in a spread on a form and returns the spread's grid.</summary>
        internal static DataGridView Show(Form form, SheetView sheet)
        {
            // The spread draws through a DataGridView child, which is the control the tests type
            // into.
            var spread = new FpSpread { Dock = DockStyle.Fill };
            form.Controls.Add(spread);
            spread.Sheets.Add(sheet);
            form.Show();
            // Lets the form create its handles and lay out the grid before the grid is looked up
            // and edited.
            Application.DoEvents();
            // Single also asserts that the spread holds exactly one grid.
            return spread.Controls.OfType<DataGridView>().Single();
        }

        /// <summary>Types the text into a cell of the grid as a user does, and leaves the cell.</summary>
        internal static bool Type(DataGridView grid, int row, int column, string text)
        {
            grid.CurrentCell = grid[column, row];
            // BeginEdit fails on a locked cell, and Type then reports false without typing
            // anything.
            if (!grid.BeginEdit(true))
            {
                return false;
            }
            grid.EditingControl.Text = text;
            // Ending the edit passes the text to the sheet and on to the report; DoEvents lets
            // those handlers run before the caller asserts.
            grid.EndEdit();
            Application.DoEvents();
            return true;
        }

        [Fact]
        public void SectionIsShownAndTypedValueReachesReportWhileTextRowRefusesInput()
        {
            // A report for period 2 of 2024 built on the template.
            var report = new WsrReport(2024, 2, LoadTemplate());
            var section = report.Sections.GetByCode(1);
            using (var form = new Form())
            {
                var sheet = new SectionControl(section, true);
                var grid = Show(form, sheet);

                // Three columns (А, Б, 3) and two rows: the value row of type F and the text row
                // of type C.
                Assert.Equal(3, grid.ColumnCount);
                Assert.Equal(2, grid.RowCount);
                Assert.Equal("Всего", sheet.ColumnHeader.Cells[0, 2].Text);
                Assert.Equal("Выпуск", sheet.Cells[0, 0].Text);
                // The code column shows the row code.
                Assert.Equal("1", sheet.Cells[0, 1].Text);

                // "12,5" is typed with a comma and stored in the report as "12.5".
                Assert.True(Type(grid, 0, 2, "12,5"));
                Assert.Equal("12.5", ((WsrValueContainer)report.FindReportObject("[1][1][3]")).Value);
                Assert.Equal("12.5", sheet.Cells[0, 2].Text);

                // The C-type row refuses input, and its value cell is locked.
                Assert.False(Type(grid, 1, 2, "7"));
                Assert.True(sheet.Cells[1, 2].Locked);
            }
        }

        [Fact]
        public void PlusButtonAddsRepeatableRowWhoseKeyNamesItAndDuplicateKeyIsMarked()
        {
            var report = new WsrReport(2024, 2, LoadTemplate());
            var section = report.Sections.GetByCode(2);
            using (var form = new Form())
            {
                var sheet = new SectionControl(section, true);
                var grid = Show(form, sheet);
                // The add-button row plus the one instance of the repeatable row.
                Assert.Equal(2, grid.RowCount);
                Assert.IsType<AddButtonCellType>(sheet.Cells[0, 0].CellType);

                // Clicks the plus button in cell (0, 0) the way the grid's button event would.
                sheet.OnGridControlCellButtonClicked(grid.Parent, new EditorNotifyEventArgs(sheet, 0, 0));
                Application.DoEvents();

                // One more grid row, and the repeatable row now has two instances in the section.
                Assert.Equal(3, grid.RowCount);
                Assert.Equal(2, section.Rows.GetByCode(1).Length);
                // Both instances get the same key "01" in the dictionary column.
                Assert.True(Type(grid, 1, 2, "01"));
                Assert.True(Type(grid, 2, 2, "01"));
                Assert.Equal(new[] { "01", "01" }, section.Rows.GetByCode(1).Select(r => r.Cols.GetByCode("2").Value));
                // The first instance is named by its key's dictionary term.
                Assert.Equal("Колбаса", sheet.Cells[1, 0].Text);
                Assert.Equal(string.Empty, sheet.Cells[1, 2].Note);
                // Only the second instance gets a duplicate note; the first one's note stays
                // empty.
                Assert.Contains("уже есть в отчёте", sheet.Cells[2, 2].Note);
            }
        }

        [Fact]
        public void GridSettingsSaveColumnWidthThatLoadsBackAndSizesTheSection()
        {
            // The settings file lives in the application-data folder (XDG_CONFIG_HOME on Mono): a temp one, unless the business
            // layer's test database has already set one.
            var appData = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            // An unset variable, or one outside the temp folder, is replaced by a new temp folder,
            // so the settings file is never written into a real configuration folder.
            if (appData == null || !appData.StartsWith(Path.GetTempPath()))
            {
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), "oa001-" + Guid.NewGuid().ToString("N")));
            }
            // The ESSO folder has to exist before GridSettings.Save writes the file into it.
            Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ESSO"));
            var wsrt = LoadTemplate();
            // A bare Form is enough to give the template its settings key.
            var template = new Template(wsrt, new Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business.Form());
            var section = new WsrReport(2024, 2, wsrt).Sections.GetByCode(1);
            using (var form = new Form())
            {
                var sheet = new SectionControl(section, true);
                Show(form, sheet);
                sheet.Columns[2].Width = 222;
                // Records the column's width for this template, keyed by the section and the
                // column.
                GridSettings.Instance.GetTemplateSettings(template).AddSectionSetting(sheet.Columns[2], section);
                GridSettings.Instance.Save();

                var loaded = new SerializableDictionary<string, TemplateSettings>();
                // The file name is built from the current user's name, with backslashes replaced.
                var file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ESSO",
                    WindowsIdentity.GetCurrent().Name.Replace("\\", "_") + "_GridSettings.xml");
                using (var reader = XmlReader.Create(file))
                {
                    loaded.ReadXml(reader);
                }
                // Resets the width so that 222 can come back only from the loaded settings.
                sheet.Columns[2].Width = 10;
                // The file holds every template's settings saved in this run; this template's one has the new width.
                var own = loaded.Values.Single(t => t.SectionsSettings.Any(c => c.Width == 222));
                sheet.SetTemplateSettings(own);
                // SetTemplateSettings only stores the settings; UpdateColumnsWidth applies them to
                // the columns.
                sheet.UpdateColumnsWidth();

                Assert.Equal(222, sheet.Columns[2].Width);
                // The setting id is built from section code 1 and column code 3.
                Assert.Equal("1_3", own.SectionsSettings.Single().Id);
            }
        }
    }

    /// <summary>
    /// The forms tests run one at a time, apart from any other collection running in parallel.
    /// </summary>
    [CollectionDefinition("Editor forms", DisableParallelization = true)]
    public class FormsCollection
    {
    }
}
