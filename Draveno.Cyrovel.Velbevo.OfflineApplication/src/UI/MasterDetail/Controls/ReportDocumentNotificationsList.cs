/*
 * Lists every notification of a report in four columns: notification date, load date, type and
 * status text. Rows are sorted newest first by notification date and built lazily as the caller
 * enumerates them.
 */
using System.Collections.Generic;
using System.Linq;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Misc;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.UI.MasterDetail.Controls
{
    /// <summary>
    /// Все уведомления по отчёту, новые сверху
    /// </summary>
    public class ReportDocumentNotificationsList : ReportDocumentDetailBase
    {
        public ReportDocumentNotificationsList()
            : base("Дата уведомления", "Загружено", "Вид", "Статус")
        {
        }

        public override string DetailName
        {
            get { return "Уведомления"; }
        }

        protected override IEnumerable<string[]> GetRows(ReportDocument report)
        {
            // If the Notifications collection is null, the list is empty instead of
            // OrderByDescending throwing on a null source.
            if (report.Notifications == null)
            {
                yield break;
            }
            // OrderByDescending is a stable sort, so notifications with equal dates keep their
            // order from the collection.
            foreach (ReportNotification notification in report.Notifications.OrderByDescending(n => n.NotificationDate))
            {
                yield return new[]
                {
                    notification.NotificationDate.ToString("dd.MM.yyyy HH:mm"),
                    notification.LoadDate.ToString("dd.MM.yyyy HH:mm"),
                    notification.Type.GetUiText(),
                    notification.StatusText
                };
            }
        }
    }
}
