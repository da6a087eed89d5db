/*
 * Hosts a filter strip with paging buttons, a rows-per-page box and refresh and clear buttons.
 * Every button click goes through one handler, which maps the button to a FilterAction and raises
 * PaginationChangedAndRefresh. A click changes no page state in this control. Page state changes
 * only when the owner calls UpdatePaging, which recomputes the page count from a row total, moves
 * the current page, and then updates the label and which buttons are enabled.
 */
using System;
using System.Windows.Forms;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions.MasterDetail;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Misc;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.UI.MasterDetail.Controls
{

    public partial class BaseFilter : UserControl
    {
        public const int MinRowsPerPage = 00;
        public const int MaxRowsPerPage = 1000;

        /// <summary>
        /// One-based page number shown in the label; only UpdatePaging changes it.
        /// </summary>
        private int _currentPage;
        private int _tableRowCount;
        /// <summary>
        /// Number of pages needed to show _tableRowCount rows at MaxRows per page; UpdatePaging
        /// never leaves it below 1.
        /// </summary>
        private int _pageCounts;

        public BaseFilter()
        {
            InitializeComponent();
            goToFirstPageBtn.Click    += OnPaginationChangedAndRefresh;
            goToLastPageBtn.Click     += OnPaginationChangedAndRefresh;
            goToNextPageBtn.Click     += OnPaginationChangedAndRefresh;
            goToPreviousPageBtn.Click += OnPaginationChangedAndRefresh;
            refreshBtn.Click          += OnPaginationChangedAndRefresh;
            clearFilterBtn.Click      += OnPaginationChangedAndRefresh;
        }

        /// <summary>
        /// Buttons are told apart by reference, so sender must be one of the six buttons wired in
        /// the constructor; the clicked button, not this control, is passed on as the event sender.
        /// </summary>
        private void OnPaginationChangedAndRefresh(object sender, EventArgs e)
        {
            Button clickedButton = (Button) sender;

            BaseFilterEventArgs args = new BaseFilterEventArgs();

            if ( clickedButton == refreshBtn )          args.Action = FilterAction.RefreshFilter;
            else if ( clickedButton == clearFilterBtn ) args.Action = FilterAction.ClearFilter;
            else if ( clickedButton == goToFirstPageBtn ) args.Action = FilterAction.GoToFirstPage;
            else if ( clickedButton == goToLastPageBtn ) args.Action = FilterAction.GoToLastPage;
            else if ( clickedButton == goToNextPageBtn ) args.Action = FilterAction.GoToNextPage;
            else if ( clickedButton == goToPreviousPageBtn ) args.Action = FilterAction.GoToPreviousPage;


            if (PaginationChangedAndRefresh != null)
            {
                PaginationChangedAndRefresh (sender, args);
            }
        }

        /// <summary>
        /// Ceiling division: 450 rows at 200 per page give 450 / 200 = 2, plus one for the
        /// remainder of 50, so 3 pages. The NumericUpDown minimum of 10 keeps the divisor above
        /// zero.
        /// </summary>
        public void UpdatePaging(PagingDirection direction, int tableRowCount = 0)
        {
            _tableRowCount = tableRowCount;
            _pageCounts    = _tableRowCount / (int) _maxRowsCount.Value;

            if (_tableRowCount % (int) _maxRowsCount.Value > 0)
            {
                _pageCounts++;
            }

            // With no rows the count would be 0, so one empty page is shown instead.
            if (_pageCounts == 0)
            {
                _pageCounts = 1;
            }

            // Any other direction value leaves the current page unchanged.
            switch (direction)
            {
                case PagingDirection.ToFirstPage:
                    _currentPage = 1;
                    break;
                case PagingDirection.ToPreviousPage:
                    _currentPage -= 1;
                    break;
                case PagingDirection.ToNextPage:
                    _currentPage += 1;
                    break;
                case PagingDirection.ToLastPage:
                    _currentPage = _pageCounts;
                    break;
            }

            currentPageLabel.Text = $"Страница {CurrentPage} из {_pageCounts}";

            // The single-page case is tested first so that page 1 of 1 disables all four buttons,
            // instead of the next branch enabling next and last.
            if (CurrentPage == 1 && _pageCounts == 1)
            {
                goToFirstPageBtn.Enabled    = false;
                goToPreviousPageBtn.Enabled = false;
                goToNextPageBtn.Enabled     = false;
                goToLastPageBtn.Enabled     = false;
            }
            else if (CurrentPage <= 1)
            {
                goToFirstPageBtn.Enabled    = false;
                goToPreviousPageBtn.Enabled = false;
                goToNextPageBtn.Enabled     = true;
                goToLastPageBtn.Enabled     = true;
            }
            else if (CurrentPage == _pageCounts)
            {
                goToFirstPageBtn.Enabled    = true;
                goToPreviousPageBtn.Enabled = true;
                goToNextPageBtn.Enabled     = false;
                goToLastPageBtn.Enabled     = false;
            }
            else
            {
                goToFirstPageBtn.Enabled    = true;
                goToPreviousPageBtn.Enabled = true;
                goToNextPageBtn.Enabled     = true;
                goToLastPageBtn.Enabled     = true;
            }
        }

        public int MaxRows => (int) _maxRowsCount.Value;
        public int CurrentPage => _currentPage;

        public event EventHandler PaginationChangedAndRefresh;
    }

}
