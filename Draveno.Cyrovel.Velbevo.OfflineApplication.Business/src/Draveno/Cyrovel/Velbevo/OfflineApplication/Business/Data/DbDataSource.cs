/*
 * Pages and filters entities of type T straight from the database, through NHibernate criteria on
 * the session of the given context. Each ApplyFilter run issues a row count query and a page query
 * with the same filter. It then hands the count to SetCursor and wraps the page rows through
 * LoadData.
 */
using System;
using System.Collections.Generic;

using NHibernate;
using NHibernate.Criterion;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Data
{
	public class DbDataSource<T> : DataSourceBase<T>, IDataSource<T>
		where T : class
						
	{
        private IList<T> _resultCollection;
		private OfflineDbSessionContext _context;
        
        public DbDataSource(Dictionary<string, string> filteringFields, OfflineDbSessionContext context)
        {
            _resultCollection = new List<T>();
			_context = context;
			_filteringFields = filteringFields;
			_cursorIndex = 0;
        }

	    public override void ApplyFilter(string filterText)
	    {
	       // A new filter text changes the result set, so paging starts again from the first row.
	       if (filterText != _currentFilteringString)
	       {
		       _cursorIndex = 0;
	       }
                
	       _currentFilteringString = filterText;
                

		   ICriteria totalRowsCriteria = CreateFilterCriteria(_context.Session, filterText);

           _filteredCount = totalRowsCriteria.SetProjection(Projections.RowCount()).FutureValue<int>().Value;
                
			// The count criteria now carries a row count projection, so a fresh criteria is built
			// to fetch the entities themselves.
			ICriteria resultDataCriteria = CreateFilterCriteria(_context.Session, filterText);

		   _resultCollection = resultDataCriteria.SetFirstResult(_cursorIndex).SetMaxResults(rowPerPageInWindow).List<T>(); 
              
		   // Runs only after the count is known, since it clamps the cursor and sets the paging
		   // flags from _filteredCount.
		   SetCursor(_cursorIndex);	   

		   _filteredPagedData = LoadData(_resultCollection);

	    }

        protected virtual ICriterion GetPropertyFilter(string propName, string filterValue)
        {
            return Restrictions.InsensitiveLike(Projections.Property(propName), filterValue, MatchMode.Anywhere);
        }
			
        private ICriteria CreateFilterCriteria(ISession session, string filterString)
		{
            ICriteria criteria = session.CreateCriteria(typeof(T));
            
			if(String.IsNullOrEmpty(filterString))  
			{
                return criteria;
			}
	       
			// This is an OR over every filtering property, so a row matches when any one property
			// satisfies GetPropertyFilter. By default that test is a case-insensitive substring
			// match, and subclasses can override it.
			Disjunction restrictions = Restrictions.Disjunction();
			foreach(KeyValuePair<string, string> searchPropOnWnd in this._filteringFields)
			{
				restrictions.Add(GetPropertyFilter(searchPropOnWnd.Key, filterString));
			}
               
            criteria.Add(restrictions);
				
			return criteria;
		}

	}
}
