/*
 * Shared paging and text filtering for list data sources, in windows of 100 rows. Each shown
 * ApplyFilter sets _filteredCount, fills _filteredPagedData and then calls SetCursor, which clamps
 * the cursor and sets the previous and next flags. The page moves change the cursor and re-run
 * ApplyFilter with the stored filter text, so the new position is kept. LoadData turns raw objects
 * into DataItem rows whose FieldValues hold the searchable text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Data
{
    public abstract class DataSourceBase<T>
    {
	    /// <summary>
	    /// Rows of the current window, as left by the last ApplyFilter.
	    /// </summary>
	    protected List<DataItem<T>> _filteredPagedData;

        protected const int rowPerPageInWindow = 100;

	    protected string _currentFilteringString = String.Empty;

	    protected Dictionary<string, string> _filteringFields;

	    /// <summary>
	    /// Index of the first row of the current page within the filtered set; SetCursor sets it to
	    /// -1 when nothing matches.
	    /// </summary>
	    protected int _cursorIndex;
	    protected int _filteredCount;
		
        public abstract void ApplyFilter(string filterText);

        public int CurrentPageIndex 
        {
			get
			{
				return _cursorIndex;
			}
	       set
	       {
		      _cursorIndex = value;
	       }
        }

		/// <summary>
		/// Steps back one window. ApplyFilter resets the cursor only when the text differs, so
		/// passing the stored text keeps the new position.
		/// </summary>
		public void MoveToPrevPage()
        {
			if (!PrevPageAvailable) throw new ApplicationException("Страница недоступна.");

			SetCursor(CurrentPageIndex - rowPerPageInWindow);
			ApplyFilter(_currentFilteringString);
		}

		public void MoveToNextPage()
		{
			if (!NextPageAvailable) throw new ApplicationException("Страница недоступна.");

			SetCursor(CurrentPageIndex + rowPerPageInWindow);
			ApplyFilter(_currentFilteringString);
		}

        public bool NextPageAvailable { get; set; }
        public bool PrevPageAvailable { get; set; }

        public int RowsPerPage 
        {
	        get
	        {
				return rowPerPageInWindow;
			}
        }

        public int TotalRowsCount 
        {
	       get
	       {
		      return _filteredCount;
	       }
        }

	    /// <summary>
	    /// Clamps the requested start index and derives the button flags from _filteredCount, so
	    /// the count must be updated first. Example with 250 rows: 0 gives cursor 0, Prev false and
	    /// Next true; 200 gives cursor 200, Prev true and Next false, because 200 &gt;= 250 - 100.
	    /// </summary>
	    protected void SetCursor(int desiredIndex)
	    {

		    if (_filteredCount == 0)
		    {
			    _cursorIndex = -1;
			    PrevPageAvailable = false;
			    NextPageAvailable = false;
			    return;
		    }

			// Кнопки "назад" и "вперед" доступны всегда, кроме случаев, когда не применим их логический смысл
		    PrevPageAvailable = true;
		    NextPageAvailable = true;

			// Желаемое значение (что было бы в случае некоторой избыточности данных в ней) присваивается _cursorIndex.
		    _cursorIndex = desiredIndex;

			// Если "желаемое" значение "меньше"
		    if (desiredIndex <= 0)
		    {
				// кнопка "назад" недоступна
			    PrevPageAvailable = false;

				// а реальное значение курсора -ноль - первый элемент в списке
			    _cursorIndex = 0;
		    }

			// если "желаемое" значение выходит за границы коллекции
		    if (desiredIndex >= _filteredCount-1)
		    {
				// то для _cursorIndex присваивается последний элемент коллекции
			    _cursorIndex = _filteredCount-1;
		    }

			// если получаемое в результате обработки _cursorIndex уже показывает последний элемент в коллекции
		    if (desiredIndex >= _filteredCount - rowPerPageInWindow)
		    {
				// кнопка вперед недоступна
			    NextPageAvailable = false;
		    }
	    }

		/// <summary>
		/// Jumps to the window that holds an absolute row and returns the row's offset inside that
		/// window. For example, 234 gives screen 2, cursor 200 and a return value of 34.
		/// </summary>
		public int MoveToPageContaing(int selectedIndex)
		{
			int screen = selectedIndex / rowPerPageInWindow;
			SetCursor(screen * rowPerPageInWindow);
			ApplyFilter(_currentFilteringString);

			return (selectedIndex % rowPerPageInWindow);
		}

	   /// <summary>
	   /// Builds one DataItem per object. The PropertyInfo for each key of _filteringFields is
	   /// looked up once, before the loop. For each item the values are read in the dictionary's
	   /// key order, and null becomes an empty string. With no filtering fields, the item's
	   /// ToString is the only value.
	   /// </summary>
	   public List<DataItem<T>> LoadData(IEnumerable<T> data)
	   {
		   List<DataItem<T>> result = new List<DataItem<T>>();
		   Dictionary<string, PropertyInfo> fieldsInfo = new Dictionary<string, PropertyInfo>(_filteringFields.Count);

		   foreach (string fieldProperty in _filteringFields.Keys)
		   {
			   fieldsInfo.Add(fieldProperty, (typeof(T)).GetProperty(fieldProperty));
		   }

		   foreach (T item in data)
		   {
			   DataItem<T> dataItem = new DataItem<T>(item);
			   if (_filteringFields.Count != 0)
			   {
				   foreach (KeyValuePair<string, string> filteringField in _filteringFields)
				   {
					   object objValue = (fieldsInfo[filteringField.Key]).GetValue(item, null);
					   string strValue = (objValue != null) ? objValue.ToString() : string.Empty;
					   dataItem.FieldValues.Add(strValue); 
				   }
			   }
			   else
			   {
				   dataItem.FieldValues.Add(item.ToString());
			   }

			   result.Add(dataItem);
		   }

		   return result;
	   }

		/// <summary>
		/// In the shown code _filteredPagedData is assigned only in ApplyFilter, so ApplyFilter
		/// must run before this is called.
		/// </summary>
		public List<DataItem<T>> GetCurrentPageData()
        {
            if (_filteredPagedData == null)
			{
				throw new NullReferenceException("Ошибка отображения данных");
			}

	        return _filteredPagedData;
        }
    }
}
