/*
 * Loads every stored report into a collection keyed by ReportId. It exposes that collection
 * through two filter layers: _items over all reports, and _checkedItems over _items.
 */
using System.Linq;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.FilterRules;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business.AccelerationTables
{
    public abstract class AtReportDocumentList : AtListBase<ReportDocument>
    {
        protected AtReportDocumentList()
        {
            WritableDocumentCollectionBase<ReportDocument> allReports = new WritableDocumentCollectionBase<ReportDocument>();
            foreach (ReportDocument item in ReportDocument.All)
                allReports.Add(item.ReportId, item);

            _items = new FilterDocumentCollectionBase<ReportDocument>(allReports);

            // No rules are passed, so both filters accept every item and _checkedItems starts out
            // holding every report.
            _checkedItems = new FilterDocumentCollectionBase<ReportDocument>(_items);
        }
    }
}
