/*
 * Creates a report after the user picks a template in a selection dialog. The dialog's choices are
 * limited by the current view's filter restrictions. Do runs a fixed sequence: select,
 * ValidateTemplate, CreateReportEditor, CheckNullableTerm, then show the editor as a wizard form.
 * It stops quietly at the first step that returns null or false. The two protected virtual methods
 * are hooks; CreateEmptyReportWithTemplateSelect overrides both to open the editor in empty-report
 * mode. Unexpected exceptions are shown with their stack trace.
 */
using System;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions.MasterDetail;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Configuration;
using Draveno.Cyrovel.Velbevo.OfflineApplication.MessageBoxEx;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Helpers;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.MasterDetail.WindowControls;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Windows;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions.ReportActions
{
    /// <summary>
    /// Создать отчёт
    /// </summary>
    [ActionAttribute("CreateReportWithTemplateSelect", "Создать отчёт", "Создать отчёт",
		null, "Draveno.Cyrovel.Velbevo.OfflineApplication.Resources.Images.Toolbar.CreateNewReport.png")]
	public class CreateReportWithTemplateSelect : MasterDetailSingleItemActionBase
	{
        private Template SelectTemplate()
        {
            // The current view's filter restrictions are passed on, so the template list matches
            // what the master view is filtering by.
            using (var selectTemplateForm = new TemplateSelectForm(Program.MainWindow.MasterDetail.CurrentView.Filter.GetFilterRestrictions()))
            {
                if (selectTemplateForm.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                {
                    // A null return means the user cancelled, and Do treats it as a quiet exit.
                    return null;
                }
                return selectTemplateForm.SelectedTemplate;
            }
        }

		/// <summary>
		/// Выполнение связанной с элементом интерфейса операции.
		/// </summary>
		public override void Do()
		{
			try
			{
                Template template = SelectTemplate();
                if (template == null)
                {
                    return;
                }
                // Validation shows its own error message, so Do simply returns on false.
                if (!ValidateTemplate(template))
                {
                    return;
                }

                // The editor comes from the virtual hook so subclasses can open it in a different
                // mode.
                ReportEditorPart edt = CreateReportEditor(template);
                if (!edt.CheckNullableTerm())
                {
                    return;
                }
				Program.MainWindow.WindowsManager.ShowManagedForm(edt,
                                    ManagedFormMode.Wizard,true);
			}
			catch (Exception ex)
			{
			    MessageBoxDetails messageBox = new MessageBoxDetails(ex.Message, 
					"Непредвиденная ошибка при попытке создать отчёт", 
					System.Windows.Forms.MessageBoxIcon.Hand);
				messageBox.SetDetailText(ex.StackTrace);
				messageBox.ShowDialog();
			}
		}

        /// <summary>
        /// The default editor is built with its flag set to false; the empty-report subclass passes
        /// true.
        /// </summary>
        protected virtual ReportEditorPart CreateReportEditor(Template template)
        {
            return new ReportEditorPart(template, false);
        }

        /// <summary>
        /// Overrides should call this first so the invalid-body check and its message stay in
        /// place.
        /// </summary>
        protected virtual bool ValidateTemplate(Template template) 
        {
            if (!template.IsBodyValid)
            {
                UserNotifications.ShowErrorMessage(
                    string.Format("Невозможно создать отчёт, так как шаблон содержит ошибку: {0}",
                                  template.TemplateError)
                    , "Создание отчёта");
                return false;
            }
            return true;
        }
	}
}
