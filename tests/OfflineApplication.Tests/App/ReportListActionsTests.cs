/*
 * Runs actions of the reports page on reports set up by TestProgram.StartWithReports, and checks
 * what gets stored or written. The actions cover archiving and returning to work, a package number
 * set through the group edit dialog, the values in an exported workbook, and the page count of a
 * printed notification. Actions are fetched from ActionsManager by id, and their CanDo is checked
 * against the page's checked items or selected row. Each test starts the program with its reports
 * and stops it in a finally block.
 */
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

namespace OfflineApplication.Tests.App
{
    /// <summary>
    /// Actions of the reports page run on reports the code made and stored in the embedded database of the started program.
    /// </summary>
    [Collection("Database")]
    public class ReportListActionsTests
    {
        /// <summary>The export action with the workbook written to a given file instead of the file dialog's.</summary>
        [Action("ReportDocumentExportExcelToFile", "", "", typeof(ReportDocument))]
        private class ExportToFile : ReportDocumentExportExcel
        {
            public void Save(string fileName)
            {
                // The test calls CheckCanDo with the selected report before this, which gives the
                // action the document it formats.
                FormatDocument().Save(fileName);
            }
        }

        [Fact]
        public void ArchiveTakesEveryCheckedReportAndReturnToWorkRestoresOnlyArchivedOnes()
        {
            MainForm form;
            TestPage page;
            // Three stored reports are returned in order, with the main form and page through the
            // out parameters.
            var reports = TestProgram.StartWithReports(610012, 3, true, out form, out page);
            try
            {
                var archive = ActionsManager.Instance["ReportDocumentMarkAsObsolete"];
                var returnToWork = ActionsManager.Instance["ReportDocumentReturnToWork"];
                // Of the two twins the one registered first, the multi-report one, keeps the id.
                Assert.IsType<Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions.ReportActions.ReportDocumentMarkAsObsolete>(archive);

                // Checking two reports enables archiving but not return to work, since neither is
                // archived yet. After Do, only the two checked reports are Obsolete, and the
                // page's Refreshed counter reads 2.
                page.Check(reports[0], reports[1]);
                Assert.True(archive.CanDo);
                Assert.False(returnToWork.CanDo);
                archive.Do();
                Assert.Equal(new[] { ReportState.Obsolete, ReportState.Obsolete, ReportState.Saved }, reports.Select(r => TestProgram.Stored(r).TargetState).ToArray());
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
                // States are read again through TestProgram.Stored for each report after the
                // action.
                var stored = reports.Select(TestProgram.Stored).ToList();
                Assert.Equal(new[] { ReportState.Saved, ReportState.Obsolete, ReportState.Saved }, stored.Select(r => r.TargetState).ToArray());
                // The returned report keeps Obsolete as its PreviousState. The one that was never
                // archived still has Unknown, showing it was left alone.
                Assert.Equal(ReportState.Obsolete, stored[0].PreviousState);
                Assert.Equal(ReportState.Unknown, stored[2].PreviousState);

                // With nothing checked the selected row is what the action works on.
                page.Check();
                page.Select(reports[1]);
                Assert.True(returnToWork.CanDo);
                returnToWork.Do();
                Assert.Equal(ReportState.Saved, TestProgram.Stored(reports[1]).TargetState);
            }
            finally
            {
                TestProgram.Stop(form, page);
            }
        }

        [Fact]
        public void GroupEditWritesThePackageNumberToEveryCheckedReport()
        {
            MainForm form;
            TestPage page;
            var reports = TestProgram.StartWithReports(610012, 3, true, out form, out page);
            try
            {
                // Checking reports 0 and 2 must enable both the group edit and the package-number
                // action.
                page.Check(reports[0], reports[2]);
                Assert.True(ActionsManager.Instance["ReportsGroupEdit"].CanDo);
                Assert.True(ActionsManager.Instance["FillReportPackageNum"].CanDo);

                // The dialog the action opens, filled and confirmed as a user does.
                using (var dialog = new FillReportPackageNumParams(page.CheckedItems.Cast<ReportDocument>().ToList(), page.Context))
                {
                    dialog.PackageNum = "П-17";
                    // SaveReports must report success. Only the two reports passed to the dialog
                    // get the number, so report 1 keeps null.
                    Assert.True(dialog.SaveReports());
                }
                Assert.Equal(new[] { "П-17", null, "П-17" }, reports.Select(r => TestProgram.Stored(r).PackageNum));
            }
            finally
            {
                TestProgram.Stop(form, page);
            }
        }

        [Fact]
        public void ExportedWorkbookHoldsTheStoredReportsValues()
        {
            MainForm form;
            TestPage page;
            var reports = TestProgram.StartWithReports(610012, 2, true, out form, out page);
            // The temp file name is unique per run, and the file is deleted in finally.
            var file = Path.Combine(Path.GetTempPath(), "oa010-export-" + Guid.NewGuid().ToString("N") + ".xls");
            try
            {
                page.Select(reports[1]);
                Assert.True(ActionsManager.Instance["ReportDocumentExportExcel"].CanDo);

                var export = new ExportToFile();
                // The second report is given to the action as its selected document.
                export.CheckCanDo(new MasterDetailActionContext { SelectedDocument = reports[1] });
                export.Save(file);

                using (var stream = File.OpenRead(file))
                {
                    var workbook = new HSSFWorkbook(stream);
                    var texts = new List<string>();
                    // Reads every sheet and every row, skipping rows for which GetRow returns
                    // null, and collects the text of every cell.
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
                    // Either decimal separator is accepted because the cell text depends on
                    // culture. The value 102.5 and the selected report's organization code must
                    // appear, and 101.5 must not.
                    Assert.Contains(texts, t => t.Contains("102.5") || t.Contains("102,5"));
                    Assert.Contains(texts, t => t.Contains(reports[1].Organization.Okpo));
                    Assert.DoesNotContain(texts, t => t.Contains("101.5") || t.Contains("101,5"));
                }
            }
            finally
            {
                File.Delete(file);
                TestProgram.Stop(form, page);
            }
        }

        /// <summary>
        /// Prints to the system's default printer: the CUPS PDF queue, which writes each job to ~/PDF.
        /// </summary>
        [Fact]
        public void LastNotificationIsPrintedOnAsManyPagesAsItsTextNeeds()
        {
            MainForm form;
            TestPage page;
            var reports = TestProgram.StartWithReports(610012, 2, true, out form, out page);
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "PDF");
            // Files already in the folder are remembered, so the new job's file can be told apart
            // from them.
            var before = Directory.Exists(folder) ? Directory.GetFiles(folder) : new string[0];
            try
            {
                var print = ActionsManager.Instance["PrintReportLastNotificationAction"];
                page.Select(reports[0]);
                // The first report has no last notification set here, and the action must be
                // disabled for it.
                Assert.False(print.CanDo);

                // Two hundred numbered lines are meant to need several pages.
                var text = string.Join(Environment.NewLine, Enumerable.Range(1, 200).Select(i => "Строка уведомления " + i));
                reports[1].LastNotification = new ReportNotification(reports[1], ReportState.Ok, text);
                page.Select(reports[1]);
                Assert.True(print.CanDo);
                print.Do();

                string pdf = null;
                // Waits up to 100 × 200 ms, about 20 seconds, for a new file to appear, then half
                // a second more before reading it.
                for (int i = 0; i < 100 && pdf == null; i++)
                {
                    System.Threading.Thread.Sleep(200);
                    pdf = Directory.Exists(folder) ? Directory.GetFiles(folder).Except(before).FirstOrDefault() : null;
                }
                Assert.NotNull(pdf);
                System.Threading.Thread.Sleep(500);
                // The PDF is read as ISO-8859-1 (code page 28591) so that each byte becomes one
                // char. The regex counts /Type /Page objects, and the [^s] after Page leaves out
                // /Pages tree nodes. At least 3 pages are required.
                var pages = System.Text.RegularExpressions.Regex.Matches(File.ReadAllText(pdf, Encoding.GetEncoding(28591)), @"/Type\s*/Page[^s]").Count;
                Assert.True(pages >= 3, pages + " pages");
                File.Delete(pdf);
            }
            finally
            {
                TestProgram.Stop(form, page);
            }
        }
    }
}
