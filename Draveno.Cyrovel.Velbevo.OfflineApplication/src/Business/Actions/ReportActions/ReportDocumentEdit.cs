/*
 * Opens the report selected in the master list in the report editor. It runs as a wizard-mode
 * managed form of the main window, and any exception during the cast, the editor construction or
 * the display is shown to the user instead of propagating.
 */
using System;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions.MasterDetail;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Helpers;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.MasterDetail.WindowControls;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Windows;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions.ReportActions
{
    /// <summary>
    /// Действие "Открыть отчёт": выбранный отчёт открывается в редакторе (двойной щелчок на странице отчётов)
    /// </summary>
    [ActionAttribute("ReportDocumentEdit", "Открыть отчёт", "Открыть отчёт для редактирования",
        typeof(ReportDocument), "Draveno.Cyrovel.Velbevo.OfflineApplication.Resources.Images.Toolbar.ReportDocGroupEdit.png")]
    public class ReportDocumentEdit : MasterDetailSingleItemActionBase
    {
        public override void Do()
        {
            try
            {
                // If the selected object is not a ReportDocument, the cast throws
                // InvalidCastException, which the catch below turns into an error message.
                var report = (ReportDocument)SelectedObject;
                // Редактор читает отчёт в своём контексте
                var edt = new ReportEditorPart(report.Id);
                Program.MainWindow.WindowsManager.ShowManagedForm(edt, ManagedFormMode.Wizard, true);
            }
            catch (Exception ex)
            {
                // The message text carries ex.Message, and the exception itself is passed along
                // for the details.
                UserNotifications.ShowErrorMessage(string.Format("Ошибка при открытии отчёта. {0}", ex.Message), "Открытие отчёта", ex);
            }
        }
    }
}
