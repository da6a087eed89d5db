/*
 * Pages a filtered list for display: ApplyFilter narrows the rows, CurrentPageIndex and the Move
 * methods choose a page, and GetCurrentPageData returns that page's items.
 */
using System.Collections.Generic;

namespace  Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Data
{
    public interface IDataSource<TObject> where TObject : class
    {
        bool NextPageAvailable { get; set; }
        
        bool PrevPageAvailable { get; set; }
        
        int CurrentPageIndex { get; set; }

        int TotalRowsCount { get; }
        
        int RowsPerPage { get; }

        void ApplyFilter(string filterText);

        List<DataItem<TObject>> GetCurrentPageData();

        void MoveToPrevPage();

        void MoveToNextPage();

        int MoveToPageContaing(int selectedIndex);
    }
}
