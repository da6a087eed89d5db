/*
 * Opens the report editor for a new report based on the selected existing report. The editor is
 * constructed from that report rather than from a bare template. The report's template must have a
 * valid body, and CheckNullableTerm can cancel before the editor opens as a wizard form. Failures
 * are shown with the exception passed to the error message helper.
 */
using System;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions.MasterDetail;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;
using Draveno.Cyrovel.Velbevo.OfflineApplication.MessageBoxEx;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Helpers;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.MasterDetail.WindowControls;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions.ReportActions
{
	/// <summary>
	/// Действие "Создать отчет по образцу"
	/// </summary>
	[ActionAttribute("CreateReportDocumetBySample", "Создать отчёт по образцу", "Создать отчёт по образцу",
		typeof(ReportDocument), "Draveno.Cyrovel.Velbevo.OfflineApplication.Resources.Images.Toolbar.ReportDocCreate.png")]
	public class CreateReportDocumetBySample : MasterDetailSingleItemActionBase
	{
		public override void Do()
		{
			try
			{
				// The action is bound to ReportDocument, and the check below uses the template
				// that this report references.
				var report = (ReportDocument) SelectedObject;
                if (!report.Template.IsBodyValid)
                {
                    UserNotifications.ShowErrorMessage(String.Format("Невозможно создать отчёт по образцу, так как шаблон содержит ошибку: {0}", report.Template.TemplateError), "Создание отчёта по образцу");
                    return;
                }
                // This editor constructor takes the sample report itself, unlike the
                // template-based actions.
                ReportEditorPart edt = new ReportEditorPart(report);
                // A false result stops the action without showing the editor.
                if (!edt.CheckNullableTerm())
                {
                    return;
                }
                Program.MainWindow.WindowsManager.ShowManagedForm(edt, Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Windows.ManagedFormMode.Wizard,true);
			}
            catch (Exception ex)
            {
                // The exception is passed on to the helper along with the message.
                UserNotifications.ShowErrorMessage(string.Format("Ошибка при создании отчёта по образцу. {0}", ex.Message), "Создание отчёта по образцу", ex);
            }
		}
	}
}
