/*
 * Deletes the checked organizations, or the selected one when none are checked, after excluding
 * every organization that still has reports. If every chosen organization has reports, the action
 * only shows an error. If some do, the user must agree to drop them before the usual confirmation.
 * The deletable ones are removed through the current page's context in a single save, and then the
 * list is refreshed.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions.MasterDetail;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Data;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Helpers;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions.OrganizationActions
{
	/// <summary>
	/// Предоставляет команду для удаления выбранных организаций (организации, по которым созданы отчеты, не удаляются)
	/// </summary>
	[Action(
		ActionCode = "DeleteOrganizationAction",
		Text = "Удалить организацию(и)",
		ToolTip = "Удалить организацию(и)",
		DocumentType = typeof(Organization),
		AllowMultiple = true,
		ImagePath = "Draveno.Cyrovel.Velbevo.OfflineApplication.Resources.Images.Toolbar.ReportDocDelete.png")]
	public class DeleteOrganizationAction : MultiDocumentsActionBase<Organization>
	{
		/// <summary>
		/// This caption is shared by the error message and the final confirmation.
		/// </summary>
		private const string MessageBoxCaption = "Удаление организаций";

		public override void Do()
		{
			// The action stops when it is unavailable or when a BeforeDo handler cancels it.
			if (!EnsureActionCanBeExecuted()) { return; }

			// Организации, по которым созданы отчеты, удалить нельзя
			List<Organization> organizationsForDelete = SelectedDocuments.Where(CanBeDeleted).ToList();
			// An empty list means every chosen organization has reports, so nothing can be
			// deleted.
			if (organizationsForDelete.Count == 0)
			{
				UserNotifications.ShowErrorMessage("По выбранным организациям созданы отчеты. Организации не могут быть удалены", MessageBoxCaption);
				return;
			}
			// This question appears only when some organizations were excluded; Cancel aborts the
			// whole deletion, while OK continues with the reduced list.
			if (organizationsForDelete.Count < SelectedDocuments.Count
				&& MessageBox.Show("Среди выбранных организаций присутствуют организации, по которым созданы отчеты, их удаление невозможно. Исключить их из перечня удаляемых?",
								   "Невозможно удалить организацию(и)", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.Cancel)
			{
				return;
			}

			// A single organization is named through its string form; several are shown only as a
			// count.
			string question = organizationsForDelete.Count == 1
				? string.Format("Организация {0} будет удалена. Продолжить?", organizationsForDelete[0])
				: string.Format("Будет удалено организаций: {0}. Продолжить?", organizationsForDelete.Count);
			if (MessageBox.Show(question, MessageBoxCaption, MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.Cancel)
			{
				return;
			}

			// Deletion uses the current page's database context, and the refresh afterwards
			// removes the deleted rows from the list.
			Delete(Master.Context, organizationsForDelete);
			Master.RefreshCollectionView();
		}

		/// <summary>
		/// Организацию можно удалить, если по ней нет отчетов
		/// </summary>
		internal static bool CanBeDeleted(Organization organization)
		{
			// Only organizations whose Reports collection is empty qualify.
			return organization.Reports.Count == 0;
		}

		/// <summary>
		/// Удаляет организации (вместе со значениями их доп. полей) и сохраняет изменения
		/// </summary>
		internal static void Delete(OfflineDbSessionContext context, IEnumerable<Organization> organizations)
		{
			foreach (Organization organization in organizations)
			{
				context.Delete(organization);
			}
			// Changes are saved once, after every organization has been marked for deletion.
			context.SaveChanges();
		}
	}
}
