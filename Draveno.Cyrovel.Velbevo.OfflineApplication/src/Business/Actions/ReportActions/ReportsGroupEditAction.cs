/*
 * Opens the FillReportPackageNumParams modal dialog for the selected reports with the master
 * context, then refreshes the current report view.
 */
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Helpers;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Windows;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions.ReportActions
{
    /// <summary>
    /// Действие "Редактирование номера группы отчетов ".
    /// </summary>
    [Action(
        "ReportsGroupEdit",
        "Редактировать группу отчетов",
        "Редактирует группу отчетов",
        typeof(ReportDocument),
        @"Draveno.Cyrovel.Velbevo.OfflineApplication.Resources.Images.Toolbar.ReportDocGroupEdit.png")]
    public class ReportsGroupEditAction : ReportDocumentsMultiActionBase
    {
        /// <summary>
        /// Выполняет действие.
        /// </summary>
        public override void Do()
        {
            // An empty selection shows a warning and does not open the dialog.
            if (SelectedReports.Count == 0)
            {
                UserNotifications.ShowWarningMessage("Необходимо выбрать хотя бы один отчет", "Невозможно задать номер пачки");
                return;
            }
            var dialog = new FillReportPackageNumParams(SelectedReports, Master.Context);
            // The dialog result is ignored, so the view is refreshed whether the user confirmed or
            // cancelled.
            dialog.ShowDialog();
            Program.MainWindow.MasterDetail.CurrentView.RefreshCollectionView();

        }
    }
}
