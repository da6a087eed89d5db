/*
 * Sets one package number, entered in a dialog, on every selected report, saves each into the
 * context session, commits once, then refreshes the current view.
 */
namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions.ReportActions
{
    using System;
    using System.Windows.Forms;

    using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;
    using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Helpers;
    using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Windows;

    [ActionAttribute("FillReportPackageNum", "Заполнить номер пачки для отчетов", "Заполняет номер пачки для выбранных отчетов", typeof(Business.ReportDocument))]
    public class FillReportPackageNum : ReportDocumentsMultiActionBase
    {
        #region Methods

        public override void Do()
        {
            try
            {
                // With no selection a warning is shown and the method returns before the dialog
                // and the refresh.
                if (SelectedReports.Count == 0)
                {
                    UserNotifications.ShowWarningMessage("Необходимо выбрать хотя бы один отчет", "Невозможно задать номер пачки");
                    return;
                }

                var packageNum = string.Empty;
                using (var form = new FillReportPackageNumParams())
                {
                    // Cancelling also returns without a refresh.
                    if (form.ShowDialog() != DialogResult.OK)
                    {
                        return;
                    }

                    packageNum = form.PackageNum;
                }

                // An empty number raises a plain Exception, which the catch below does not handle,
                // so Do exits without saving or refreshing.
                if (string.IsNullOrEmpty(packageNum))
                {
                    throw new Exception("Не задан номер пачки");
                }

                foreach (var item in SelectedReports)
                {
                    item.PackageNum = packageNum;
                    // Each report goes into the session; nothing is committed until SaveChanges
                    // after the loop.
                    item.Save(Master.Context.Session);
                }

                Master.Context.SaveChanges();
            }
            catch (global::OfflineApplication.Business.Validation.ValidationFailedException ve)
            {
                // After a validation failure is shown, execution continues to the refresh.
                UserNotifications.ShowErrorMessage
                    (
                        string.Format("При задании номера пачки произошла ошибка: {0}", ve.Message),
                        "Невозможно задать номер пачки",
                        ve
                    );
            }

            // Reached after a successful commit or a handled validation failure.
            Program.MainWindow.MasterDetail.CurrentView.RefreshCollectionView();
        }

        #endregion
    }
}
