/*
 * Reports page filter with six text conditions and a status list. FillCriteriaWithFilters joins
 * each report to its organization and template, then turns every condition that is set into an
 * NHibernate condition over those joins or over the report's own properties.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business;
using NHibernate;
using NHibernate.Criterion;
using NHibernate.SqlCommand;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.UI.MasterDetail.Controls
{
    /// <summary>
    /// Фильтр страницы отчётов: организация, ОКПО, форма (ОКУД, наименование, версия), год, статус.
    /// Условия формы задаёт и переход "к отчётам по выбранной форме" (FormOkud, FormName, FormVersion)
    /// </summary>
    public class ReportDocumentFilter : BaseFilter
    {
        /// <summary>
        /// Statuses offered in the list, in this order after the leading "Все" item; each item's
        /// caption comes from ReportStateFormatter.
        /// </summary>
        private static readonly ReportState[] _STATES =
        {
            ReportState.Saved, ReportState.Signed, ReportState.Sent, ReportState.Ok,
            ReportState.Error, ReportState.Obsolete, ReportState.UnloadToXML
        };

        public ReportDocumentFilter()
        {
            AddTextField("Organization", "Организация", 160);
            AddTextField("Okpo", "ОКПО", 80);
            AddTextField("FormOkud", "ОКУД", 60);
            AddTextField("FormName", "Форма", 160);
            AddTextField("FormVersion", "Версия", 75);
            AddTextField("PeriodYear", "Год", 40);
            AddListField("TargetState", "Статус", 110, _STATES.Select(
                s => new FilterItem(s, global::OfflineApplication.Business.Misc.ReportStateFormatter.GetReportStateName(s))));
        }

        /// <summary>
        /// Соединяет отчёт с организацией (org) и шаблоном (tmpl) - по ним сортирует страница - и добавляет условия
        /// </summary>
        public override ICriteria FillCriteriaWithFilters(ICriteria criteria)
        {
            // Inner joins drop reports that have no organization or template; the org and tmpl
            // aliases are also what the property paths below refer to.
            criteria.CreateAlias("Organization", "org", JoinType.InnerJoin);
            criteria.CreateAlias("Template", "tmpl", JoinType.InnerJoin);

            Dictionary<string, object> restrictions = GetFilterRestrictions();
            object value;
            if (restrictions.TryGetValue("Organization", out value))
            {
                // Organization and form name match anywhere in the text, ignoring case. OKPO and
                // OKUD use plain Like, without the case folding that InsensitiveLike adds.
                criteria.Add(Restrictions.InsensitiveLike("org.ShortName", (string)value, MatchMode.Anywhere));
            }
            if (restrictions.TryGetValue("Okpo", out value))
            {
                criteria.Add(Restrictions.Like("org.Okpo", (string)value, MatchMode.Anywhere));
            }
            if (restrictions.TryGetValue("FormOkud", out value))
            {
                criteria.Add(Restrictions.Like("tmpl.Okud", (string)value, MatchMode.Anywhere));
            }
            if (restrictions.TryGetValue("FormName", out value))
            {
                criteria.Add(Restrictions.InsensitiveLike("tmpl.Name", (string)value, MatchMode.Anywhere));
            }
            DateTime version;
            // The version must parse exactly in TemplateBase.VersionDtFormat with the invariant
            // culture. Text that does not parse adds no condition, so every version matches.
            if (restrictions.TryGetValue("FormVersion", out value)
                && DateTime.TryParseExact((string)value, TemplateBase.VersionDtFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out version))
            {
                criteria.Add(Restrictions.Eq("tmpl.VersionDt", version));
            }
            int year;
            // The year must parse as an integer; text such as "12a" adds no condition.
            if (restrictions.TryGetValue("PeriodYear", out value) && int.TryParse((string)value, out year))
            {
                criteria.Add(Restrictions.Eq("PeriodYear", year));
            }
            if (restrictions.TryGetValue("TargetState", out value))
            {
                // The value is the ReportState of the chosen list item. "Все" never reaches this
                // point, because its null value is left out of the map.
                criteria.Add(Restrictions.Eq("TargetState", value));
            }
            return criteria;
        }
    }
}
