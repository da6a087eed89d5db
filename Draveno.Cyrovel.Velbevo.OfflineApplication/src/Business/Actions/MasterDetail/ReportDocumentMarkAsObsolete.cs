/*
 * Archive action for reports: it is offered only for a selected ReportDocument not already
 * targeted at Obsolete, and running it moves that document to Obsolete inside a database session.
 * A validation failure is shown in an error box instead of propagating.
 */
using System;
using System.Windows.Forms;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Data;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Model;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;
using OfflineApplication.Business.Validation;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions.MasterDetail
{
    [ActionAttribute(
        "ReportDocumentMarkAsObsolete",
        "Поместить в архив",
        "Отметить отчёт как архивный",
        typeof(ReportDocument))]
    public class ReportDocumentMarkAsObsolete : MasterDetailSingleItemActionBase
    {
        /// <summary>
        /// Returns true only for a ReportDocument whose TargetState is not Obsolete; null or any
        /// other document type gives false.
        /// </summary>
        protected override bool checkSelectedDocument(IDocumentObject documentObject) {
            ReportDocument document = documentObject as ReportDocument;

            if(document == null) {
                return false;
            }

            //Если объект уже имеет состояние "Архивная", то подсвечивать не нужно
            if (document.TargetState != ReportState.Obsolete) {
                return true;
            }

            return false;
        }

        public override void Do()
        {
            try {
                ReportDocument document;
                using (OfflineDbSessionContext context = Database.Instance.CreateSessionContext()) {
                    document = (ReportDocument) SelectedObject;
                    // If ChangeState throws ValidationFailedException, control jumps to the catch
                    // and the error box shows the exception message.
                    document.ChangeState(ReportState.Obsolete);
                }
            } catch (ValidationFailedException validationFailedException) {
                MessageBox.Show(string.Format("Невозможно сохранить отчёт, так как он находится в состоянии: {0}",
                                              validationFailedException.Message), "Невозможно сохранить отчёт",
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            // Runs after success and after a caught validation failure alike, so the list is
            // redrawn either way; other exceptions skip it.
            MainWindow.MasterDetail.CurrentView.RefreshCollectionView();
        }
    }
}
