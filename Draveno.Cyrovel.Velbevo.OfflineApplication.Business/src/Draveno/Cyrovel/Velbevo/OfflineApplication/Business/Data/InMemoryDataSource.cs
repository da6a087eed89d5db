/*
 * Pages and filters a collection held entirely in memory. The constructor converts the whole
 * source to DataItem rows once. Each ApplyFilter scans those rows with a case-insensitive
 * substring test over their FieldValues, counts the matches and copies out the current window.
 * SetCursor then updates the paging flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Data
{
	public class InMemoryDataSource<T> : DataSourceBase<T>, IDataSource<T>
		where T : class

	{
		private List<DataItem<T>> _memoryCollection;

		public InMemoryDataSource(IEnumerable<T> dataIeEnumerableCollection, Dictionary<string, string> filteringFields  )
		{
			_filteringFields = filteringFields;
			_cursorIndex = 0;

			_memoryCollection = LoadData(dataIeEnumerableCollection);
		}

		public override void ApplyFilter(string filterText)
		{
			// SetCursor leaves -1 after an empty result; without this reset, GetRange would
			// receive a negative start.
			if (_cursorIndex < 0)
			{
				_cursorIndex = 0; 
			}

			if (!string.IsNullOrEmpty(filterText))
			{
				// если фильтр изменился - кол-во результатов также изменилось 
				if (filterText != _currentFilteringString)
				{
					_cursorIndex = 0;
				}

				// простой поиск по всей коллекции
				List<DataItem<T>> searchFilteringResult = (from item in _memoryCollection
														   where ItemMatchesFilter(item, filterText)
														   select item).ToList();

				_filteredCount = searchFilteringResult.Count;
				// Takes at most 100 rows from the cursor, and fewer on the last page. With 250
				// matches and cursor 200, it takes 250 - 200 = 50 rows.
				_filteredPagedData = searchFilteringResult.GetRange(_cursorIndex, searchFilteringResult.Count < rowPerPageInWindow ? searchFilteringResult.Count :
																		   searchFilteringResult.Count - _cursorIndex < rowPerPageInWindow ? searchFilteringResult.Count - _cursorIndex : rowPerPageInWindow);

			}
			else
			{
				_filteredCount = _memoryCollection.Count;
				_filteredPagedData = (_memoryCollection.GetRange(_cursorIndex, (_memoryCollection.Count < rowPerPageInWindow ? _memoryCollection.Count :
																		(_memoryCollection.Count - _cursorIndex < rowPerPageInWindow ? _memoryCollection.Count - _cursorIndex : rowPerPageInWindow))));
			}

			_currentFilteringString = filterText;
			SetCursor(_cursorIndex);	   
		}

		/// <summary>
		/// Проверка элемента данных на соответствие введенному тексту в фильтре.
		/// В случае, если фильтр пустой - всегда возвращает true.
		/// </summary>
		/// <param name="dataItem">DataItem</param>
		/// <param name="searchFilter">Текст фильтра</param> 
		/// <returns>true - если элемент коллекции соответствует требованиям фильтра, false - в обратном случае</returns>
		private bool ItemMatchesFilter(DataItem<T> dataItem, string searchFilter)
		{
			// Stops at the first field value that contains the text.
			bool filterMatchResult = false;

			if (!string.IsNullOrEmpty(searchFilter))
			{
				foreach (string fieldValue in dataItem.FieldValues)
				{
					if (fieldValue.IndexOf(searchFilter, StringComparison.OrdinalIgnoreCase) != -1)
					{
						filterMatchResult = true;
						break;
					}
				}
			}
			else
			{
				filterMatchResult = true;
			}
			return filterMatchResult;
		}
	}

}
