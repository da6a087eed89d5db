using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Aspose.Cells;
using Draveno.Cyrovel.Velbevo.OfflineApplication;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions.MasterDetail;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions.TemplateActions;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Data;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Model;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Misc;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.MasterDetail;
using Draveno.Cyrovel.Velbevo.Reports.Templates;
using FirebirdSql.Data.FirebirdClient;
using OfflineApplication.Business.Data;
using OfflineApplication.Tests.Part003;
using OfflineApplication.Tests.Part004;
using Xunit;

namespace OfflineApplication.Tests.Part010
{
    /// <summary>
    /// Template actions of the templates page (delete, archive, return to work, controls to Excel) on the
    /// embedded database of the started program.
    /// </summary>
    [Collection("Part004 database")]
    public class TemplateActionsTests : IDisposable
    {
        /// <summary>The templates page as the actions see it: selection and checks over the page's own database context.</summary>
        private class TemplatesPage : IMasterDetailView
        {
            public Control MasterControl { get; } = new Panel();
            public IFilter Filter { get { return null; } }
            public IDictionary<string, IApplicationAction> ToolbarActions { get; } = new Dictionary<string, IApplicationAction>();
            public DocumentObjectBase SelectedDocument { get; set; }
            public IList<DocumentObjectBase> CheckedItems { get; } = new List<DocumentObjectBase>();
            public OfflineDbSessionContext Context { get; } = Database.Instance.CreateContext();
            public void RefreshCollectionView() { }
            public bool SetSelectedObject(IDocumentObject document) { return false; }
            public event EventHandler<MasterDetailSelectionChangedEventArgs> SelectedRowChanged;
            public event EventHandler<MasterDetailSelectionChangedEventArgs> CheckedItemsChanged;

            /// <summary>Selects the stored template with this id (read by the page's context), checking the others.</summary>
            public Template Select(int id, params int[] checkedIds)
            {
                SelectedDocument = Context.Session.Get<Template>(id);
                CheckedItems.Clear();
                foreach (var checkedId in checkedIds)
                {
                    CheckedItems.Add(Context.Session.Get<Template>(checkedId));
                }
                CheckedItemsChanged(this, new MasterDetailSelectionChangedEventArgs(typeof(Template), checkedIds.Length > 0));
                SelectedRowChanged(this, new MasterDetailSelectionChangedEventArgs(typeof(Template), checkedIds.Length > 0));
                return (Template)SelectedDocument;
            }
        }

        private readonly System.Windows.Forms.Form _form;
        private readonly TemplatesPage _page;

        public TemplateActionsTests()
        {
            // The database goes to the test database's temp folder.
            Assert.True(Directory.Exists(TestDatabase.Folder));
            _form = Program.Start();
            _page = new TemplatesPage();
            MasterDetailControl.PageFactories[MasterDetailsPage.Templates] = () => _page;
            Program.MainWindow.MasterDetail.ShowPage(MasterDetailsPage.Templates, null);
        }

        public void Dispose()
        {
            _page.Context.Dispose();
            _form.Dispose();
        }

        /// <summary>Stores the sample template under another code and version, as loading a template does; returns its id.</summary>
        private static int Store(long code, string version, string xml = Samples.TemplateXml)
        {
            var wsrt = WsrtTemplate.LoadFromBytes(Encoding.UTF8.GetBytes(xml
                .Replace(@"code=""600001""", @"code=""" + code + @"""").Replace(@"version=""01-02-2020""", @"version=""" + version + @"""")));
            using (var context = Database.Instance.CreateContext())
            {
                var template = Template.CreateTemplate(wsrt, context);
                template.SetActualAndSave(context.Session);
                context.SaveChanges();
                return template.Id;
            }
        }

        private static object Sql(string sql, int id)
        {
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

        private static T Action<T>(string id) where T : class, IApplicationAction
        {
            var action = ActionsManager.Instance[id] as T;
            Assert.NotNull(action);
            return action;
        }

        private static long NewCode()
        {
            return 610000 + Environment.TickCount % 1000 * 100 + new Random().Next(100);
        }

        [Fact]
        public void ArchiveHidesTemplateFromActualTemplatesAndMakeActualBringsItBack()
        {
            long code = NewCode();
            int older = Store(code, "01-02-2020");
            int newer = Store(code, "01-02-2021");
            int form = Convert.ToInt32(Sql("SELECT FORMID FROM TEMPLATES WHERE TEMPLATEID = @id", newer));
            Assert.Equal(newer, Convert.ToInt32(Sql("SELECT ACTUALTEMPLATEID FROM FORMS WHERE FORMID = @id", form)));

            _page.Select(newer);
            var archive = Action<MarkTemplateAsArchive>("MarkTemplateAsArchive");
            Assert.True(archive.CanDo);
            Assert.False(Action<MakeTemplateActual>("MakeTemplateActual").CanDo);
            archive.Do();

            Assert.True(Convert.ToBoolean(Sql("SELECT ISARCHIVE FROM TEMPLATES WHERE TEMPLATEID = @id", newer)));
            Assert.Equal(older, Convert.ToInt32(Sql("SELECT ACTUALTEMPLATEID FROM FORMS WHERE FORMID = @id", form)));
            using (var context = Database.Instance.CreateContext())
            {
                Assert.Equal(older, context.GetActualTemplate(code).ActualTemplate.Id);
            }

            _page.Select(newer);
            var makeActual = Action<MakeTemplateActual>("MakeTemplateActual");
            Assert.True(makeActual.CanDo);
            Assert.False(archive.CanDo);
            makeActual.Do();

            Assert.False(Convert.ToBoolean(Sql("SELECT ISARCHIVE FROM TEMPLATES WHERE TEMPLATEID = @id", newer)));
            Assert.Equal(newer, Convert.ToInt32(Sql("SELECT ACTUALTEMPLATEID FROM FORMS WHERE FORMID = @id", form)));
            using (var context = Database.Instance.CreateContext())
            {
                Assert.Equal(newer, context.GetActualTemplate(code).ActualTemplate.Id);
            }

            // The only template of a form archived: the form keeps no actual template; back to work, it is actual again.
            _page.Select(older);
            archive.Do();
            _page.Select(newer);
            archive.Do();
            Assert.Equal(DBNull.Value, Sql("SELECT ACTUALTEMPLATEID FROM FORMS WHERE FORMID = @id", form));
            _page.Select(older);
            makeActual.Do();
            Assert.Equal(older, Convert.ToInt32(Sql("SELECT ACTUALTEMPLATEID FROM FORMS WHERE FORMID = @id", form)));
        }

        [Fact]
        public void DeleteRefusesTemplatesWithReportsAndRemovesTheOthers()
        {
            long code = NewCode();
            int used = Store(code, "01-02-2020");
            int free = Store(code + 1, "01-02-2020");
            int freeForm = Convert.ToInt32(Sql("SELECT FORMID FROM TEMPLATES WHERE TEMPLATEID = @id", free));
            Sql("INSERT INTO REPORTS (REPORTID, TEMPLATEID) VALUES (NEXT VALUE FOR HIBERNATE_SEQUENCE, @id)", used);

            var delete = Action<DeleteTemplate>("DeleteTemplate");
            var questions = new List<string>();
            var answers = new Queue<DialogResult>();
            delete.ShowMessage = (text, caption, buttons, icon) => { questions.Add(text); return answers.Count > 0 ? answers.Dequeue() : DialogResult.OK; };
            try
            {
                // One template with reports: refused with an error.
                _page.Select(used);
                Assert.True(delete.CanDo);
                delete.Do();
                Assert.Equal(new[] { "По данному шаблону создан отчет. Шаблон не может быть удален" }, questions);

                // Several: the user is asked to leave out those with reports; cancelling deletes nothing.
                questions.Clear();
                _page.Select(used, used, free);
                answers.Enqueue(DialogResult.Cancel);
                delete.Do();
                Assert.Single(questions);

                // Leaving them out, then confirming: only the template without reports goes, with its form.
                questions.Clear();
                answers.Enqueue(DialogResult.OK);
                answers.Enqueue(DialogResult.Yes);
                delete.Do();
                Assert.Equal(2, questions.Count);
                Assert.Contains(code + 1 + " - Сведения о продукции версии 01-02-2020 будет удален", questions[1]);
            }
            finally
            {
                delete.ShowMessage = MessageBox.Show;
            }

            Assert.Equal(1, Convert.ToInt32(Sql("SELECT COUNT(*) FROM TEMPLATES WHERE TEMPLATEID = @id", used)));
            Assert.Equal(0, Convert.ToInt32(Sql("SELECT COUNT(*) FROM TEMPLATES WHERE TEMPLATEID = @id", free)));
            Assert.Equal(0, Convert.ToInt32(Sql("SELECT COUNT(*) FROM FORMS WHERE FORMID = @id", freeForm)));
        }

        [Fact]
        public void ControlsWorkbookListsEveryControlOfTheTemplate()
        {
            int id = Store(NewCode(), "01-02-2020", Samples.TemplateXml.Replace(@"<control id=""3""", @"<control id=""3"" condition=""{[1][1][3]} |&gt;| 0"" fault=""1"""));
            var template = _page.Select(id);
            var export = Action<TemplateControlsExportExcel>("TemplateControlsExportExcel");
            Assert.True(export.CanDo);
            Assert.True(ActionsManager.Instance["TemplateControlsPrintExcel"].CanDo);

            string file = Path.Combine(Path.GetTempPath(), "controls-" + Guid.NewGuid().ToString("N") + ".xls");
            export.FormatDocument().Save(file);
            Cells cells;
            using (var stream = File.OpenRead(file))
            {
                cells = new Workbook(stream).Worksheets[0].Cells;
            }
            File.Delete(file);

            var rows = Enumerable.Range(0, cells.MaxRow + 1)
                .Select(r => string.Join("|", Enumerable.Range(0, 7).Select(c => cells[r, c].StringValue)))
                .ToList();
            Assert.Equal("Контроли формы по ОКУД 0600001||||||", rows[0]);
            Assert.Equal("Сведения о продукции||||||", rows[1]);
            Assert.Equal(template.WsrBody.Controls.Count, rows.Count(r => r.Contains("|да|") || r.Contains("|нет|")));
            Assert.Contains("1|да|Экспорт не больше всего|||2|", rows);
            Assert.Contains("2|нет|Во II квартале всего не меньше 100||(&NP = 2)|2|", rows);
            Assert.Contains("3|да|Строки со 2-й не больше 500|{[1][1][3]} |>| 0||2|1", rows);
        }
    }
}
