/*
 * Organization page filter with three text conditions; each condition name is used as a property
 * path under the organizations table alias.
 */
using System.Collections.Generic;
using NHibernate;
using NHibernate.Criterion;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.UI.MasterDetail.Controls.Filter
{
    /// <summary>
    /// Фильтр страницы организаций: наименование, ОКПО, почтовый адрес
    /// </summary>
    public class OrganizationFilter : BaseFilter
    {
        /// <param name="rowsPerPage">Строк на странице</param>
        public OrganizationFilter(int rowsPerPage)
        {
            // Sets the page size from the constructor argument.
            _maxRowsCount.Value = rowsPerPage;
            AddTextField("ShortName", "Наименование", 250);
            AddTextField("Okpo", "ОКПО", 100);
            AddTextField("MailAddress", "Почтовый адрес", 200);
        }

        public override ICriteria FillCriteriaWithFilters(ICriteria criteria)
        {
            // Each condition that is set becomes a case-insensitive substring match. The cast to
            // string holds because all three fields are text fields.
            foreach (KeyValuePair<string, object> restriction in GetFilterRestrictions())
            {
                criteria.Add(Restrictions.InsensitiveLike(OrganizationMasterDetail.AliasForOrganizationsTable + "." + restriction.Key,
                    (string)restriction.Value, MatchMode.Anywhere));
            }
            return criteria;
        }
    }
}
