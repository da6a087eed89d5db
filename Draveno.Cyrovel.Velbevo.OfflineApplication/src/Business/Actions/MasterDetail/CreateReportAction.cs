/*
 * Toolbar action that takes the selected Template in the master-detail view and opens a report
 * editor for it as a wizard.
 */
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Data;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;
using static Draveno.Cyrovel.Velbevo.OfflineApplication.Program;
using WizardPart = Draveno.Cyrovel.Velbevo.OfflineApplication.UI.MasterDetail.WindowControls.ReportEditorPart;
using OfflineApplication.Business.Validation;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions.MasterDetail
{
    [ActionAttribute
    (
        "CreateReportAction",
        "Создать отчёт",
        "Создать отчёт",
        typeof (Template),
        "Draveno.Cyrovel.Velbevo.OfflineApplication.Resources.Images.Toolbar.CreateNewReport.png"
    )]
    public class CreateReportAction : MasterDetailSingleItemActionBase
    {
        public override void Do()
        {
            Template template;
            // The selection is cast while a database session context is open, and that context is
            // disposed before the editor is built, so the wizard gets the template object but not
            // the session.
            using (OfflineDbSessionContext context = Database.Instance.CreateSessionContext())
            {
                template = (Template)SelectedObject;
            }
            WizardPart wizardPart = new WizardPart(template);
            MainWindow.WindowsManager.ShowManagedForm(wizardPart, UI.Windows.ManagedFormMode.Wizard, true);
        }
    }
}
