/*
 * Opens the organization editor for the single selected organization in the main window's
 * managed-form manager. Availability comes from the single-item base, which stores the selected
 * document in SelectedObject.
 */
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions.MasterDetail;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.MasterDetail.WindowControls;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Windows;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions.OrganizationActions
{
	/// <summary>
	/// Предоставляет команду для редактирования выделенной организации
	/// </summary>
	[Action(
		ActionCode = "EditOrganizationAction",
		Text = "Редактировать организацию",
		ToolTip = "Редактировать организацию",
		DocumentType = typeof(Organization),
		ImagePath = "Draveno.Cyrovel.Velbevo.OfflineApplication.Resources.Images.Toolbar.OrganizationsEdit.png")]
	public class EditOrganizationAction : MasterDetailSingleItemActionBase
	{
		public override void Do()
		{
			// Nothing opens when the action is unavailable or when a BeforeDo handler cancels it.
			if (!EnsureActionCanBeExecuted()) { return; }

			// Организация открывается в редакторе; ОКПО существующей организации не редактируется,
			// сохранение выполняет редактор.
			var form = new OrganizationEditorPart(null)
			{
				Document = SelectedObject
			};

			// The form is shown in Editor mode, and the action does not wait for any result from
			// it.
			MainWindow.WindowsManager.ShowManagedForm(
				form,
				ManagedFormMode.Editor);
		}
	}
}
