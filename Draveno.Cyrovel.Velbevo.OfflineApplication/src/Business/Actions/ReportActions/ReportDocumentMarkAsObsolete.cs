/*
 * Archives the selected reports. Each selected report that is not already Obsolete is moved to the
 * Obsolete state and saved into the master view's session. All changes are then committed with a
 * single SaveChanges call. A ValidationFailedException from any step stops the loop, skips the
 * commit, and is shown to the user as an error message. The list view is refreshed afterwards
 * whether or not the save succeeded.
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
    [ActionAttribute(id: "ReportDocumentMarkAsObsolete", name: "Поместить в архив", hint: "Отметить отчёт как архивный", targetType: typeof(ReportDocument))]
    public class ReportDocumentMarkAsObsolete : MultiDocumentsActionBase<ReportDocument>
    {
        /// <summary>
        /// Returns false for null or non-report objects, and true only when the report's target
        /// state is not already Obsolete.
        /// </summary>
        protected override bool checkSelectedDocument(IDocumentObject documentObject)
        {
        	var document = documentObject as ReportDocument;
        	
        	if (document == null)
        	{
        		return false;
        	}
        	
        	return document.TargetState != ReportState.Obsolete;
        }

        public override void Do()
        {
            try
            {
                foreach (var document in SelectedDocuments)
                {
                	// Re-checked for each document, so a mixed selection skips reports that are
                	// already archived instead of changing and saving them again.
                	if (checkSelectedDocument(document))
                	{
	                    document.ChangeState(ReportState.Obsolete);
	                    document.Save(Master.Context.Session);
                	}
                }

                // Reached only when no ValidationFailedException was thrown in the loop; such a
                // failure skips this commit.
                Master.Context.SaveChanges();
            }
            catch (ValidationFailedException exception)
            {
                UserNotifications.ShowErrorMessage(string.Format("Невозможно сохранить отчёт, так как он находится в состоянии: {0}", exception.Message), "Невозможно сохранить отчёт", exception);
            }

            // Placed outside the try block, so the view refreshes after a validation error as
            // well. Any other exception type propagates and skips the refresh.
            Program.MainWindow.MasterDetail.CurrentView.RefreshCollectionView();
        }
    }
}
