/*
 * Opens an empty organization editor as a wizard. CheckCanDo enables the command only while the
 * master-detail view shows organizations, and Do rechecks EnsureActionCanBeExecuted before
 * building the form.
 */
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions.MasterDetail;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.MasterDetail.WindowControls;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Windows;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions.OrganizationActions
{
	/// <summary>
	/// Предоставляет команду для создания новой организации
	/// </summary>
	[Action(
		ActionCode = "CreateOrganizationAction",
		Text = "Создать организацию",
		ToolTip = "Создать организацию",
		ImagePath = "Draveno.Cyrovel.Velbevo.OfflineApplication.Resources.Images.Toolbar.OrganizationAdd.png")]
	public class CreateOrganizationAction : MasterDetailSingleItemActionBase
	{
		public override void Do()
		{
			if (!EnsureActionCanBeExecuted()) { return; }

			// A new Organization instance is assigned as Document, so the wizard edits its own
			// object rather than the selected master item.
			var form = new OrganizationEditorPart(null)
			{
				Document = new Organization()
			};

			MainWindow.WindowsManager.ShowManagedForm(
				form,
				ManagedFormMode.Wizard);
		}

		public override void CheckCanDo(MasterDetailActionContext context)
		{
			SetCanDo(context.DocumentType == typeof(Organization));
		}

	}
}
