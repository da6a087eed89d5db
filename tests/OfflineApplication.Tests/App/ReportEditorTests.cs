/*
 * Drives the report editor through the program's own actions inside a started main form. Each test
 * first stores its templates, organizations and reports in the shared database, and reads them
 * back after each run. Run hooks Application.Idle so that, while an action's modal loop runs, the
 * first visible managed window passes its ReportEditorPart and document control to a test callback
 * and is then closed with OK. Other windows are recorded as text and closed. Type, CellText and
 * Fill find cells by the tags of the active section's cells, and Value reads a report's value
 * through its body. Every test starts the program after storing its data and stops it in a finally
 * block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Draveno.Cyrovel.Velbevo.OfflineApplication;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions.MasterDetail;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Data;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Model;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Controls.ReportEditor;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Misc;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.MasterDetail;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.MasterDetail.WindowControls;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.ViewControls;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Windows;
using Draveno.Cyrovel.Velbevo.Reports;
using Draveno.Cyrovel.Velbevo.Reports.Templates;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Configuration;
using OfflineApplication.Tests.Business;
using Xunit;
using Form = System.Windows.Forms.Form;

namespace OfflineApplication.Tests.App
{
    /// <summary>
    /// The report editor opened by the program's actions (its modal window driven from the message loop, as a user
    /// would), on templates and reports stored in the embedded database.
    /// </summary>
    [Collection("Database")]
    public class ReportEditorTests
    {
        /// <summary>
        /// Opens the program on a test page of ReportDocument items. The main form comes back
        /// through the out parameter so the caller can hand it to TestProgram.Stop.
        /// </summary>
        private static TestPage Start(out MainForm form)
        {
            var page = new TestPage(typeof(ReportDocument));
            form = TestProgram.Start(page);
            return page;
        }

        /// <summary>
        /// Runs the action on the page's selection; while its modal editor is open, drives it and closes it. Any other
        /// window (a message box) is closed unanswered and its caption and texts returned (Mono's message box draws its
        /// text, kept in its msgbox_text field).
        /// </summary>
        private static List<string> Run(TestPage page, DocumentObjectBase selected, string actionId, Action<ReportEditorPart, ReportDocumentControl> drive)
        {
            // A null selection leaves the page as it is, for actions such as the filtered create
            // that work from the page's filter rules rather than from a row.
            if (selected != null)
            {
                page.Select(selected);
            }
            // The action is looked up by its registered id and must be enabled for the current
            // selection, or the test fails with the id as its message.
            var action = ActionsManager.Instance[actionId];
            Assert.True(action.CanDo, actionId);
            // This state is shared with the idle handler: the captured dialog texts, the exception
            // the callback threw, and whether the editor was already driven. The driven flag keeps
            // the callback to a single run although Idle fires again and again.
            var dialogs = new List<string>();
            Exception failure = null;
            bool driven = false;
            EventHandler idle = (sender, e) =>
            {
                // OpenForms is copied to a list first, so that closing a window inside the loop
                // does not change the sequence being enumerated.
                foreach (Form window in Application.OpenForms.Cast<Form>().ToList())
                {
                    var managed = window as ManagedForm;
                    // Only the first visible managed window is driven. Later idle passes skip
                    // managed windows, because driven is then true, even while the dialog is still
                    // closing.
                    if (managed != null && drive != null && !driven && managed.Visible)
                    {
                        driven = true;
                        // An exception from the callback is stored rather than thrown, so the
                        // dialog is still closed below and the action can return. The exception is
                        // rethrown after Do.
                        try
                        {
                            var part = (ReportEditorPart)managed.Content;
                            drive(part, FindAll<ReportDocumentControl>(part).Single());
                        }
                        catch (Exception ex)
                        {
                            failure = ex;
                        }
                        // Setting DialogResult on the modal window ends its modal loop, which lets
                        // action.Do return.
                        managed.DialogResult = DialogResult.OK;
                    }
                    else if (managed == null && !(window is MainForm) && window.Visible)
                    {
                        // Each entry is the caption, a colon, the private field's value when this
                        // window type has that field, and then the Text of every nested control,
                        // all joined by spaces.
                        var message = window.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                        dialogs.Add(window.Text + ": " + (message != null ? message.GetValue(window) + " " : "") + string.Join(" ", FindAll<Control>(window).Select(c => c.Text)));
                        window.Close();
                    }
                }
            };
            // The handler is attached only for the duration of Do, whose modal windows pump the
            // message loop that raises Idle. The finally block detaches it even if the action
            // throws, so a later Run is not driven by a stale handler.
            Application.Idle += idle;
            try
            {
                action.Do();
            }
            finally
            {
                Application.Idle -= idle;
            }
            // With a callback given, the editor must have been driven. The message lists any
            // dialogs that appeared instead, such as an error box shown in its place.
            Assert.True(driven || drive == null, "the editor was not opened: " + string.Join("; ", dialogs));
            if (failure != null)
            {
                // The callback's original exception is kept as the inner exception.
                throw new Exception("while driving the editor", failure);
            }
            return dialogs;
        }

        /// <summary>
        /// Walks the control tree depth first, yielding each match before its descendants. The
        /// parent itself is never yielded.
        /// </summary>
        private static IEnumerable<T> FindAll<T>(Control parent) where T : Control
        {
            foreach (Control child in parent.Controls)
            {
                if (child is T) yield return (T)child;
                foreach (var found in FindAll<T>(child)) yield return found;
            }
        }

        private static T Find<T>(Control parent, string name) where T : Control
        {
            // Single throws when no control of type T has the name, or when more than one does, so
            // the test fails at once.
            return FindAll<T>(parent).Single(c => c.Name == name);
        }

        /// <summary>Types into the cell of the active sheet: a title item by its name, a section cell by its address.</summary>
        private static void Type(ReportDocumentControl control, string key, string text)
        {
            // Scans the active section row by row and stops at the first cell whose tag matches: a
            // WsrSectionCol by its address, or a WsrTitleItem by its name.
            var sheet = control.ActiveSection;
            // The only visible DataGridView inside the control is taken as the grid showing the
            // section. Its indexer takes the column first, so grid[column, row] below is the
            // sheet's cell at that row and column.
            var grid = FindAll<DataGridView>(control).Single(g => g.Visible);
            for (int row = 0; row < sheet.RowCount; row++)
            {
                for (int column = 0; column < sheet.ColumnCount; column++)
                {
                    var tag = sheet.Cells[row, column].Tag;
                    if ((tag is WsrSectionCol && ((WsrSectionCol)tag).Address == key) || (tag is WsrTitleItem && ((WsrTitleItem)tag).Name == key))
                    {
                        grid.CurrentCell = grid[column, row];
                        // BeginEdit must succeed, which fails for a read-only cell. The text is
                        // then put into the editing control and EndEdit commits it as typing
                        // would. DoEvents lets messages posted by the commit run before the next
                        // step.
                        Assert.True(grid.BeginEdit(true), key);
                        grid.EditingControl.Text = text;
                        grid.EndEdit();
                        Application.DoEvents();
                        return;
                    }
                }
            }
            // No cell in the active section carries the key, and the key is thrown so the failure
            // names it.
            throw new ArgumentException(key);
        }

        private static string CellText(ReportDocumentControl control, string address)
        {
            // Reads cells the way Type finds them, but without the grid.
            var sheet = control.ActiveSection;
            for (int row = 0; row < sheet.RowCount; row++)
                for (int column = 0; column < sheet.ColumnCount; column++)
                    if (sheet.Cells[row, column].Tag is WsrSectionCol && ((WsrSectionCol)sheet.Cells[row, column].Tag).Address == address)
                        return sheet.Cells[row, column].Text;
            // Returns null when the active section has no cell with the address, so a following
            // assertion fails instead of the lookup throwing.
            return null;
        }

        /// <summary>Fills period, title and the first section of the new report's editor.</summary>
        private static void Fill(ReportDocumentControl control, int year, int quarter, string okpo, string total, string export)
        {
            // The single NumericUpDown holds the year. The period box is the only combo box with
            // four items, so quarters 1 to 4 map to indexes 0 to 3.
            FindAll<NumericUpDown>(control).Single().Value = year;
            FindAll<ComboBox>(control).Single(c => c.Items.Count == 4).SelectedIndex = quarter - 1;
            Type(control, "okpo", okpo);
            Type(control, "name", "ООО Ромашка");
            Type(control, "okved", "10.2");
            // The first section is the title. MoveNextSection must bring up a SectionControl
            // before the section's cells can be typed.
            control.MoveNextSection();
            Assert.IsType<SectionControl>(control.ActiveSection);
            // Address [1][1][3] takes the total and [1][2][3] the export, which are the two values
            // control 1 compares.
            Type(control, "[1][1][3]", total);
            Type(control, "[1][2][3]", export);
        }

        private static string Value(ReportDocument report, string address)
        {
            // The object found at the address is cast to WsrValueContainer, so an address that
            // names no value container makes the test fail with an exception.
            return ((WsrValueContainer)report.WsrBody.FindReportObject(address, false)).Value;
        }

        private static Template StoreTemplate(out Organization organization)
        {
            using (var context = Database.Instance.CreateContext())
            {
                // The template code is drawn from 700000 to 799999 and the organization code is a
                // random eight-digit number. This keeps each test's rows apart from those of other
                // tests in the same database. "okved" is passed for the template; it is the name
                // the sample test later reads through GetExtraKey.
                var template = TestDatabase.StoreTemplate(context, new Random().Next(700000, 799999), "okved");
                organization = TestDatabase.StoreOrganization(context, new Random().Next(10000000, 99999999).ToString(), "ООО Ромашка");
                return template;
            }
        }

        private static int StoreReport(Template template, Organization organization, int year, int quarter, string total, string okved = "10.1")
        {
            using (var context = Database.Instance.CreateContext())
            {
                // The template and organization are reloaded by id in this context's session,
                // because the objects passed in come from another context that is already
                // disposed.
                var report = TestDatabase.NewReport(context.Session.Get<Template>(template.Id), context.Session.Get<Organization>(organization.Id), year, quarter, total, okved);
                report.SaveReport(context.Session);
                // SaveReport runs before SaveChanges commits, and the id is read only after the
                // commit.
                context.SaveChanges();
                return report.Id;
            }
        }

        private static List<ReportDocument> Reports(Template template)
        {
            // Each call opens a fresh context, so the list holds what is committed. Tests call
            // Single on it to assert that exactly one report of the template exists.
            using (var context = Database.Instance.CreateContext())
            {
                return context.Session.QueryOver<ReportDocument>().Where(r => r.Template.Id == template.Id).List().ToList();
            }
        }

        [Fact]
        public void CreatedFilledCheckedAndSavedReportReopensWithItsValues_SecondOneForSamePeriodIsRefused()
        {
            Organization organization;
            var template = StoreTemplate(out organization);
            MainForm form;
            var page = Start(out form);
            try
            {
                var stored = page.Context.Session.Get<Template>(template.Id);
                string okpo = organization.Okpo;
                // The callback runs inside the modal editor, so its results are captured into
                // locals and asserted after Run returns.
                List<object> failed = null, passed = null;
                Run(page, stored, "CreateReportAction", (part, control) =>
                {
                    Fill(control, 2023, 1, okpo, "10", "20");
                    // The export is larger than the total: control 1 fails and is listed.
                    Find<Button>(part, "_checkControls").PerformClick();
                    failed = control.ValidationMessages.Cast<object>().ToList();
                    // Lowering the export to 5, below the total of 10, is meant to make the second
                    // check pass.
                    Type(control, "[1][2][3]", "5");
                    Find<Button>(part, "_checkControls").PerformClick();
                    passed = control.ValidationMessages.Cast<object>().ToList();
                    Find<Button>(part, "_saveBtn").PerformClick();
                    Assert.False(part.IsModified);
                });
                // The first check must list the failing control's message. The second must give
                // exactly one message, the success text.
                Assert.Contains(failed, m => m.ToString().Contains("Экспорт не больше всего"));
                Assert.Equal(new object[] { "Контроли пройдены успешно" }, passed);

                // Single also proves that the save wrote exactly one report for this template.
                var report = Reports(template).Single();
                Assert.Equal(okpo, report.Organization.Okpo);
                Assert.Equal(new[] { 2023, 1 }, new[] { report.PeriodYear, report.PeriodNumber });

                // Reopened from the reports page: the editor shows the saved values.
                string title = null, total = null;
                // Reopens the report as an entity of the page's session. The title is read before
                // MoveNextSection and the first section after it.
                Run(page, page.Context.Session.Get<ReportDocument>(report.Id), "ReportDocumentEdit", (part, control) =>
                {
                    title = control.Title.Okpo;
                    control.MoveNextSection();
                    total = CellText(control, "[1][1][3]");
                });
                Assert.Equal(okpo, title);
                Assert.Equal("10", total);

                // The same organization, template and period again: the save is refused with the code's message.
                var dialogs = Run(page, stored, "CreateReportAction", (part, control) =>
                {
                    Fill(control, 2023, 1, okpo, "30", "1");
                    // SaveChanges(true) must return false for the duplicate period. The message
                    // box it shows is closed by the idle handler and ends up in dialogs.
                    Assert.False(part.SaveChanges(true));
                });
                Assert.Contains(dialogs, d => d.StartsWith("Не удалось сохранить отчёт"));
                // There is still one report, so the refused save stored nothing.
                Assert.Single(Reports(template));
            }
            finally
            {
                TestProgram.Stop(form, page);
            }
        }

        [Fact]
        public void RowsAddedWithPlusKeepTheirValuesAfterSaveAndReopen()
        {
            Organization organization;
            var template = StoreTemplate(out organization);
            MainForm form;
            var page = Start(out form);
            try
            {
                string okpo = organization.Okpo;
                Run(page, page.Context.Session.Get<Template>(template.Id), "CreateReportAction", (part, control) =>
                {
                    Fill(control, 2023, 2, okpo, "10", "5");
                    control.MoveNextSection();
                    // «+» of the multi-entry row (section 2 has no separate code column), twice
                    var sheet = (SectionControl)control.ActiveSection;
                    // Both clicks go to cell 0,0 of the section 2 sheet and each adds a row, so
                    // rows with indexes 0, 1 and 2 exist afterwards.
                    sheet.OnGridControlCellButtonClicked(sheet, new FarPoint.Win.Spread.EditorNotifyEventArgs(sheet, 0, 0));
                    sheet.OnGridControlCellButtonClicked(sheet, new FarPoint.Win.Spread.EditorNotifyEventArgs(sheet, 0, 0));
                    for (int i = 0; i < 3; i++)
                    {
                        // Row i gets code "0"+(i+1) and value (i+1)+"0". Row 0 gets 01 and 10 and
                        // row 2 gets 03 and 30, which gives the pairs expected below.
                        Type(control, "[2][1][2][][" + i + "]", "0" + (i + 1));
                        Type(control, "[2][1][3][][" + i + "]", (i + 1) + "0");
                    }
                    Find<Button>(part, "_saveBtn").PerformClick();
                });

                var rows = new List<string>();
                Run(page, page.Context.Session.Get<ReportDocument>(Reports(template).Single().Id), "ReportDocumentEdit", (part, control) =>
                {
                    // From the title, two moves reach section 2.
                    control.MoveNextSection();
                    control.MoveNextSection();
                    for (int i = 0; i < 3; i++)
                    {
                        rows.Add(CellText(control, "[2][1][2][][" + i + "]") + "=" + CellText(control, "[2][1][3][][" + i + "]"));
                    }
                });
                Assert.Equal(new[] { "01=10", "02=20", "03=30" }, rows);
            }
            finally
            {
                TestProgram.Stop(form, page);
            }
        }

        [Fact]
        public void PrevPeriodButtonShowsThePreviousQuarterValuesBesideTheCurrentOnes()
        {
            Organization organization;
            var template = StoreTemplate(out organization);
            // Reports for quarters 1 and 2 of 2022 have totals 10 and 20. The editor opens quarter
            // 2, so its previous quarter is quarter 1.
            StoreReport(template, organization, 2022, 1, "10");
            int id = StoreReport(template, organization, 2022, 2, "20");
            MainForm form;
            var page = Start(out form);
            try
            {
                string previous = null;
                Run(page, page.Context.Session.Get<ReportDocument>(id), "ReportDocumentEdit", (part, control) =>
                {
                    control.MoveNextSection();
                    Find<Button>(part, "_showPrevReportButton").PerformClick();
                    var sheet = control.ActiveSection;
                    // After the button, the previous value is expected in the column left of the
                    // current one in row 0. The scan starts at column 1 so column - 1 is never
                    // negative. The result joins both texts as previous|current, for example
                    // 10|20.
                    for (int column = 1; column < sheet.ColumnCount; column++)
                        if (sheet.Cells[0, column].Tag is WsrSectionCol && ((WsrSectionCol)sheet.Cells[0, column].Tag).Address == "[1][1][3]")
                            previous = sheet.Cells[0, column - 1].Text + "|" + sheet.Cells[0, column].Text;
                });
                Assert.Equal("10|20", previous);
            }
            finally
            {
                TestProgram.Stop(form, page);
            }
        }

        [Fact]
        public void RevertDropsUnsavedEdits_SampleCopiesExtraKeysAndOrganization()
        {
            Organization organization;
            var template = StoreTemplate(out organization);
            // The okved of 10.2 differs from the default 10.1, so the sample's copy of it can be
            // told from a default.
            int id = StoreReport(template, organization, 2022, 3, "40", "10.2");
            MainForm form;
            var page = Start(out form);
            try
            {
                var report = page.Context.Session.Get<ReportDocument>(id);
                Run(page, report, "ReportDocumentEdit", (part, control) =>
                {
                    control.MoveNextSection();
                    // Typing 99 marks the part modified. Answering No must put the document in
                    // memory back to the stored 40.
                    Type(control, "[1][1][3]", "99");
                    Assert.True(part.IsModified);
                    // "No" to the close prompt
                    Assert.True(part.SaveChanges(false));
                    Assert.Equal("40", Value((ReportDocument)part.Document, "[1][1][3]"));
                });
                // The database also still holds 40.
                Assert.Equal("40", Value(Reports(template).Single(), "[1][1][3]"));

                ReportDocument copy = null;
                Run(page, report, "CreateReportDocumetBySample", (part, control) =>
                {
                    copy = (ReportDocument)part.Document;
                    Assert.Equal("10.2", control.Title.WsrTitle.GetByName("okved").Value);
                });
                // Id 0 shows that the copy is a new, unsaved report.
                Assert.Equal(0, copy.Id);
                Assert.Equal(organization.Okpo, copy.Organization.Okpo);
                Assert.Equal("10.2", copy[copy.Template.GetExtraKey("okved")]);
            }
            finally
            {
                TestProgram.Stop(form, page);
            }
        }

        [Fact]
        public void PageFilterPicksTheTemplateForTemplateSelectAndFilteredCreate()
        {
            // A random OKUD from 800000 to 899999 replaces the sample template's code and OKUD
            // attributes, so the filter can match this template alone.
            string okud = new Random().Next(800000, 899999).ToString();
            int id;
            using (var context = Database.Instance.CreateContext())
            {
                var xml = OfflineApplication.Tests.Reports.Samples.TemplateXml.Replace("code=\"600001\"", "code=\"" + okud + "\"").Replace("OKUD=\"600001\"", "OKUD=\"" + okud + "\"");
                var template = Template.CreateTemplate(WsrtTemplate.LoadFromBytes(Encoding.UTF8.GetBytes(xml)), context);
                // The template is made actual and committed before the program starts.
                template.SetActualAndSave(context.Session);
                context.SaveChanges();
                id = template.Id;
            }
            MainForm form;
            var page = Start(out form);
            try
            {
                // The dialog is built from filter rules like the page's. It must preselect the
                // stored template and list only that one.
                using (var select = new TemplateSelectForm(new Dictionary<string, object> { { "FormOkud", okud }, { "FormVersion", "01-02-2020" } }))
                {
                    Assert.Equal(id, select.SelectedTemplate.Id);
                    Assert.Equal(1, select.Templates.Count);
                }

                // The version is matched as the stored version date: another date finds no template.
                var action = (CreateReportFromReportFilteredTemplateAction)ActionsManager.Instance["CreateReportFromReportFilteredTemplateAction"];
                var rules = new Dictionary<string, object> { { "FormName", "продукции" }, { "FormOkud", okud }, { "FormVersion", "01-03-2020" } };
                // CheckCanDo recomputes CanDo from the context's filter rules.
                action.CheckCanDo(new MasterDetailActionContext { CurrentFilterRules = rules });
                Assert.False(action.CanDo);
                rules["FormVersion"] = "01-02-2020";
                // With the matching version the action is enabled again. Run then looks it up by
                // the same id, asserts it can run, and opens the editor with no selection on the
                // template the action picked.
                action.CheckCanDo(new MasterDetailActionContext { CurrentFilterRules = rules });
                int opened = 0;
                Run(page, null, "CreateReportFromReportFilteredTemplateAction", (part, control) => opened = ((ReportDocument)part.Document).Template.Id);
                Assert.Equal(id, opened);
            }
            finally
            {
                TestProgram.Stop(form, page);
            }
        }

        [Fact]
        public void EditorSavesDraftOnTheSettingsInterval()
        {
            Organization organization;
            var template = StoreTemplate(out organization);
            int id = StoreReport(template, organization, 2022, 1, "40");
            // The settings are shared program configuration. The old values are therefore kept and
            // restored in finally, for the other tests.
            var settings = OfflineConfiguration.Default.ReportEditorSettings;
            bool oldEnabled = settings.IsAutoSaveEnabled;
            TimeSpan oldInterval = settings.AutoSaveInterval;
            MainForm form;
            var page = Start(out form);
            try
            {
                settings.IsAutoSaveEnabled = true;
                settings.AutoSaveInterval = TimeSpan.FromMilliseconds(200);
                var selected = page.Context.Session.Get<ReportDocument>(id);
                byte[] draft = null;
                Run(page, selected, "ReportDocumentEdit", (part, control) =>
                {
                    control.MoveNextSection();
                    Type(control, "[1][1][3]", "77");
                    // Polls every 100 ms, up to 50 times (about 5 seconds), pumping messages so
                    // that timer events can run, until the stored report has a draft.
                    for (int i = 0; i < 50 && draft == null; i++)
                    {
                        System.Threading.Thread.Sleep(100);
                        Application.DoEvents();
                        draft = Reports(template).Single().Draft;
                    }
                    // Closes without saving. The draft read before this point is what gets
                    // checked.
                    part.SaveChanges(false);
                });
                Assert.NotNull(draft);
                // The draft bytes are loaded back into a report to read the typed 77.
                Assert.Equal("77", Value(ReportDocument.CreateFromFile("draft.xml", draft, page.Context, false), "[1][1][3]"));
            }
            finally
            {
                settings.IsAutoSaveEnabled = oldEnabled;
                settings.AutoSaveInterval = oldInterval;
                TestProgram.Stop(form, page);
            }
        }

        [Fact]
        public void ReportValidateOnTheSelectedRowReportsABrokenControlAndPassesAGoodReport()
        {
            Organization organization;
            var template = StoreTemplate(out organization);
            var ids = new List<int>();
            using (var context = Database.Instance.CreateContext())
            {
                // The year is 2022 plus ids.Count, giving 2022 and 2023, so both reports can use
                // quarter 1 as separate periods.
                foreach (var export in new[] { "50", "5" })
                {
                    // The export is larger than the total (40) in the first report: control 1 fails.
                    var report = TestDatabase.NewReport(context.Session.Get<Template>(template.Id), context.Session.Get<Organization>(organization.Id), 2022 + ids.Count, 1, "40");
                    ((WsrValueContainer)report.WsrBody.FindReportObject("[1][2][3]")).Value = export;
                    report.SaveReport(context.Session);
                    context.SaveChanges();
                    ids.Add(report.Id);
                }
            }
            MainForm form;
            var page = Start(out form);
            try
            {
                // ReportValidate opens no editor, since the callback is null, so Run returns only
                // the message boxes. Each run must show exactly one.
                Assert.Contains("При прохождении контролей обнаружены ошибки", Run(page, page.Context.Session.Get<ReportDocument>(ids[0]), "ReportValidate", null).Single());
                Assert.Contains("Контроли прошли успешно", Run(page, page.Context.Session.Get<ReportDocument>(ids[1]), "ReportValidate", null).Single());
            }
            finally
            {
                TestProgram.Stop(form, page);
            }
        }
    }
}
