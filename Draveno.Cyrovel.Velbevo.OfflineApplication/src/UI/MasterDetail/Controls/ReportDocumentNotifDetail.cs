/*
 * Shows a report's latest notification in a single column. The first row holds the date and
 * status, and each line of the body text follows as its own row. A report with no LastNotification
 * yields no rows.
 */
using System.Collections.Generic;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.UI.MasterDetail.Controls
{
    /// <summary>
    /// Последнее уведомление по отчёту: дата, статус и строки текста
    /// </summary>
    public class ReportDocumentNotifDetail : ReportDocumentDetailBase
    {
        public ReportDocumentNotifDetail()
            : base("Последнее уведомление")
        {
            // The only column (index 0) is made 700 wide because each row carries a whole line of
            // text.
            _list.Columns[0].Width = 700;
        }

        public override string DetailName
        {
            get { return "Последнее уведомление"; }
        }

        protected override IEnumerable<string[]> GetRows(ReportDocument report)
        {
            ReportNotification notification = report.LastNotification;
            if (notification == null)
            {
                yield break;
            }
            yield return new[] { notification.NotificationDate.ToString("dd.MM.yyyy HH:mm") + " - " + notification.StatusText };
            // A null body is treated as empty, so Split returns one empty string and a single
            // blank row follows the header. Splitting on '\n' and trimming '\r' handles both line
            // endings, so "a\r\nb" becomes the rows "a" and "b".
            foreach (string line in (notification.TextBody ?? string.Empty).Split('\n'))
            {
                yield return new[] { line.TrimEnd('\r') };
            }
        }
    }
}
