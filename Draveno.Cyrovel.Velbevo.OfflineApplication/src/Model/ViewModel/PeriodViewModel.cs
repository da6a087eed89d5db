using Draveno.Cyrovel.Velbevo.Reports.Formatters;
using Draveno.Cyrovel.Velbevo.Reports.Templates;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Model.ViewModel
{
    /// <summary>
    /// Отчётный период: год, тип и номер периода
    /// </summary>
    public class PeriodViewModel
    {
        public int Year { get; set; }

        public WsrtPeriodType PeriodType { get; set; }

        public int PeriodNumber { get; set; }

        /// <summary>
        /// Название периода с годом ("2 квартал 2020 года")
        /// </summary>
        public string PeriodName
        {
            get { return PeriodFormatter.GetPeriodCaption(PeriodType, PeriodNumber, Year); }
        }

        /// <summary>
        /// Название периода без года ("2 квартал")
        /// </summary>
        public string PeriodFriendlyName
        {
            get { return PeriodFormatter.GetPeriodCaption(PeriodType, PeriodNumber); }
        }
    }
}
