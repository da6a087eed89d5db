/*
 * Deletes the selected reports, but only those whose TargetState is Editing. It warns when nothing
 * is selected, offers to leave out the non-draft reports and asks for confirmation, either
 * describing the single report or giving the count. It then deletes the reports through the master
 * context, saves once and refreshes the list.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Model;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Helpers;
using Draveno.Cyrovel.Velbevo.Reports.Formatters;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions.ReportActions
{
    /// <summary>
    /// Действие "Удалить выбранные отчёты".
    /// </summary>
    [Action(
        "DeleteReportDocuments",
        "Удалить отчёт(ы)",
        "Удалить отчет(ы)",
        typeof (ReportDocument),
        true,
        @"Draveno.Cyrovel.Velbevo.OfflineApplication.Resources.Images.Toolbar.ReportDocDelete.png")]
    public class DeleteReportDocuments : ReportDocumentsMultiActionBase
    {
        /// <summary>
        /// Название окна сообщений.
        /// </summary>
        private const string MESSAGE_BOX_HEAD = @"Удаление отчетов";

        /// <summary>
        /// Выполняет действие.
        /// </summary>
        public override void Do()
        {
            //  Проверка наличия хотя бы одного выбранного отчёта.
            if (SelectedReports == null || SelectedReports.Count == 0)
            {
                // A null or empty selection stops the action before any other prompt.
                UserNotifications.ShowWarningMessage(@"Необходимо выбрать хотя бы один отчет", MESSAGE_BOX_HEAD);
                return;
            }

            //  Удалять можно только отчёты в состоянии "Черновик".
            int numberForExcluding = 0;
            // This first pass only counts non-draft reports to decide whether the exclusion prompt
            // is needed. The actual list is built in the second pass.
            foreach (ReportDocument reportDocument in SelectedReports)
            {
                if (reportDocument.TargetState != ReportState.Editing)
                    numberForExcluding++;
            }
            if (numberForExcluding > 0)
            {
                // OK continues with the non-draft reports left out. Cancel ends the whole action.
                if (MessageBox.Show(@"Среди выбранных отчетов присутствуют отчеты в состоянии отличном от ""Черновик"" их удаление невозможно. Исключить их из перечня удаляемых?", @"Невозможно удалить отчёт(ы)", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.Cancel)
                    return;
            }

            //  Получение списка отчётов на удаление.
            List<ReportDocument> reportsForDelete = new List<ReportDocument>();
            foreach (ReportDocument reportDocument in SelectedReports)
            {
                // The same condition as in the counting pass, so exactly the reports not counted
                // there are kept.
                if (reportDocument.TargetState == ReportState.Editing)
                    reportsForDelete.Add(reportDocument);
            }

            // The formatter with the ru-RU culture is used only for the message about several
            // reports.
            NumeralsFormatter formatter = new NumeralsFormatter() { CultureInfo = new System.Globalization.CultureInfo("ru-RU") };

            // An empty list happens when every selected report was a non-draft and the user agreed
            // to exclude them.
            if (reportsForDelete.Count == 0)
            {
                MessageBox.Show(@"В получившемcя списке отсутствуют отчеты на удаление", MESSAGE_BOX_HEAD, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            if (reportsForDelete.Count == 1)
            {
                // For a single report, the prompt names the organisation's Okpo, the template's
                // Okud and the period caption.
                if (MessageBox.Show(string.Format(@"Отчет организации {0} по форме {1} за {2} будет удален. Продолжить?", reportsForDelete[0].Organization.Okpo, reportsForDelete[0].Template.Okud, PeriodFormatter.GetPeriodCaption(reportsForDelete[0].PeriodType, reportsForDelete[0].PeriodNumber)), MESSAGE_BOX_HEAD, MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.Cancel)
                    return;
            }
            else
            {
                // The count is formatted through NumeralsFormatter using the pattern exactly as
                // written.
                if (MessageBox.Show(string.Format(formatter, @"Будет удалено {0:W|% отчет(,а,ов)}. Продолжить?", reportsForDelete.Count), MESSAGE_BOX_HEAD, MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.Cancel)
                    return;
            }

            foreach (ReportDocument reportForDelete in reportsForDelete)
            {
                // Deletions are queued in the loop and committed by one SaveChanges afterwards.
                Master.Context.Delete(reportForDelete);
            }
            Master.Context.SaveChanges();
            // The list is refreshed only after the save, so it no longer shows the deleted
            // reports.
            Master.RefreshCollectionView();
        }
    }
}
