/*
 * Supplies Organization rows through DbDataSource, replacing only the filter used for the Okpo
 * property.
 */
using System.Collections.Generic;
using System.Linq;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business;
using NHibernate;
using NHibernate.Criterion;
using NHibernate.Type;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Data
{
    public class OrganizationDataSource : DbDataSource<Organization>
    {
        public OrganizationDataSource(Dictionary<string, string> filteringFields, OfflineDbSessionContext context)
            : base (filteringFields, context)
        {
        }

        protected override ICriterion GetPropertyFilter(string propName, string filterValue)
        {
            // все-же используем функции ЭТИ, а не информикса, т.к. здесь не используется native-запрос (Projections.SqlProjection)
            if (propName == "Okpo")
            {
                // Okpo is cast to a string of length 2048 and matched case-insensitively anywhere
                // in the value, so 123 finds every code containing it; other properties keep the
                // base filter.
                return Restrictions.InsensitiveLike(Projections.Cast(TypeFactory.GetStringType(2048), Projections.Property(propName)), filterValue, MatchMode.Anywhere);
            }

            return base.GetPropertyFilter(propName, filterValue);
        }
    }
}
