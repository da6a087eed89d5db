/*
 * Defines the template page filter: text fields for name and OKUD, and a status list that maps to
 * the IsArchive flag. FillCriteriaWithFilters turns whatever conditions are present into
 * NHibernate restrictions. An empty filter leaves the query unrestricted.
 */
using System.Collections.Generic;
using NHibernate;
using NHibernate.Criterion;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.UI.MasterDetail.Controls
{
    /// <summary>
    /// Фильтр страницы шаблонов: наименование, ОКУД, статус
    /// </summary>
    public class TemplateFilter : BaseFilter
    {
        public TemplateFilter()
        {
            AddTextField("Name", "Наименование", 250);
            AddTextField("Okud", "ОКУД", 80);
            AddListField("IsArchive", "Статус", 100, new List<FilterItem>
            {
                new FilterItem(false, "Актуальный"),
                new FilterItem(true, "Архивный")
            });
        }

        public override ICriteria FillCriteriaWithFilters(ICriteria criteria)
        {
            Dictionary<string, object> restrictions = GetFilterRestrictions();
            object value;
            if (restrictions.TryGetValue("Name", out value))
            {
                // Name is matched case-insensitively anywhere in the value, so "отч" finds
                // "Годовой Отчёт".
                criteria.Add(Restrictions.InsensitiveLike("Name", (string)value, MatchMode.Anywhere));
            }
            if (restrictions.TryGetValue("Okud", out value))
            {
                // OKUD uses plain Like, so case follows the database's comparison rules. A partial
                // code such as "601" matches any OKUD that contains it.
                criteria.Add(Restrictions.Like("Okud", (string)value, MatchMode.Anywhere));
            }
            if (restrictions.TryGetValue("IsArchive", out value))
            {
                // Status is compared by equality with the stored restriction value. The list items
                // carry false for current templates and true for archived ones.
                criteria.Add(Restrictions.Eq("IsArchive", value));
            }
            return criteria;
        }
    }
}
