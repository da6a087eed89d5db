/*
 * Supplies the list of all report notifications, keyed by NotificationId, with the caption "Все
 * уведомления". It builds the same two filter layers as the report list: _items over every
 * notification, and _checkedItems over _items.
 */
using System.Linq;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business.AccelerationTables
{
    /// <summary>
    /// Справочник уведомлений о состоянии отчетов
    /// </summary>
    public class AtReportNotifications : AtListBase<ReportNotification>
    {
        public override string UIText
        {
            get { return "Все уведомления"; }
        }

        public AtReportNotifications()
        {
            WritableDocumentCollectionBase<ReportNotification> allNotifications = new WritableDocumentCollectionBase<ReportNotification>();
            foreach (ReportNotification item in ReportNotification.All)
                allNotifications.Add(item.NotificationId, item);

            // The empty params array of rules makes Validate return true, so every loaded
            // notification enters _items.
            _items = new FilterDocumentCollectionBase<ReportNotification>(allNotifications);

            // Because it wraps _items, this layer picks up later additions and removals in _items
            // through the filter's event handlers.
            _checkedItems = new FilterDocumentCollectionBase<ReportNotification>(_items);
        }
    }
}
