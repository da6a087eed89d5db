/*
 * Loads one report file into the database. The constructor parses the file into a new
 * ReportDocument and refreshes its extra-key values. Load then inserts it, writes it over a
 * matching stored report, or refuses. After an override, CreatedReport returns the stored report,
 * and DbReportDoc returns whichever stored match was found.
 */
using System;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Data;
using Draveno.Cyrovel.Velbevo.Reports;
using ICSharpCode.SharpZipLib.Zip;
using NHibernate;
using NHibernate.Criterion;
using Zip = ICSharpCode.SharpZipLib.Zip;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business
{
    public class XmlReportLoader
    {
        private ReportDocument _newReport;
        private ReportDocument _oldReport;
        private readonly OfflineDbSessionContext _context;

        public XmlReportLoader(string fileName, OfflineDbSessionContext context)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            _newReport = ReportDocument.CreateFromFile(fileName, context, false);
            _newReport.RefreshExtraKeysValues();
            _context = context;
        }

        /// <summary>
        /// Произвести загрузку из ReportDocument в базу данных
        /// </summary>
        /// <param name="overrideOld">
        /// <value>true</value> - перезаписать отчет с ранним временем обновления,<br />
        /// <value>false</value> - не перезаписывать,<br />
        /// </param>
        public bool Load(bool overrideOld)
        {
            if (_newReport == null)
            {
                return false;
            }

            // отчет и шаблон уже загружены в БД
            if (_newReport.Id > 0)
            {
                return true;
            }

            // плохой формат отчета
            if (_newReport.Organization == null)
            {
                return false;
            }

            // A body without a version takes the template's version, and Body is regenerated from
            // it so the saved bytes carry that version too.
            if (string.IsNullOrEmpty(_newReport.WsrBody.Version))
            {
                _newReport.WsrBody.Version = _newReport.Template.Version;
                _newReport.Body = _newReport.WsrBody.GetXmlBytes(false, false);
            }

            // The lookup for a matching stored report runs only while none has been found, so a
            // repeated Load reuses the earlier match.
            if (_oldReport == null)
            {
                _oldReport = _context.GetExistedReport(_newReport, false);
            }

			if (_oldReport == null)
            {
                _newReport.SaveInternal(_context.Session, false);
                return true;
            }

			if (overrideOld)
			{
				// The new body is copied onto the stored report, and that stored object becomes
				// CreatedReport, so the existing record is kept rather than duplicated.
				ReportDocument.OverrideReportBody(_oldReport, _newReport);
				_newReport = _oldReport;
				return true;
			}

            // A matching report exists and overriding was not requested, so nothing is written.
            return false;
        }

        public ReportDocument CreatedReport
        {
            get { return _newReport; }
        }

        public ReportDocument DbReportDoc
        {
            get { return _oldReport; }
        }
    }
}
