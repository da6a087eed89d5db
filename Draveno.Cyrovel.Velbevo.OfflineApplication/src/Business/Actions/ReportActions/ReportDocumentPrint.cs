using System;
using System.Windows.Forms;
using Aspose.Cells;
using Aspose.Cells.Rendering;
using Draveno.Cyrovel.Velbevo.Reports;
using Reports.Export;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions.ReportActions
{
    /// <summary>
    /// Печать отчёта в виде, в котором он выгружается в Excel
    /// </summary>
    public static class ReportDocumentPrint
    {
        /// <summary>
        /// Строит книгу Excel по отчёту и отправляет её на выбранный пользователем принтер
        /// </summary>
        /// <param name="report">Отчёт</param>
        /// <param name="mailAddress">Почтовый адрес организации</param>
        /// <param name="updateDateTime">Дата изменения отчёта (без неё - текущая)</param>
        public static void PrintReport(WsrReport report, string mailAddress, DateTime? updateDateTime)
        {
            Workbook workbook = ExcelExport.FormatDocument(report, mailAddress, new ReportDatesInfo { Update = updateDateTime ?? DateTime.Now }, null);
            var render = new WorkbookRender(workbook, new ImageOrPrintOptions { IsCellAutoFit = true, PrintingPage = PrintingPageType.Default });
            using (var printDialog = new PrintDialog())
            {
                printDialog.UseEXDialog = true;
                if (printDialog.ShowDialog() != DialogResult.OK)
                {
                    return;
                }
                render.ToPrinter(printDialog.PrinterSettings.PrinterName);
            }
        }
    }
}
