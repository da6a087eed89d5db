/*
 * Imports a report from a file. The constructor builds a ReportDocument from that file, and Load
 * either saves it as new, merges it into a matching stored report, or refuses. CreatedReport and
 * DbReportDoc expose the incoming and matched reports after Load.
 */
namespace OfflineApplication.Business.Business
{
	public class XmlReportLoader
	{
		private Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business.ReportDocument _newReport;
		private Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business.ReportDocument _oldReport;

        public XmlReportLoader(string fileName)
		{
			_newReport = new Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business.ReportDocument(fileName, false);
			_newReport.RefreshExtraKeysValues();
		}

		public bool Load(bool overrideOld)
		{
			if (_newReport == null) return false;
            // A report that already has a positive Id counts as loaded and is not saved again.
            if (_newReport.Id > 0) return true;
			if (_newReport.Organization == null) return false;

			// The matching stored report is looked up once and kept, so calling Load(true) after a
			// false result reuses it.
			if (_oldReport == null)
			{
                _oldReport = Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business.ReportDocument.GetExistedReport(_newReport);
			}

			if (_oldReport == null)
			{
				_newReport.Save();
				return true;
			}

			if (overrideOld)
			{
				Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business.ReportDocument.OverrideReportBody(_oldReport, _newReport);
				// From here on, CreatedReport returns the stored report that received the new
				// body.
				_newReport = _oldReport;
				return true;
			}

			// A match exists but overriding was not requested, and DbReportDoc still holds that
			// match.
			return false;
		}

		public Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business.ReportDocument CreatedReport
		{
			get { return _newReport; }
		}

		public Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business.ReportDocument DbReportDoc
		{
			get { return _oldReport; }
		}
	}
}
