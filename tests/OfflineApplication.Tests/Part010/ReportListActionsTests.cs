using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Draveno.Cyrovel.Velbevo.OfflineApplication;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions.MasterDetail;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions.ReportActions;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Data;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Model;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Misc;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.MasterDetail;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Windows;
using Draveno.Cyrovel.Velbevo.Reports;
using Draveno.Cyrovel.Velbevo.Reports.Templates;
using NPOI.HSSF.UserModel;
using OfflineApplication.Business.Data;
using Xunit;

namespace OfflineApplication.Tests.Part010
{
    /// <summary>
    /// Actions of the reports page run on reports the code made and stored in the embedded database of the started program.
    /// </summary>
    [Collection("Part004 database")]
    public class ReportListActionsTests
    {
        private const string TemplateXml =
@"<?xml version=""1.0"" encoding=""utf-8""?>
<metaForm code=""610012"" idp=""4"" idf=""12"" shifr=""12-Т"" name=""Проба списка"" obj=""okpo"" OKUD=""610012"" version=""01-01-2024"" format-version=""1.3"">
  <settings><sign>false</sign><validation>always</validation><notEmpty>false</notEmpty></settings>
  <title><item field=""okpo"" name=""ОКПО"" /></title>
  <sections>
    <section code=""1"" name=""Отгрузка"">
      <columns>
        <column code=""1"" type=""B"" name=""Код строки"" />
        <column code=""2"" type=""Z"" name=""Всего""><default-cell column=""2"" format=""N(10,2)"" inputType=""1"" /></column>
      </columns>
      <rows><row code=""1"" type=""F"" name=""Всего"" /></rows>
    </section>
  </sections>
</metaForm>";

        /// <summary>The reports page: given reports, selected or checked as a user does.</summary>
        private class ReportsPage : IMasterDetailView
        {
            public ReportsPage(OfflineDbSessionContext context)
            {
                Context = context;
            }

            public Control MasterControl { get; } = new Panel();
            public IFilter Filter { get { return null; } }
            public IDictionary<string, IApplicationAction> ToolbarActions { get; } = new Dictionary<string, IApplicationAction>();
            public DocumentObjectBase SelectedDocument { get; set; }
            public IList<DocumentObjectBase> CheckedItems { get; } = new List<DocumentObjectBase>();
            public OfflineDbSessionContext Context { get; private set; }
            public int Refreshed { get; private set; }
            public void RefreshCollectionView() { Refreshed++; }
            public bool SetSelectedObject(IDocumentObject document) { return false; }
            public event EventHandler<MasterDetailSelectionChangedEventArgs> SelectedRowChanged;
            public event EventHandler<MasterDetailSelectionChangedEventArgs> CheckedItemsChanged;

            public void Select(ReportDocument report)
            {
                SelectedDocument = report;
                SelectedRowChanged(this, new MasterDetailSelectionChangedEventArgs(typeof(ReportDocument), CheckedItems.Count > 0));
            }

            public void Check(params ReportDocument[] reports)
            {
                CheckedItems.Clear();
                foreach (var r in reports) CheckedItems.Add(r);
                CheckedItemsChanged(this, new MasterDetailSelectionChangedEventArgs(typeof(ReportDocument), reports.Length > 0));
            }
        }

        /// <summary>The export action with the workbook written to a given file instead of the file dialog's.</summary>
        [Action("ReportDocumentExportExcelToFile", "", "", typeof(ReportDocument))]
        private class ExportToFile : ReportDocumentExportExcel
        {
            public void Save(string fileName)
            {
                FormatDocument().Save(fileName);
            }
        }

        /// <summary>The program's own reports page, put back after each test.</summary>
        private static Func<IMasterDetailView> _reportsFactory;

        static ReportListActionsTests()
        {
            // The same temp application-data folder as the program start tests.
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(ProgramStartTests).TypeHandle);
        }

        /// <summary>
        /// Starts the program with the reports page on its own context and stores drafts of one organization, one per
        /// quarter, made by the code; returns them as the page's context loaded them.
        /// </summary>
        private static List<ReportDocument> Start(int count, out MainForm form, out ReportsPage page)
        {
            form = (MainForm)Program.Start();
            var ids = new List<int>();
            using (var context = Database.Instance.CreateContext())
            {
                var wsrt = WsrtTemplate.LoadFromBytes(Encoding.UTF8.GetBytes(TemplateXml));
                var template = context.GetByTemplateCodeAndVersion(wsrt.Code, wsrt.Version);
                if (template == null)
                {
                    template = Template.CreateTemplate(wsrt, context);
                    template.SetActualAndSave(context.Session);
                }
                var organization = new Organization { Okpo = new Random().Next(10000000, 99999999).ToString(), ShortName = "ООО Ромашка" };
                organization.Save(context.Session);
                for (int i = 1; i <= count; i++)
                {
                    var report = new ReportDocument(template, 2024) { Organization = organization, PeriodNumber = i };
                    ((WsrValueContainer)report.WsrBody.FindReportObject("[1][1][2]")).Value = (100 + i) + ".5";
                    report.SaveDraft(context.Session);
                    context.SaveChanges();
                    ids.Add(report.Id);
                }
            }

            var reportsPage = page = new ReportsPage(Database.Instance.CreateContext());
            MasterDetailControl.PageFactories.TryGetValue(MasterDetailsPage.Reports, out _reportsFactory);
            MasterDetailControl.PageFactories[MasterDetailsPage.Reports] = () => reportsPage;
            form.MasterDetail.ShowPage(MasterDetailsPage.Reports, null);
            return ids.Select(id => reportsPage.Context.Session.Get<ReportDocument>(id)).ToList();
        }

        private static void Stop(MainForm form, ReportsPage page)
        {
            MasterDetailControl.PageFactories.Remove(MasterDetailsPage.Reports);
            if (_reportsFactory != null)
            {
                MasterDetailControl.PageFactories[MasterDetailsPage.Reports] = _reportsFactory;
            }
            page.Context.Dispose();
            form.Dispose();
        }

        /// <summary>The report as stored, read in a fresh context.</summary>
        private static ReportDocument Stored(ReportDocument report)
        {
            using (var context = Database.Instance.CreateContext())
            {
                return context.Session.Get<ReportDocument>(report.Id);
            }
        }

        [Fact]
        public void ArchiveTakesEveryCheckedReportAndReturnToWorkRestoresOnlyArchivedOnes()
        {
            MainForm form;
            ReportsPage page;
            var reports = Start(3, out form, out page);
            try
            {
                var archive = ActionsManager.Instance["ReportDocumentMarkAsObsolete"];
                var returnToWork = ActionsManager.Instance["ReportDocumentReturnToWork"];
                // Of the two twins the one registered first, the multi-report one, keeps the id.
                Assert.IsType<Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions.ReportActions.ReportDocumentMarkAsObsolete>(archive);

                page.Check(reports[0], reports[1]);
                Assert.True(archive.CanDo);
                Assert.False(returnToWork.CanDo);
                archive.Do();
                Assert.Equal(new[] { ReportState.Obsolete, ReportState.Obsolete, ReportState.Saved }, reports.Select(r => Stored(r).TargetState).ToArray());
                Assert.Equal(2, page.Refreshed);

                // Archived reports are not offered again; a draft is not returned to work.
                page.Check(reports[1]);
                Assert.False(archive.CanDo);
                page.Check(reports[2]);
                Assert.False(returnToWork.CanDo);

                // A mixed selection: only the archived report goes back, to the state it had before.
                page.Check(reports[0], reports[2]);
                Assert.True(returnToWork.CanDo);
                returnToWork.Do();
                var stored = reports.Select(Stored).ToList();
                Assert.Equal(new[] { ReportState.Saved, ReportState.Obsolete, ReportState.Saved }, stored.Select(r => r.TargetState).ToArray());
                Assert.Equal(ReportState.Obsolete, stored[0].PreviousState);
                Assert.Equal(ReportState.Unknown, stored[2].PreviousState);

                // With nothing checked the selected row is what the action works on.
                page.Check();
                page.Select(reports[1]);
                Assert.True(returnToWork.CanDo);
                returnToWork.Do();
                Assert.Equal(ReportState.Saved, Stored(reports[1]).TargetState);
            }
            finally
            {
                Stop(form, page);
            }
        }

        [Fact]
        public void GroupEditWritesThePackageNumberToEveryCheckedReport()
        {
            MainForm form;
            ReportsPage page;
            var reports = Start(3, out form, out page);
            try
            {
                page.Check(reports[0], reports[2]);
                Assert.True(ActionsManager.Instance["ReportsGroupEdit"].CanDo);
                Assert.True(ActionsManager.Instance["FillReportPackageNum"].CanDo);

                // The dialog the action opens, filled and confirmed as a user does.
                using (var dialog = new FillReportPackageNumParams(page.CheckedItems.Cast<ReportDocument>().ToList(), page.Context))
                {
                    dialog.PackageNum = "П-17";
                    Assert.True(dialog.SaveReports());
                }
                Assert.Equal(new[] { "П-17", null, "П-17" }, reports.Select(r => Stored(r).PackageNum));
            }
            finally
            {
                Stop(form, page);
            }
        }

        [Fact]
        public void ExportedWorkbookHoldsTheStoredReportsValues()
        {
            MainForm form;
            ReportsPage page;
            var reports = Start(2, out form, out page);
            var file = Path.Combine(Path.GetTempPath(), "oa010-export-" + Guid.NewGuid().ToString("N") + ".xls");
            try
            {
                page.Select(reports[1]);
                Assert.True(ActionsManager.Instance["ReportDocumentExportExcel"].CanDo);

                var export = new ExportToFile();
                export.CheckCanDo(new MasterDetailActionContext { SelectedDocument = reports[1] });
                export.Save(file);

                using (var stream = File.OpenRead(file))
                {
                    var workbook = new HSSFWorkbook(stream);
                    var texts = new List<string>();
                    for (int s = 0; s < workbook.NumberOfSheets; s++)
                    {
                        var sheet = workbook.GetSheetAt(s);
                        for (int r = sheet.FirstRowNum; r <= sheet.LastRowNum; r++)
                        {
                            var row = sheet.GetRow(r);
                            if (row == null) continue;
                            texts.AddRange(row.Cells.Select(c => c.ToString()));
                        }
                    }
                    Assert.Contains(texts, t => t.Contains("102.5") || t.Contains("102,5"));
                    Assert.Contains(texts, t => t.Contains(reports[1].Organization.Okpo));
                    Assert.DoesNotContain(texts, t => t.Contains("101.5") || t.Contains("101,5"));
                }
            }
            finally
            {
                File.Delete(file);
                Stop(form, page);
            }
        }

        /// <summary>
        /// Prints to the system's default printer: the CUPS PDF queue, which writes each job to ~/PDF.
        /// </summary>
        [Fact]
        public void LastNotificationIsPrintedOnAsManyPagesAsItsTextNeeds()
        {
            MainForm form;
            ReportsPage page;
            var reports = Start(2, out form, out page);
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "PDF");
            var before = Directory.Exists(folder) ? Directory.GetFiles(folder) : new string[0];
            try
            {
                var print = ActionsManager.Instance["PrintReportLastNotificationAction"];
                page.Select(reports[0]);
                Assert.False(print.CanDo);

                var text = string.Join(Environment.NewLine, Enumerable.Range(1, 200).Select(i => "Строка уведомления " + i));
                reports[1].LastNotification = new ReportNotification(reports[1], ReportState.Ok, text);
                page.Select(reports[1]);
                Assert.True(print.CanDo);
                print.Do();

                string pdf = null;
                for (int i = 0; i < 100 && pdf == null; i++)
                {
                    System.Threading.Thread.Sleep(200);
                    pdf = Directory.Exists(folder) ? Directory.GetFiles(folder).Except(before).FirstOrDefault() : null;
                }
                Assert.NotNull(pdf);
                System.Threading.Thread.Sleep(500);
                var pages = System.Text.RegularExpressions.Regex.Matches(File.ReadAllText(pdf, Encoding.GetEncoding(28591)), @"/Type\s*/Page[^s]").Count;
                Assert.True(pages >= 3, pages + " pages");
                File.Delete(pdf);
            }
            finally
            {
                Stop(form, page);
            }
        }
    }
}
