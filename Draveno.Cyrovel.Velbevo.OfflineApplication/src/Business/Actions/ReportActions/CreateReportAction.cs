/*
 * Opens the report editor for a new report built from the template selected in the master list. A
 * template with an invalid body is refused with its error text. The editor is built with its flag
 * set to false, and CheckNullableTerm can stop the action before the editor is shown as a wizard
 * form. Unexpected exceptions appear in a details box that includes the stack trace.
 */
using System;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions.MasterDetail;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business;
using Draveno.Cyrovel.Velbevo.OfflineApplication.MessageBoxEx;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Helpers;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.MasterDetail.WindowControls;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions.ReportActions
{
	/// <summary>
	/// Создать отчёт
	/// </summary>
	[ActionAttribute("CreateReportAction", "Создать отчёт", "Создать отчёт",
		typeof (Template), "Draveno.Cyrovel.Velbevo.OfflineApplication.Resources.Images.Toolbar.CreateNewReport.png")]
	public class CreateReportAction : MasterDetailSingleItemActionBase
	{
		/// <summary>
		/// Выполнение связанной с элементом интерфейса операции.
		/// </summary>
		public override void Do()
		{
			try
			{
				// The action is bound to Template, and a failed cast would land in the catch block
				// below.
				var template = (Template) SelectedObject;
				if (!template.IsBodyValid)
				{
					UserNotifications.ShowErrorMessage(
						string.Format("Невозможно создать отчёт, так как шаблон содержит ошибку: {0}",
									  template.TemplateError)
						, "Создание отчёта");
					return;
				}
                ReportEditorPart edt = new ReportEditorPart(template, false);
                // The editor has to exist before CheckNullableTerm can run on it. A false result
                // ends the action silently, without showing the editor.
                if (!edt.CheckNullableTerm())
                {
                    return;
                }
                Program.MainWindow.WindowsManager.ShowManagedForm(edt, Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Windows.ManagedFormMode.Wizard,true);
			}
			catch (Exception ex)
			{
				// The stack trace goes into the expandable detail text, and the message goes into
				// the main text.
				MessageBoxDetails messageBox = new MessageBoxDetails(ex.Message, 
					"Непредвиденная ошибка при попытке создать отчёт", 
					System.Windows.Forms.MessageBoxIcon.Hand);
				messageBox.SetDetailText(ex.StackTrace);
				messageBox.ShowDialog();
			}
		}
	}
}
