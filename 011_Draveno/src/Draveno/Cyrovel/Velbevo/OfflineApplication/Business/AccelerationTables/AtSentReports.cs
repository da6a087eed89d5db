/*
 * Restricts the inherited report list to reports whose State is exactly Sent, and supplies the
 * caption shown in the UI.
 */
using Draveno.Cyrovel.Velbevo.OfflineApplication.Misc;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business.AccelerationTables
{
    public class AtSentReports : AtReportDocumentList
    {
        #region Constructors

        public AtSentReports()
        {
            // An equality filter, not a range, so reports already in Ok or Error state are left
            // out.
            SetPropertyEqualityFilter<ReportState>("State", ReportState.Sent);
        }

        #endregion

        #region Properties

        public override string UIText
        {
            get { return "Все проверенные отчёты"; }
        }

        #endregion
    }
}
