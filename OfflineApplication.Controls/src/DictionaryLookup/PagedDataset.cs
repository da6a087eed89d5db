/*
 * Splits the filtered records of the base set into fixed-size pages addressed by a cursor, which
 * is the filtered index of the current page's first record. Loading or filtering in the base class
 * calls AfterFiltering, which resets the cursor to the first page, so paging follows the current
 * filtered list. The move methods shift the cursor by PageSize and recompute the previous and next
 * flags, and GetCurrentPage returns up to one page of records starting at the cursor.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Controls.ReportEditor.DictionaryLookup
{
    #region PagedDataSet

    internal class PagedDataSet<TObject>:FilteredDataSet<TObject>
    {
        /// <summary>
        /// Filtered index of the current page's first record; -1 while the filtered list is empty.
        /// </summary>
        public int CursorIndex
        {
            get;
            private set;
        }

        public int PageSize
        {
            get;
            set;
        }

        public bool NextPageAvailable
        {
            get;
            private set;
        }


        public bool PrevPageAvailable
        {
            get;
            private set;
        }

        /// <summary>
        /// Called by the base class after each load and each filter, so every new result starts on
        /// its first page.
        /// </summary>
        protected override void AfterFiltering()
        {
            SetCursor(0);
        }

        /// <summary>
        /// Источник данных из текущей страницы
        /// </summary>
        public List<FilteredDataSet<TObject>.DataItem> GetCurrentPage()
        {
            return FetchPageData();
        }

        /// <exception cref="ApplicationException"> Если следующая страница недоступна.</exception>
        public void MoveToNextPage()
        {
            // The flag holds what the last SetCursor computed, so callers should check it before
            // moving.
            if (!NextPageAvailable)
            {
                throw new ApplicationException("Страница недоступна.");
            }
            SetCursor(CursorIndex + PageSize);
        }

        /// <exception cref="ApplicationException"> Если пред. страница недоступна.</exception>
        public void MoveToPrevPage()
        {
            if (!PrevPageAvailable)
            {
                throw new ApplicationException("Страница недоступна.");
            }
            SetCursor(CursorIndex - PageSize);
        }

        /// <summary>
        /// Установка курсора
        /// </summary>
        /// <param name="desiredIndex">Желаемый курсор</param>
        private void SetCursor(int desiredIndex)
        {
            if (_filteredData.Count == 0)
            {
                //ApplyFilter устанавливается cursor при пустом наборе данных & доступность prev&next страниц
                CursorIndex = -1;
                PrevPageAvailable = false;
                NextPageAvailable = false;
                return;
            }
            PrevPageAvailable = true;
            NextPageAvailable = true;

            CursorIndex = desiredIndex;

            //подправить индекс
            if (desiredIndex <= 0)
            {
                PrevPageAvailable = false;
                CursorIndex = 0;
            }
            if (desiredIndex >= (_filteredData.Count - 1))
            {
                CursorIndex = _filteredData.Count - 1;
            }
            // Uses the requested index rather than the clamped one: with 25 records and PageSize
            // 10, a cursor of 20 gives 20 >= 15, so there is no next page, while 10 leaves it
            // available.
            if (desiredIndex >= (_filteredData.Count - PageSize))
            {
                NextPageAvailable = false;
            }
        }

        /// <summary>
        /// Вернуть коллекцию записей, котороые соотвествуют "странице"
        /// </summary>
        private List<FilteredDataSet<TObject>.DataItem> FetchPageData()
        {
            if (_filteredData.Count == 0)
            {
                return new List<FilteredDataSet<TObject>.DataItem>();
            }
            int resultPageSize = PageSize;
            // Shortens the last page: 25 records, cursor 20 and PageSize 10 give a range of 5.
            if (((CursorIndex + resultPageSize)) > _filteredData.Count)
            {
                resultPageSize = _filteredData.Count - CursorIndex;
            }
            return _filteredData.GetRange(CursorIndex, resultPageSize);
        }

        /// <summary>
        /// Найти, какая страница(с каким курсором) содержит объект с данным индексом.
        /// Применение: при поиске по буквам
        /// </summary>
        /// <param name="selectedIndex"></param>
        /// <returns>Индекс записи в "сдвигаемом" диапозоне</returns>
        public int MoveToPageContaing(int selectedIndex)
        {
            // Rounds down to the page start: index 23 with PageSize 10 gives cursor 20 and returns
            // 3, the record's position within that page.
            int groupIndex = selectedIndex / PageSize;
            SetCursor(groupIndex * PageSize);
            return selectedIndex % PageSize;
        }

    }
    #endregion
}
