using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business.AccelerationTables
{
    /// <summary>
    /// Список всех сохраненных отчетов
    /// </summary>
    public class AtSavedReports : AtReportDocumentList
    {
        /// <summary>
        /// Текст для отображения списка
        /// </summary>
        public override string UIText
        {
            get
            {
                // Caption shown for this list in the user interface.
                return "Все сохраненные отчёты";
            }
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        public AtSavedReports()
        {
            // Restricts the list to reports whose State equals Saved.
            SetPropertyEqualityFilter("State", ReportState.Saved);
        }
    }
}
