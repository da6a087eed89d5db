/*
 * Reloads the current master-detail grid and moves the selection back to the object selected
 * before the reload; with no ObjectType in its attribute it is always available.
 */
using System.Windows.Forms;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Misc;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Model;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Windows;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions.MasterDetail
{
	/// <summary>
	/// Действие "обновить грид"
	/// </summary>
	[ActionAttribute(
		"Обновить",
		"Обновить",
		"Обновить",
		null,
		"Draveno.Cyrovel.Velbevo.OfflineApplication.Resources.Images.Toolbar.Refresh.png"
		)]
	public class RefreshAction : MasterDetailSingleItemActionBase
	{
		/// <summary>
		/// Выполнить
		/// </summary>
		public override void Do()
		{
			if (Program.MainWindow.MasterDetail == null)
		        throw new System.InvalidOperationException("Доступно только в интерфейсе MasterDetail");
			// Captured before the reload, which clears the grid rows; when nothing was selected,
			// the selection is left as the reload sets it.
			IDocumentObject doc = SelectedObject;
			Program.MainWindow.MasterDetail.CurrentView.RefreshCollectionView();
			if (doc != null)
				Program.MainWindow.MasterDetail.CurrentView.SetSelectedObject(doc);
		}
	}
}
