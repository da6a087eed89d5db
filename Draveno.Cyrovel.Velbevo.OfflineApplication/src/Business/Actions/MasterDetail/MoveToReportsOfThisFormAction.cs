/*
 * Opens the reports list page in the main window for the selected form template. Its Okud, Name
 * and Version are passed in a parameter dictionary under the keys FormOkud, FormName and
 * FormVersion.
 */
using System.Collections.Generic;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Misc;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Windows;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions.MasterDetail
{
	/// <summary>
	/// Действие "перейти к отчётам по выбранной форме"
	/// </summary>
	[ActionAttribute(
		"MoveToReportsOfThisFormAction",
		"Перейти к отчётам по выбранной форме",
		"Перейти к отчётам по выбранной форме",
		typeof(Template),
		"Draveno.Cyrovel.Velbevo.OfflineApplication.Resources.Images.Toolbar.GoToFormReports.png" )]
	public class MoveToReportsOfThisFormAction : MasterDetailSingleItemActionBase
	{
		/// <summary>
		/// Выполнить
		/// </summary>
		public override void Do()
		{
			// The attribute binds this action to Template, so the selected object is expected to
			// be one; any other type makes this cast throw InvalidCastException.
			Template template = (Template)SelectedObject;

			IWndMain main = Program.MainWindow;
            MasterDetailsPage page = MasterDetailsPage.ReportsList;
            
            Dictionary<string, object> prevParams = new Dictionary<string,object>();
            prevParams.Add("FormOkud", template.Okud);
            prevParams.Add("FormName", template.Name);
            prevParams.Add("FormVersion", template.Version);
			main.NavigateTo(page, prevParams);
		}
	}
}
