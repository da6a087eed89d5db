using Draveno.Cyrovel.Velbevo.OfflineApplication.Business;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Misc;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Statistic;
using OfflineApplication.Business.Misc;

namespace OfflineApplication.Business.Business
{
    /// <summary>
    /// Класс для загрузки отчетов из XML-файлов в БД
    /// </summary>
    public class XmlReportLoader
    {
        //вновь созданный отчет
        private ReportDocument _newReport;

        //отчет, существующий в БД для данной организации
        private ReportDocument _oldReport;

        /// <summary>
        /// The report is read from the file in the constructor, so a bad file fails here, before
        /// Load is called.
        /// </summary>
        public XmlReportLoader(string fileName)
        {
            _newReport = new ReportDocument(fileName, false);
            _newReport.RefreshExtraKeysValues();
        }


        /// <summary>
        /// Загружает отчет в БД
        /// </summary>
        /// <param name="overrideOld">True, если при обнаружении отчета с такими же реквизитами, как у отчета в БД, отчет в БД следует перезаписать данными из загруженного файла
        /// False, если следует пропустить загрузку</param>
        /// <returns>True, если нет ошибок при загрузке, False иначе</returns>
        public bool Load(bool overrideOld)
        {
            //отчет из XML-файла не создан
            if (_newReport == null)
            {
                return false;
            }

            //отчет уже есть в БД
            if (_newReport.ReportId > 0)
            {
                // A report that already has an id is treated as loaded, and nothing is written.
                return true;
            }

            if (_newReport.Organization == null)
            {
                return false;
            }

            if (_oldReport == null)
            {
                // The existing report is looked up only once per loader and then reused on later
                // calls.
                _oldReport = ReportDocument.GetExistedReport(_newReport);
            }
            //нет такого отчета в БД - сохраняем как новый
            if (_oldReport == null)
            {
                _newReport.Save();
                return true;
            }

            //перезаписываем существующий отчет в БД
            if (overrideOld)
            {
                ReportDocument.OverrideReportBody(_oldReport, _newReport);
                // After an override, CreatedReport points to the existing database report that now
                // holds the new body.
                _newReport = _oldReport;
                return true;
            }

            //не перезаписываем отчет в БД
            return false;
        }
        
        /// <summary>
        /// Текущий загруженный документ
        /// </summary>
        public ReportDocument CreatedReport 
        { 
            get 
            {
                return _newReport;
            }
        }

        /// <summary>
        /// Текущий документ в БД
        /// </summary>
        public ReportDocument DbReportDoc
        {
            get 
            {
                return _oldReport;
            }
        }
    }
}
