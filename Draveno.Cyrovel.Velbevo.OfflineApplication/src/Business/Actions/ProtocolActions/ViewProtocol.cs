/*
 * Opens the protocol held in the Protocol property in a dialog in viewer mode. The action is
 * offered only while that property is set, whatever the master-detail context holds.
 */
using System;
using System.Windows.Forms;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions.MasterDetail;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business.Protocols;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model.ViewModel;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.MasterDetail.WindowControls;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Windows;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions.ProtocolActions
{
    [Action("ViewProtocol",
           "Просмотр информации о протоколе",
           "Просмотр информации о протоколе",
		   typeof(ProtocolEntity),
           "Draveno.Cyrovel.Velbevo.OfflineApplication.Resources.Images.Toolbar.ViewProtocols.png")]
    internal class ViewProtocol : MasterDetailSingleItemActionBase
    {
        public ProtocolViewModel Protocol { get; set; }

        public override void Do()
        {
            // The property is read once into a local, so the null check and the editor both use
            // the same instance even if the property is reassigned meanwhile.
            ProtocolViewModel protocol = Protocol;

            if (protocol == null)
            {
                throw new InvalidOperationException("Протокол не задан");
            }

            var uiPart = new ProtocolEditorPart()
            {
                ViewModel = protocol
            };

            // The editor part gets the view model before it is handed to the window manager, which
            // shows it in Viewer mode rather than as an editor.
            Program.MainWindow.WindowsManager.ShowManagedFormDialog(uiPart, ManagedFormMode.Viewer);
        }

        public override void CheckCanDo(MasterDetailActionContext context)
        {
            // The context argument is ignored; availability depends only on whether a protocol was
            // assigned.
            SetCanDo(Protocol != null);
        }
    }
}
