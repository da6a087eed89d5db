/*
 * Opens a group editor for several selected organizations at once. Do first requires at least two
 * selected organizations and then checks that the action may run. It copies the selection into an
 * IDocumentObject list for OrganizationGroupEditorPart and shows that editor as a wizard through
 * the main window's form manager. Afterwards it refreshes the current master-detail view.
 */
using System.Collections.Generic;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions.MasterDetail;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Model;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Misc;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Helpers;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.MasterDetail.WindowControls;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Windows;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions.OrganizationActions
{
    [Action("EditGroupOrganizationsAction",
        "Редактировать группу организаций",
        "Редактировать группу организаций",
        typeof(Organization),
        "Draveno.Cyrovel.Velbevo.OfflineApplication.Resources.Images.Toolbar.OrganizationsEdit.png")]
    public class EditGroupOrganizationsAction : MultiDocumentsActionBase<Organization>
    {
        protected virtual IList<Organization> SelectedOrganizations
        {
            get { return SelectedDocuments; }
        }

        public override void Do()
        {
            // A null selection, an empty one and a single organization all get the same warning.
            // This check comes before EnsureActionCanBeExecuted, so a too-small selection is
            // reported even when the action could not otherwise run.
            if (SelectedOrganizations == null || SelectedOrganizations.Count <= 1)
            {
                UserNotifications.ShowWarningMessage(
                    "Необходимо выбрать две или более организаций",
                    "Редактировать группу организаций");
                return;
            }
            if (!EnsureActionCanBeExecuted())
            {
                return;
            }

            // The organizations are copied into a new List<IDocumentObject>, the list type passed
            // to the editor, instead of passing SelectedOrganizations itself.
            List<IDocumentObject> masterDocs = new List<IDocumentObject>();
            foreach (var org in SelectedOrganizations)
            {
                masterDocs.Add(org);
            }
            var form = new OrganizationGroupEditorPart(masterDocs, null);
            MainWindow.WindowsManager.ShowManagedForm(form, ManagedFormMode.Wizard);
            // The view is refreshed only after ShowManagedForm returns, so the list is reloaded
            // once the editor call is over.
            MainWindow.MasterDetail.CurrentView.RefreshCollectionView();
        }
    }
}
