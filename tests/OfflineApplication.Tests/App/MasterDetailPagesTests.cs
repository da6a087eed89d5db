/*
 * Drives the main window's master-detail pages on the program started by TestProgram. The
 * templates page is checked for filter, paging, detail panel and refresh, and the reports page for
 * organization filter, toolbar enabling and the move-to-form actions. Rows are ticked in the
 * reports grid, the organizations page is filtered, and the menu XML is checked against the
 * registered actions. Data is stored directly through Database.Instance contexts. Controls are
 * found by walking the control tree, and clicks go through PerformClick or reflected mouse
 * handlers. Prefixes, random OKPO values and separate form codes keep each test's data apart in
 * the shared database, and each test stops the program in finally.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Draveno.Cyrovel.Velbevo.OfflineApplication;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions.MasterDetail;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Data;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Misc;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.MasterDetail;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.MasterDetail.Controls;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Menu;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Windows;
using Draveno.Cyrovel.Velbevo.Reports.Templates;
using Xunit;

namespace OfflineApplication.Tests.App
{
    /// <summary>
    /// The pages of the main window on the embedded database (temp folder, as the program start tests):
    /// rows, filter, paging, details, toolbars from the menu XML.
    /// </summary>
    [Collection("Database")]
    public class MasterDetailPagesTests
    {
        /// <summary>
        /// A minimal template text for string.Format: {0} is the form code, used as code, id,
        /// cipher and OKUD, and {1} is the name. Braces in rules are doubled so Format keeps them.
        /// There is one section with two rows and two controls, so a template's detail lists
        /// control ids 1 and 2.
        /// </summary>
        private const string TemplateXml =
@"<?xml version=""1.0"" encoding=""utf-8""?>
<metaForm code=""{0}"" idp=""4"" idf=""{0}"" shifr=""Т-{0}"" name=""{1}"" obj=""okpo"" OKUD=""{0}"" version=""01-02-2020"" format-version=""1.3"">
  <settings><sign>false</sign><validation>always</validation><notEmpty>true</notEmpty></settings>
  <title><item field=""okpo"" name=""ОКПО"" /><item field=""name"" name=""Наименование"" /></title>
  <sections>
    <section code=""1"" name=""Производство"">
      <columns>
        <column code=""1"" type=""B"" name=""Код строки"" />
        <column code=""3"" type=""Z"" name=""Всего""><default-cell column=""3"" format=""N(10,2)"" inputType=""1"" /></column>
      </columns>
      <rows><row code=""1"" type=""F"" name=""Всего"" /><row code=""2"" type=""F"" name=""экспорт"" /></rows>
    </section>
  </sections>
  <controls>
    <control id=""1"" name=""Экспорт не больше всего"" rule=""{{[1][1][3]}} |&gt;=| {{[1][2][3]}}"" />
    <control id=""2"" name=""Всего не меньше 100"" rule=""{{[1][1][3]}} |&gt;=| 100"" periodClause=""(&amp;NP = 2)"" />
  </controls>
</metaForm>";

        /// <summary>Stores templates named prefix + number, each of its own form.</summary>
        private static List<Template> SeedTemplates(string prefix, int firstCode, int count)
        {
            var result = new List<Template>();
            using (OfflineDbSessionContext context = Database.Instance.CreateContext())
            {
                for (int i = 0; i < count; i++)
                {
                    // Form codes and names follow the loop index: for example, prefix "P", first
                    // code 7100001 and count 12 give codes 7100001 to 7100012 named "P 1" to "P
                    // 12".
                    string xml = string.Format(TemplateXml, firstCode + i, prefix + " " + (i + 1));
                    Template template = Template.CreateTemplate(WsrtTemplate.LoadFromBytes(Encoding.UTF8.GetBytes(xml)), context);
                    // Each template is made actual and saved in the session; SaveChanges after the
                    // loop commits all of them together.
                    template.SetActualAndSave(context.Session);
                    result.Add(template);
                }
                context.SaveChanges();
            }
            return result;
        }

        /// <summary>
        /// Depth-first search: goes through the children in order and descends into each child
        /// before its later siblings. It returns the first control of type T, or null when there is
        /// none.
        /// </summary>
        private static T Find<T>(Control parent) where T : Control
        {
            foreach (Control child in parent.Controls)
            {
                var found = child as T ?? Find<T>(child);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        private static Button Button(Control filter, string text)
        {
            // Single throws unless exactly one button on the filter carries this text.
            return filter.Controls.OfType<Button>().Single(b => b.Text == text);
        }

        [Fact]
        public void TemplatesPage_ListsRows_FilterNarrows_PagingMoves_DetailShowsControlsOfSelected()
        {
            var form = TestProgram.Start();
            List<Template> seeded = SeedTemplates("Страничная форма", 7100001, 12);
            try
            {
                form.Show();
                MasterDetailControl host = form.MasterDetail;
                host.ShowPage(MasterDetailsPage.Templates, null);
                var page = (SelectTemplateMasterDetail)host.CurrentView;
                var grid = Find<DataGridView>(page);
                // At least 12, because other tests may already have stored templates in the shared
                // database.
                Assert.True(grid.Rows.Count >= 12);

                var filter = (BaseFilter)page.Filter;
                // The filter's only NumericUpDown sets the page size to 10, so 12 matching
                // templates give 10 rows on page 1 and 2 on page 2.
                filter.Controls.OfType<NumericUpDown>().Single().Value = 10;
                // The names start with a capital letter but the filter is lower case, and the test
                // still expects all 12 matches. TableRowsCount is the total over all pages.
                host.ShowPage(MasterDetailsPage.Templates, new Dictionary<string, object> { { "Name", "страничная" } });
                Assert.Equal(12, page.TableRowsCount);
                Assert.Equal(10, grid.Rows.Count);
                Assert.Equal("Страница 1 из 2", filter.Controls.OfType<Label>().Single(l => l.Text.StartsWith("Страница")).Text);

                // The ">" button moves one page on and "<<" goes back to the first page.
                Button(filter, ">").PerformClick();
                Assert.Equal(2, grid.Rows.Count);
                Assert.Equal(2, filter.CurrentPage);
                Button(filter, "<<").PerformClick();
                Assert.Equal(10, grid.Rows.Count);

                // Names sort descending as text (9, 8 ... 2, 12, 11 on the first page): the second template is shown and is selected; its controls fill the detail panel.
                Template selected = seeded[1];
                // The second seeded template is on the shown first page, so selecting it is
                // expected to succeed. The page then has one detail, a TemplateControlsDetail for
                // that template.
                Assert.True(((IMasterDetailView)page).SetSelectedObject(selected));
                Assert.Equal(selected.Id, page.SelectedDocument.Id);
                var detail = (TemplateControlsDetail)page.Details.Single();
                Assert.Equal(selected.Id, ((Template)detail.Document).Id);
                var controls = Find<DataGridView>(detail);
                // The first column of the detail grid holds the control ids from the template XML,
                // 1 and 2.
                Assert.Equal(new object[] { 1, 2 }, controls.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[0].Value).ToArray());

                // The selection reaches the program and the template actions of the page toolbar.
                Assert.Same(page.SelectedDocument, Program.GetSelectedObjects(SelectedObjectLayer.MasterDetail).Single());
                Assert.True(page.ToolbarActions["DeleteTemplate"].CanDo);
                Assert.True(page.ToolbarActions["MoveToReportsOfThisFormAction"].CanDo);

                // Refresh (toolbar) rereads the list and keeps the selected template.
                SeedTemplates("Страничная форма", 7100013, 1);
                // A thirteenth matching template has just been stored behind the page's back, so
                // after refresh the count must rise from 12 to 13.
                IApplicationAction refresh = ActionsManager.Instance["Обновить"];
                Assert.True(refresh.CanDo);
                refresh.Do();
                Assert.Equal(13, page.TableRowsCount);
                Assert.Equal(selected.Id, page.SelectedDocument.Id);

                // Clearing leaves no restrictions, and the list again holds at least the seeded
                // templates.
                Button(filter, "Очистить фильтр").PerformClick();
                Assert.True(page.TableRowsCount >= 12);
                Assert.Empty(filter.GetFilterRestrictions());
            }
            finally
            {
                TestProgram.Stop(form);
            }
        }

        /// <summary>Two organizations; three drafts of the first template for the first one (the third archived), one of the second for the second.</summary>
        private static List<ReportDocument> SeedReports(List<Template> templates, out string okpo)
        {
            var result = new List<ReportDocument>();
            // A random OKPO keeps this seed apart in the shared database. Next excludes its upper
            // bound, so the largest first value is 99999998 and the second organization's OKPO is
            // still eight digits.
            okpo = new Random().Next(10000000, 99999999).ToString();
            using (OfflineDbSessionContext context = Database.Instance.CreateContext())
            {
                var first = new Organization { Okpo = okpo, ShortName = "ООО Первая" };
                var second = new Organization { Okpo = (int.Parse(okpo) + 1).ToString(), ShortName = "ООО Вторая" };
                first.Save(context.Session);
                second.Save(context.Session);
                // Each tuple is a template index, an organization and a period number. Periods 1,
                // 2 and 3 of the first template go to the first organization, and period 1 of the
                // second template to the second.
                foreach (var item in new[] { Tuple.Create(0, first, 1), Tuple.Create(0, first, 2), Tuple.Create(0, first, 3), Tuple.Create(1, second, 1) })
                {
                    // The template is loaded again in this context's session, so the report refers
                    // to an object of the same session.
                    var report = new ReportDocument(context.Session.Get<Template>(templates[item.Item1].Id), 2024) { Organization = item.Item2, PeriodNumber = item.Item3 };
                    report.SaveDraft(context.Session);
                    result.Add(report);
                }
                // The third report (first organization, period 3) is made Obsolete; it is the
                // archived case for the toolbar checks.
                result[2].ChangeState(ReportState.Obsolete);
                result[2].Save(context.Session);
                context.SaveChanges();
            }
            return result;
        }

        /// <summary>Stores the reports of SeedReports and shows the program's reports page filtered by the first organization (its three reports).</summary>
        private static IMasterDetailView ShowReportsPage(MainForm form, List<Template> templates, out List<ReportDocument> reports)
        {
            string okpo;
            reports = SeedReports(templates, out okpo);
            form.Show();
            // The Okpo filter limits the page to the first organization's three reports.
            form.MasterDetail.ShowPage(MasterDetailsPage.Reports, new Dictionary<string, object> { { "Okpo", okpo } });
            return form.MasterDetail.CurrentView;
        }

        [Fact]
        public void ReportsPage_FiltersByOrganization_ToolbarFollowsSelection_MoveToReportsOfFormFiltersByForm()
        {
            var form = TestProgram.Start();
            List<Template> templates = SeedTemplates("Отчётная форма", 7200001, 2);
            try
            {
                List<ReportDocument> reports;
                IMasterDetailView page = ShowReportsPage(form, templates, out reports);
                MasterDetailControl host = form.MasterDetail;
                var grid = Find<DataGridView>(page.MasterControl);

                Assert.Equal(3, grid.Rows.Count);
                // Distinct over the Organization column shows that every row belongs to the first
                // organization.
                Assert.Equal(new[] { "ООО Первая" }, grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells["Organization"].Value).Distinct());

                // A draft accepts archiving, not return to work; an archived report the other way round. The toolbar buttons follow.
                ToolStrip toolbar = form.Controls.OfType<ToolStrip>().Single(t => !(t is MenuStrip));
                // A toolbar button is matched to its action through its Tag, which holds the
                // page's action object.
                Func<string, ToolStripItem> button = id => toolbar.Items.Cast<ToolStripItem>().Single(i => i.Tag == page.ToolbarActions[id]);
                Assert.True(page.SetSelectedObject(reports[0]));
                Assert.True(page.ToolbarActions["ReportDocumentMarkAsObsolete"].CanDo);
                Assert.False(page.ToolbarActions["ReportDocumentReturnToWork"].CanDo);
                Assert.True(button("ReportDocumentMarkAsObsolete").Enabled);
                Assert.False(button("ReportDocumentReturnToWork").Enabled);
                Assert.True(page.SetSelectedObject(reports[2]));
                Assert.False(page.ToolbarActions["ReportDocumentMarkAsObsolete"].CanDo);
                Assert.True(page.ToolbarActions["ReportDocumentReturnToWork"].CanDo);
                Assert.False(button("ReportDocumentMarkAsObsolete").Enabled);
                Assert.True(button("ReportDocumentReturnToWork").Enabled);

                // An identifying field given to the second form after its report was stored is listed empty for that report.
                using (OfflineDbSessionContext context = Database.Instance.CreateContext())
                {
                    // The extra field is added in its own context after the second form's report
                    // was stored, so that report has no value for it.
                    Template second = context.Session.Get<Template>(templates[1].Id);
                    second.AddExtraField("okved", "ОКВЭД", 0);
                    second.Save(context.Session);
                    context.SaveChanges();
                }

                // Both twins of the action open the reports page filtered by the selected template's form.
                foreach (var action in new MasterDetailActionBase[]
                         {
                             new Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions.MasterDetail.MoveToReportsOfThisFormAction(),
                             new Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions.TemplateActions.MoveToReportsOfThisFormAction()
                         })
                {
                    // Each action switches to the reports page, so the templates page is shown
                    // again before each one.
                    host.ShowPage(MasterDetailsPage.Templates, null);
                    // CheckCanDo gets a context whose selected document is the second template,
                    // loaded in the current page's session; Do then acts on that template.
                    action.CheckCanDo(new MasterDetailActionContext { SelectedDocument = host.CurrentView.Context.Session.Get<Template>(templates[1].Id) });
                    Assert.True(action.CanDo);
                    action.Do();
                    Assert.Same(page, host.CurrentView);
                    // Do brings back the same reports page object, now restricted by the form's
                    // OKUD. Only the second organization's report is listed, so the form filter
                    // takes the place of the earlier OKPO filter.
                    Assert.Equal(templates[1].Okud, page.Filter.GetFilterRestrictions()["FormOkud"]);
                    Assert.Equal(1, grid.Rows.Count);
                    Assert.Equal("ООО Вторая", grid.Rows[0].Cells["Organization"].Value);
                    // The missing extra field is shown as its name followed by " - " and an empty
                    // value.
                    Assert.Equal("ОКВЭД - ", grid.Rows[0].Cells["ExtraKeys"].Value);
                }
            }
            finally
            {
                TestProgram.Stop(form);
            }
        }

        [Fact]
        public void ReportsPage_RowsTickedByClicks_AreTheCheckedReportsAtOnce_HeaderBoxTicksAll()
        {
            var form = TestProgram.Start();
            List<Template> templates = SeedTemplates("Отмечаемая форма", 7300001, 2);
            try
            {
                List<ReportDocument> reports;
                IMasterDetailView page = ShowReportsPage(form, templates, out reports);
                var grid = Find<DataGridView>(page.MasterControl);
                // A left click in the middle of the tick box of a row (-1: the column header), as the user makes it.
                Action<int> click = row =>
                {
                    // Column 0 is the tick column, and row -1 gives the header cell's rectangle;
                    // the click is aimed at its centre.
                    Rectangle box = grid.GetCellDisplayRectangle(0, row, false);
                    var at = new MouseEventArgs(MouseButtons.Left, 1, box.X + box.Width / 2, box.Y + box.Height / 2, 0);
                    // The protected mouse handlers are invoked by reflection in the order a real
                    // click raises them: down, up, click.
                    TestProgram.Call(grid, typeof(DataGridView), "OnMouseDown", at);
                    TestProgram.Call(grid, typeof(DataGridView), "OnMouseUp", at);
                    TestProgram.Call(grid, typeof(DataGridView), "OnMouseClick", at);
                };
                // A row's id is read from the ObjectID column of its bound DataRowView, so rows
                // can be compared with CheckedItems.
                Func<int, int> rowId = row => (int)((DataRowView)grid.Rows[row].DataBoundItem)["ObjectID"];
                // Ids are sorted, so the comparison ignores order.
                Func<int[]> checkedIds = () => page.CheckedItems.Select(d => d.Id).OrderBy(id => id).ToArray();

                // The row ticked last is checked at once, with no click on another row.
                click(0);
                click(2);
                Assert.Equal(new[] { rowId(0), rowId(2) }.OrderBy(id => id), checkedIds());

                // A click on the header tick box ticks all three rows; a second click unticks them
                // all and leaves CheckedItems empty.
                click(-1);
                Assert.Equal(reports.Take(3).Select(r => r.Id).OrderBy(id => id), checkedIds());
                Assert.Equal(3, grid.Rows.Cast<DataGridViewRow>().Count(r => (bool)r.Cells[0].Value));
                click(-1);
                Assert.Empty(page.CheckedItems);
            }
            finally
            {
                TestProgram.Stop(form);
            }
        }

        [Fact]
        public void OrganizationsPage_FilterNarrowsToNamedOrganizations_SelectionEnablesEditAndDelete()
        {
            var form = TestProgram.Start();
            // A random number in the prefix keeps this run's organizations apart from others in
            // the shared database.
            string prefix = "Страничная организация " + new Random().Next(1000, 9999);
            var seeded = new List<Organization>();
            using (OfflineDbSessionContext context = Database.Instance.CreateContext())
            {
                // Stored in the order В, А, Б, so the sorted listing asserted below differs from
                // the order of insertion.
                foreach (string suffix in new[] { "В", "А", "Б" })
                {
                    var organization = new Organization { Okpo = new Random().Next(10000000, 99999999).ToString(), ShortName = prefix + " " + suffix };
                    organization.Save(context.Session);
                    seeded.Add(organization);
                }
                context.SaveChanges();
            }
            try
            {
                form.Show();
                // The filter is given in upper case; the test still expects all three
                // organizations, sorted by short name.
                form.MasterDetail.ShowPage(MasterDetailsPage.Organizations, new Dictionary<string, object> { { "ShortName", prefix.ToUpper() } });
                IMasterDetailView page = form.MasterDetail.CurrentView;
                var grid = Find<DataGridView>(page.MasterControl);
                Assert.Equal(new[] { prefix + " А", prefix + " Б", prefix + " В" },
                    grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells["ShortName"].Value));

                // Selecting null is refused. Selecting a listed organization (the one ending in Б)
                // succeeds and enables the edit and delete actions.
                Assert.False(page.SetSelectedObject(null));
                Assert.True(page.SetSelectedObject(seeded[2]));
                Assert.Equal(seeded[2].Id, page.SelectedDocument.Id);
                Assert.True(page.ToolbarActions["EditOrganizationAction"].CanDo);
                Assert.True(page.ToolbarActions["DeleteOrganizationAction"].CanDo);
            }
            finally
            {
                TestProgram.Stop(form);
            }
        }

        [Fact]
        public void MenuXml_ListsEveryReportActionOnce_AndSkipsUnregisteredActions()
        {
            // Every action name on the report toolbar menu must appear once and must be
            // registered.
            List<string> toolbar = MenuXml.ReadMenuStructure("ReportToolbarMenu").Items.Select(i => i.Action).ToList();
            Assert.Equal(toolbar.Count, toolbar.Distinct().Count());
            Assert.All(toolbar, a => Assert.NotNull(ActionsManager.Instance[a]));
            // ReportSave has no place in today's program (README), so it is on no menu.
            foreach (IApplicationAction action in ActionsManager.Instance.GetAllActions()
                .Where(a => a.ActionAttribute.ObjectType == typeof(ReportDocument) && a.ActionAttribute.Name != "ReportSave"))
            {
                // Every registered ReportDocument action except ReportSave must be on the toolbar;
                // names are compared without regard to case.
                Assert.Contains(action.ActionAttribute.Name, toolbar, StringComparer.OrdinalIgnoreCase);
            }
            // A menu item whose action the program does not have is not read.
            Assert.DoesNotContain(MenuXml.ReadMenuStructure("FirstDepartmentReportToolbarMenu").Items, i => ActionsManager.Instance[i.Action] == null);
        }
    }
}
