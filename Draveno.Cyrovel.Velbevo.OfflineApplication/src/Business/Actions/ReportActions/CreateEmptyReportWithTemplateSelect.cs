/*
 * Variant of the template-selection create action for empty reports. It opens the report editor
 * with its second argument set to true and also rejects templates flagged NotEmpty, using the two
 * hooks that the base Do calls in order: validate, then create the editor.
 */
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Helpers;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.MasterDetail.WindowControls;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions.ReportActions
{
    [ActionAttribute("CreateEmptyReportWithTemplateSelect", "Отправить «пустой» отчет", "Отправить «пустой» отчет",
        null, "Draveno.Cyrovel.Velbevo.OfflineApplication.Resources.Images.Toolbar.CreateEmptyReport.png")
    ]
    public class CreateEmptyReportWithTemplateSelect : CreateReportWithTemplateSelect
    {
        protected override ReportEditorPart CreateReportEditor(Template template)
        {
            return new ReportEditorPart(template, true);
        }

        protected override bool ValidateTemplate(Template template)
        {
            // The base check for a broken template body runs first and shows its own error.
            if (!base.ValidateTemplate(template)) 
            {
                return false;
            }
            // Templates marked NotEmpty forbid empty reports, so the user is told why and the
            // editor is never created.
            if (template.NotEmpty) 
            {
                UserNotifications.ShowErrorMessage("Невозможно создать «пустой» отчёт, так как по шаблону запрещена сдача «пустых» отчетов", "Создание отчёта");
                return false;
            }
            return true;
        }
    }
}
