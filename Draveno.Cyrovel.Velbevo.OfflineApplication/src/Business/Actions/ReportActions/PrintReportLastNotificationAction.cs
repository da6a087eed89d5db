/*
 * Prints the text of the selected report's latest notification. CheckCanDo stores that
 * notification in a field and enables the action only when one exists. Do prints the stored value,
 * so it depends on CheckCanDo having run for the current selection. The printing step is a public
 * static method that other code can call with any notification.
 */
using System;

using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions.MasterDetail;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions.ReportActions
{
    [ActionAttribute(id: "PrintReportLastNotificationAction",
                       name: "Печать уведомления",
                       hint: "Печать уведомления",
                       targetType: typeof(ReportDocument),
                       imageName: "Draveno.Cyrovel.Velbevo.OfflineApplication.Resources.Images.Toolbar.Print.png")]
    public class PrintReportLastNotificationAction : MasterDetailSingleItemActionBase
    {
        /// <summary>
        /// Written only by CheckCanDo. Do prints this stored value rather than reading the
        /// selection again.
        /// </summary>
        private ReportNotification _notification;

        public override void CheckCanDo(MasterDetailActionContext context)
        {
            var report = context.SelectedDocument as ReportDocument;
            if (report == null || report.LastNotification == null)
            {
                // Cleared so that a notification from an earlier selection cannot be printed if Do
                // is called anyway.
                _notification = null;
                SetCanDo(false);
            }
            else
            {
                _notification = report.LastNotification;
                SetCanDo(true);
            }
        }

        public override void Do()
        {
            // If Do runs without a successful check first, it quietly does nothing instead of
            // failing.
            if (_notification == null)
            {
                return;
            }

            PrintNotification(_notification);
        }

        public static void PrintNotification(ReportNotification notification)
        {
            if (notification == null)
            {
                // Direct callers get an exception on null, unlike Do, which skips a missing
                // notification without error.
                throw new ArgumentNullException("notification");
            }
			
            // The using block disposes the print document once Print returns.
            using (TextPrintDocument document = new TextPrintDocument(notification.TextBody))
            {
                document.Print();
            }
        }
    }
}
