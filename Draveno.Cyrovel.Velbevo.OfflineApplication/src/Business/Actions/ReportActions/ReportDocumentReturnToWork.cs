/*
 * Reverses archiving for the selected reports. Each selected report whose target state is Obsolete
 * is set back to its PreviousState and saved into the master view's session. All changes are then
 * committed together. A ValidationFailedException stops the loop, skips the commit, and is
 * reported to the user. The list view is refreshed in either case.
 */
using System;

using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions.MasterDetail;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Model;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Helpers;

using OfflineApplication.Business.Validation;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions.ReportActions
{
    [ActionAttribute("ReportDocumentReturnToWork", "Вернуть отчёт в работу", "Вернуть отчёт в работу", typeof(ReportDocument))]
    public class ReportDocumentReturnToWork : MultiDocumentsActionBase<ReportDocument>
    {
        /// <summary>
        /// The mirror of the archive check: only report documents whose target state is Obsolete
        /// qualify, and null or non-report objects are rejected.
        /// </summary>
        protected override bool checkSelectedDocument(IDocumentObject documentObject)
        {
        	ReportDocument document = documentObject as ReportDocument;
        	
        	if(document == null)
        	{
        		return false;
        	}
        	
        	return document.TargetState == ReportState.Obsolete;
        }

        public override void Do()
        {
            try
            {
                foreach (var document in SelectedDocuments)
                {
                	// Tests TargetState directly, which gives the same answer as
                	// checkSelectedDocument for these report items. For example, if the selection
                	// holds one archived report with PreviousState X and one active report, only
                	// the first is changed, and it goes to X.
                	if(document.TargetState == ReportState.Obsolete)
                	{
	                    // Restores the state that the report recorded before it was archived.
	                    document.ChangeState(document.PreviousState);
	                    document.Save(Master.Context.Session);
                	}
                }

                // Reached only if no validation error occurred in the loop.
                Master.Context.SaveChanges();
            }
            catch (ValidationFailedException exception)
            {
                UserNotifications.ShowErrorMessage(string.Format("Невозможно сохранить отчёт, так как он находится в состоянии: {0}", exception.Message), "Невозможно сохранить отчёт", exception);
            }
                        
            // Outside the try block, so the view refreshes even when saving failed.
            Program.MainWindow.MasterDetail.CurrentView.RefreshCollectionView();
        }
    }
}
