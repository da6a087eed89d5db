/*
 * Fills the report information panel, a two-column property and value table. GetRows lazily yields
 * one row per report attribute: organization, form, period, status, identifying keys and report
 * file.
 */
using System.Collections.Generic;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business;
using Draveno.Cyrovel.Velbevo.Reports.Formatters;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.UI.MasterDetail.Controls
{
    /// <summary>
    /// Сведения об отчёте: организация, форма, период, статус, идентифицирующие признаки, файл
    /// </summary>
    public class ReportDocumentInfoDetail : ReportDocumentDetailBase
    {
        public ReportDocumentInfoDetail()
            : base("Свойство", "Значение")
        {
            // Widens the second column (index 1) to 500 so long values fit, such as a form name
            // followed by its OKUD and version. This relies on the base constructor having created
            // both captioned columns.
            _list.Columns[1].Width = 500;
        }

        public override string DetailName
        {
            get { return "Сведения об отчёте"; }
        }

        protected override IEnumerable<string[]> GetRows(ReportDocument report)
        {
            // report.Organization and report.Template are dereferenced directly, so both must be
            // loaded before the panel is filled.
            yield return new[] { "Организация", report.Organization.GetShortName() + " (ОКПО " + report.Organization.Okpo + ")" };
            // Example: a template named "Баланс" with Okud 12 and Version 3 produces the row value
            // "Баланс (ОКУД 12, версия 3)".
            yield return new[] { "Форма", report.Template.GetName() + " (ОКУД " + report.Template.Okud + ", версия " + report.Template.Version + ")" };
            yield return new[] { "Период", PeriodFormatter.GetPeriodCaption(report.PeriodType, report.PeriodNumber, report.PeriodYear) };
            yield return new[] { "Статус", global::OfflineApplication.Business.Misc.ReportStateFormatter.GetReportStateName(report.TargetState) };
            yield return new[] { "Идентифицирующие признаки", report.ExtraKeysToString("; ") };
            yield return new[] { "Файл отчёта", report.ReportFileName };
        }
    }
}
