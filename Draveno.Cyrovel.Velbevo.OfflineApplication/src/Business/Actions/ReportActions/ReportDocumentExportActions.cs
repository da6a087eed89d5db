/*
 * Exports the selected report document to an Excel workbook file. ReportExcelActionBase builds the
 * workbook from the report body, the organization's mail address and an update time.
 * ReportDocumentExportExcel refuses reports whose template body is invalid, asks the user for a
 * target file, and saves the built workbook there. Any failure on the way is shown to the user as
 * an error message.
 */
using System;
using System.Windows.Forms;
using Reports.Export;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions.MasterDetail;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Misc;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Helpers;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Windows;

using Aspose.Cells;

// ReSharper disable CheckNamespace

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions.ReportActions
// ReSharper restore CheckNamespace
{
    public abstract class ReportExcelActionBase : MasterDetailSingleItemActionBase
    {
        /// <summary>
        /// Returns null when the selected object is not a ReportDocument, so callers must have
        /// checked the selection first.
        /// </summary>
        protected Workbook FormatDocument()
        {
            ReportDocument report = SelectedObject as ReportDocument;
            if (report != null)
            {
                // A report that has never been updated is stamped with the current time instead.
                DateTime dt = report.UpdateDateTime ?? DateTime.Now;

                return ExcelExport.FormatDocument(report.WsrBody,
                                           report.Organization.MailAddress,
                                           new ReportDatesInfo() {Update = dt},
                                           null);
            }
            return null;
        }
    }

    [Action("ReportDocumentExportExcel",
            "Экспорт отчёта в Microsoft Excel",
            "Экспорт отчёта в Microsoft Excel",
			typeof(ReportDocument),
            "Draveno.Cyrovel.Velbevo.OfflineApplication.Resources.Images.Toolbar.Excel.png")]
    public class ReportDocumentExportExcel : ReportExcelActionBase
    {
        public override void Do()
        {
            try
            {
                // The direct cast throws for a selection of another type, and a null selection
                // fails on the next line; the catch below turns both into an error message.
                var report = (ReportDocument)SelectedObject;
                // A report built on a broken template is not exported at all; the message quotes
                // the template's own error text.
                if(!report.Template.IsBodyValid)
                {
                    UserNotifications.ShowErrorMessage(string.Format("Отчёт невозможно экспортировать в Excel, так как он создан по шаблону, содержащему ошибку: {0}", report.Template.TemplateError), "Экпорт отчёта в Excel", null);
                    return;
                }

                using (var sfd = new SaveFileDialog())
                {
                    sfd.Title = "Укажите имя файла";
                    sfd.Filter = "Документ Microsoft® Excel® (*.xls)|*.xls";
                    // The suggested name is built from the report's string form and stripped of
                    // characters that a file name cannot hold.
                    sfd.FileName = FileNameHelper.RemoveInvalidChars(string.Format("Отчёт ОКПО {0}.xls", report));
                    
                    if (sfd.ShowDialog() == DialogResult.OK)
                    {
                        // The workbook is built only after the user confirms a file, so cancelling
                        // the dialog does no formatting work.
                        FormatDocument().Save(sfd.FileName);
                        MessageBox.Show("Отчёт сохранен.");
                    }
                }
            }
            catch (Exception ex)
            {
                UserNotifications.ShowErrorMessage(string.Format("Ошибка при экспорте отчёта в Excel.\n\n{0}", ex.Message), "Экпорт отчёта в Excel", ex);
            }
        }
    }
}
