/*
 * Runs the templates page's archive, return-to-work, delete and controls-to-Excel actions on
 * templates stored by each test in the program's database. xUnit makes a new instance per test, so
 * each test starts its own main window and Dispose stops it. Store gives each template a code from
 * NewCode, and the page is filtered by a name that carries that code, so tests see only their own
 * templates. Results are checked on the page, through the actions' non-public steps, and by direct
 * SQL against the forms table.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Aspose.Cells;
using Draveno.Cyrovel.Velbevo.OfflineApplication;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions.TemplateActions;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Data;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Misc;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.MasterDetail;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.MasterDetail.Controls;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Windows;
using Draveno.Cyrovel.Velbevo.Reports.Templates;
using FirebirdSql.Data.FirebirdClient;
using OfflineApplication.Business.Data;
using OfflineApplication.Tests.Reports;
using Xunit;

namespace OfflineApplication.Tests.App
{
    /// <summary>
    /// Template actions run from the templates page of the started program (delete, archive, return to work,
    /// controls to Excel) on its embedded database.
    /// </summary>
    [Collection("Database")]
    public class TemplateActionsTests : IDisposable
    {
        private readonly MainForm _form;

        public TemplateActionsTests()
        {
            _form = TestProgram.Start();
            _form.Show();
        }

        public void Dispose()
        {
            TestProgram.Stop(_form);
        }

        /// <summary>The templates page with the templates of this name (and this status, when given).</summary>
        private SelectTemplateMasterDetail ShowTemplates(string name, bool? archive = null)
        {
            // Without a status only the name restricts the page, so archived and working templates
            // both show.
            var restrictions = new Dictionary<string, object> { { "Name", name } };
            if (archive.HasValue)
            {
                restrictions.Add("IsArchive", archive.Value);
            }
            _form.MasterDetail.ShowPage(MasterDetailsPage.Templates, restrictions);
            return (SelectTemplateMasterDetail)_form.MasterDetail.CurrentView;
        }

        /// <summary>Stores the sample template under another code, version and name, as loading a template does; returns its id.</summary>
        private static int Store(long code, string version, string name, string xml = Samples.TemplateXml)
        {
            // Each Replace needs the exact attribute text of Samples.TemplateXml; an xml passed in
            // without one of them keeps that value unchanged.
            var wsrt = WsrtTemplate.LoadFromBytes(Encoding.UTF8.GetBytes(xml.Replace(@"code=""600001""", @"code=""" + code + @"""")
                .Replace(@"version=""01-02-2020""", @"version=""" + version + @"""").Replace(@"name=""Сведения о продукции""", @"name=""" + name + @"""")));
            using (var context = Database.Instance.CreateContext())
            {
                // Created, made actual and committed as a loaded template is, so the id is
                // assigned by the time it is returned.
                var template = Template.CreateTemplate(wsrt, context);
                template.SetActualAndSave(context.Session);
                context.SaveChanges();
                return template.Id;
            }
        }

        private static object Sql(string sql, int id)
        {
            // A separate Firebird connection reads committed rows, apart from any page session.
            using (var connection = new FbConnection(new FbClientInitializer().ConnectionString))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = sql;
                    command.Parameters.Add(new FbParameter("@id", id));
                    return command.ExecuteScalar();
                }
            }
        }

        private static long NewCode()
        {
            // % and * bind left to right, so this is (TickCount % 1000) * 100 plus 0 to 99: a
            // TickCount of 123456 and a draw of 7 give 610000 + 45600 + 7 = 655607.
            return 610000 + Environment.TickCount % 1000 * 100 + new Random().Next(100);
        }


        /// <summary>Selects the row of the stored template with this id on the page.</summary>
        private static bool Select(SelectTemplateMasterDetail page, int id)
        {
            // The template is fetched through the page's own session before it is selected; the
            // result says whether a row was selected.
            return page.SetSelectedObject(page.Context.Session.Get<Template>(id));
        }

        private static int ActualTemplateOfForm(int templateId)
        {
            object actual = Sql("SELECT f.ACTUALTEMPLATEID FROM FORMS f JOIN TEMPLATES t ON t.FORMID = f.FORMID WHERE t.TEMPLATEID = @id", templateId);
            // A form without an actual template gives DBNull, mapped to 0; no matching row gives
            // null, which Convert.ToInt32 also turns into 0.
            return actual == DBNull.Value ? 0 : Convert.ToInt32(actual);
        }

        [Fact]
        public void ArchiveHidesTemplateFromActualTemplatesAndMakeActualBringsItBack()
        {
            long code = NewCode();
            string name = "Архивируемая форма " + code;
            int older = Store(code, "01-02-2020", name);
            int newer = Store(code, "01-02-2021", name);
            // Both versions share one form, so the form found through the older id has the newer
            // version as its actual template.
            Assert.Equal(newer, ActualTemplateOfForm(older));

            var page = ShowTemplates(name, false);
            Assert.Equal(2, page.TableRowsCount);
            Assert.True(Select(page, newer));
            IApplicationAction archive = page.ToolbarActions["MarkTemplateAsArchive"];
            Assert.True(archive.CanDo);
            // A working template can be archived but not made actual; the archived one later shows
            // the reverse.
            Assert.False(page.ToolbarActions["MakeTemplateActual"].CanDo);
            archive.Do();

            // Archived: out of the actual templates; the form's actual template is the older one.
            Assert.Equal(1, page.TableRowsCount);
            // Archiving the actual template hands the form's actual role to the remaining working
            // version.
            Assert.Equal(older, ActualTemplateOfForm(newer));

            page = ShowTemplates(name, true);
            Assert.True(Select(page, newer));
            IApplicationAction makeActual = page.ToolbarActions["MakeTemplateActual"];
            Assert.True(makeActual.CanDo);
            Assert.False(archive.CanDo);
            makeActual.Do();

            Assert.Equal(0, page.TableRowsCount);
            Assert.Equal(2, ShowTemplates(name, false).TableRowsCount);
            // Made actual again, the newer version returns to the working list and is again the
            // form's actual template.
            Assert.Equal(newer, ActualTemplateOfForm(newer));

            // Both archived: the form keeps no actual template; one back to work is actual again.
            page = ShowTemplates(name);
            // The page without a status filter shows both, so both are selected and archived with
            // the same action.
            foreach (int id in new[] { older, newer })
            {
                Assert.True(Select(page, id));
                archive.Do();
            }
            Assert.Equal(0, ActualTemplateOfForm(older));
            Assert.True(Select(page, older));
            makeActual.Do();
            // Returning one archived template to work makes it the form's actual template, though
            // it is the older version.
            Assert.Equal(older, ActualTemplateOfForm(older));
        }

        [Fact]
        public void DeleteTakesEveryTickedTemplateWithoutReports()
        {
            // Only the path that asks nothing before the confirmation: templates with reports open a message box.
            long code = NewCode();
            string name = "Удаляемая форма " + code;
            int first = Store(code, "01-02-2020", name);
            int second = Store(code + 1, "01-02-2020", name);

            var page = ShowTemplates(name);
            var delete = page.ToolbarActions["DeleteTemplate"];
            var grid = page.Controls.Find("dataGridView", true).OfType<DataGridView>().Single();
            // The rows are copied to a list before their first cell, the tick box, is set.
            foreach (DataGridViewRow row in grid.Rows.Cast<DataGridViewRow>().ToList())
            {
                row.Cells[0].Value = true;
            }
            Assert.Equal(2, page.CheckedItems.Count);
            Assert.True(delete.CanDo);
            // PrepareForDelete is private; it returns the templates the delete would take, here
            // both ticked ones, compared as sorted ids.
            var prepared = (IList<Template>)TestProgram.Call(delete, typeof(DeleteTemplate), "PrepareForDelete");
            Assert.Equal(new[] { first, second }, prepared.Select(t => t.Id).OrderBy(id => id));
        }

        [Fact]
        public void ControlsWorkbookListsEveryControlOfTheTemplate()
        {
            long code = NewCode();
            string name = "Форма с контролями " + code;
            // Adds a condition and fault to control 3; the escaped &gt; in the XML shows as > in
            // the workbook.
            int id = Store(code, "01-02-2020", name, Samples.TemplateXml.Replace(@"<control id=""3""", @"<control id=""3"" condition=""{[1][1][3]} |&gt;| 0"" fault=""1"""));
            var page = ShowTemplates(name);
            Assert.True(Select(page, id));
            var export = (TemplateControlsExportExcel)page.ToolbarActions["TemplateControlsExportExcel"];
            Assert.True(export.CanDo);
            Assert.True(page.ToolbarActions["TemplateControlsPrintExcel"].CanDo);

            string file = Path.Combine(Path.GetTempPath(), "controls-" + Guid.NewGuid().ToString("N") + ".xls");
            ((Workbook)TestProgram.Call(export, typeof(TemplateControlsExcelActionBase), "FormatDocument")).Save(file);
            Cells cells;
            using (var stream = File.OpenRead(file))
            {
                cells = new Workbook(stream).Worksheets[0].Cells;
            }
            File.Delete(file);

            // Each sheet row becomes its first seven cells joined by |, so an empty cell shows as
            // nothing between two bars.
            var rows = Enumerable.Range(0, cells.MaxRow + 1)
                .Select(r => string.Join("|", Enumerable.Range(0, 7).Select(c => cells[r, c].StringValue)))
                .ToList();
            // The heading's number stays 0600001 whatever code Store gave; row 2 is not checked.
            Assert.Equal("Контроли формы по ОКУД 0600001||||||", rows[0]);
            Assert.Equal(name + "||||||", rows[1]);
            Assert.Equal("Код|Обяза-тельный|Описание|Условие|Период|Точность|Погреш-ность", rows[3]);
            // One row per control from row 4 on; control 3 shows the added condition and the fault
            // value 1.
            Assert.Equal(new[]
            {
                "1|да|Экспорт не больше всего|||2|",
                "2|нет|Во II квартале всего не меньше 100||(&NP = 2)|2|",
                "3|да|Строки со 2-й не больше 500|{[1][1][3]} |>| 0||2|1"
            }, rows.Skip(4));
        }
    }
}
