/*
 * Part of a generic master-detail grid control that handles selecting a document, the filter with
 * page navigation above the grid, and the detail tabs below it. SetupPage registers menus and
 * detail views. On the first updateFilterPaging call, attachFilterAndDetails places the filter and
 * builds one tab per visible detail, and from then on selecting a row pushes the selected document
 * to those details. Filter buttons set _pagingDirection and reload the list, and
 * updateFilterPaging hands that direction to the filter with the row count, then resets it to
 * None.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions.MasterDetail;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Model;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Misc;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Menu;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.UI.MasterDetail.Controls
{
    /// <summary>
    /// Фильтр с листанием страниц над списком, панели деталей под ним, выделение документа
    /// </summary>
    public abstract partial class MasterDetailGridControlBase<TDocument, TViewModel>
    {
        /// <summary>
        /// Bitmaps converted from icons, keyed by Icon instance, so each icon is converted only
        /// once across repaints.
        /// </summary>
        private readonly Dictionary<Icon, Image> _iconImages = new Dictionary<Icon, Image>();
        /// <summary>
        /// Guards attachFilterAndDetails so it runs only once.
        /// </summary>
        private bool _viewAttached;
        /// <summary>
        /// Starts at ToFirstPage so the first load shows page one; after each use it is reset to
        /// None, which keeps the current page.
        /// </summary>
        private PagingDirection _pagingDirection = PagingDirection.ToFirstPage;

        /// <summary>
        /// Страница главного окна: панель инструментов и контекстное меню из XML-описаний меню, панели деталей
        /// </summary>
        public void SetupPage(string toolbarMenu, string contextMenu, params IDetailView[] details)
        {
            AddMenuActionsToToolbar(toolbarMenu, null);
            AddMenuActionsToContextMenu(contextMenu);
            // Details must be registered before the first updateFilterPaging call, because tabs
            // are built from DetailsList only once.
            foreach (IDetailView detail in details)
            {
                DetailsList.Add(detail);
            }
        }

        /// <summary>
        /// Выделить документ в списке. Документа нет на странице - выделяется первая строка
        /// </summary>
        /// <returns>Документ найден и выделен</returns>
        public virtual bool SetSelectedObject(DocumentObjectBase document)
        {
            DataGridViewRow found = null;
            foreach (DataGridViewRow row in dataGridView.Rows)
            {
                var rowView = row.DataBoundItem as DataRowView;
                // Rows are matched on the int ObjectID column of the bound DataRowView. A null
                // document matches nothing, so the first row is used.
                if (document != null && rowView != null && (int)rowView.Row["ObjectID"] == document.Id)
                {
                    found = row;
                    break;
                }
            }
            DataGridViewRow target = found ?? (dataGridView.Rows.Count > 0 ? dataGridView.Rows[0] : null);
            // An empty grid also takes this branch, so the handlers still run when there is no row
            // to select.
            if (target == null || target.Selected)
            {
                // Выделение не меняется - событие выделения вызывается само
                OnSelectedRowChanged(GetSelectionChangedEventArgs());
            }
            else
            {
                // The current cell goes to the first visible column because a hidden cell cannot
                // become current. This also moves the grid's current row to the target, and a grid
                // with no visible column skips the step.
                DataGridViewColumn column = dataGridView.Columns.GetFirstColumn(DataGridViewElementStates.Visible);
                if (column != null)
                {
                    dataGridView.CurrentCell = target.Cells[column.Index];
                }
                // Clearing first leaves the target as the only selected row.
                dataGridView.ClearSelection();
                target.Selected = true;
            }
            // True only when the document itself was found, not when the first row was used
            // instead.
            return found != null;
        }

        bool IMasterDetailView.SetSelectedObject(IDocumentObject document)
        {
            // Documents that are not a DocumentObjectBase arrive as null and therefore select the
            // first row.
            return SetSelectedObject(document as DocumentObjectBase);
        }

        /// <summary>
        /// Перед загрузкой строк: размещает фильтр и панели деталей (один раз) и пересчитывает страницы фильтра
        /// </summary>
        private void updateFilterPaging()
        {
            if (!_viewAttached)
            {
                _viewAttached = true;
                attachFilterAndDetails();
            }
            var filter = Filter as BaseFilter;
            if (filter == null)
            {
                return;
            }
            // The count drives the page-end check below. For example, page 3 with 50 rows per page
            // starts at row 100; if only 80 rows match, (3 - 1) * 50 = 100 >= 80 and the filter is
            // sent to the first page. The check applies only when no navigation was requested.
            int count = TableRowsCount;
            // Страница за концом списка (фильтр сузил список) - переход на первую
            if (_pagingDirection == PagingDirection.None && (filter.CurrentPage - 1) * filter.MaxRows >= count)
            {
                _pagingDirection = PagingDirection.ToFirstPage;
            }
            filter.UpdatePaging(_pagingDirection, count);
            // Reset so later reloads stay on the current page unless a filter button sets a new
            // direction.
            _pagingDirection = PagingDirection.None;
        }

        private void attachFilterAndDetails()
        {
            // Колонки иконок (ValuesAreIcons) Mono рисует только по картинке: иконка показывается картинкой
            dataGridView.CellFormatting += (sender, e) =>
            {
                var icon = e.Value as Icon;
                if (icon != null)
                {
                    Image image;
                    if (!_iconImages.TryGetValue(icon, out image))
                    {
                        image = icon.ToBitmap();
                        _iconImages.Add(icon, image);
                    }
                    e.Value = image;
                    e.FormattingApplied = true;
                }
            };
            var filter = Filter as BaseFilter;
            if (filter != null)
            {
                filter.Dock = DockStyle.Top;
                // The filter is added to this control only while it has no parent.
                if (filter.Parent == null)
                {
                    Controls.Add(filter);
                }
                filter.PaginationChangedAndRefresh += onFilterPaginationChangedAndRefresh;
            }

            // Details whose IsVisible is false get no tab and, in the selection handler below, no
            // document.
            var tabs = new TabControl { Dock = DockStyle.Bottom, Height = 220 };
            foreach (IDetailView detail in DetailsList)
            {
                if (!detail.IsVisible)
                {
                    continue;
                }
                var tab = new TabPage(detail.DetailName);
                detail.DetailViewControl.Dock = DockStyle.Fill;
                tab.Controls.Add(detail.DetailViewControl);
                var toolbar = new ToolStrip { Dock = DockStyle.Top, GripStyle = ToolStripGripStyle.Hidden };
                foreach (IApplicationAction action in detail.ToolbarActions)
                {
                    // Null actions are skipped, and the toolbar is added to the tab only if it got
                    // at least one button.
                    if (action != null)
                    {
                        var button = new ToolStripButton { DisplayStyle = ToolStripItemDisplayStyle.ImageAndText };
                        BaseMenuItem.Bind(button, action);
                        toolbar.Items.Add(button);
                    }
                }
                if (toolbar.Items.Count > 0)
                {
                    tab.Controls.Add(toolbar);
                }
                tabs.TabPages.Add(tab);
            }
            // With no visible details, the unused tab control is disposed, and neither the
            // splitter nor the selection handler is added.
            if (tabs.TabPages.Count == 0)
            {
                tabs.Dispose();
                return;
            }
            Controls.Add(new Splitter { Dock = DockStyle.Bottom });
            Controls.Add(tabs);
            // Each row selection passes SelectedDocument to every visible detail.
            SelectedRowChanged += (sender, e) =>
            {
                DocumentObjectBase document = SelectedDocument;
                foreach (IDetailView detail in DetailsList)
                {
                    if (detail.IsVisible)
                    {
                        detail.Document = document;
                    }
                }
            };
        }

        private void onFilterPaginationChangedAndRefresh(object sender, EventArgs e)
        {
            // The event args are cast to BaseFilterEventArgs. ClearFilter also empties the fields,
            // and both refresh and first-page restart at page one.
            switch (((BaseFilterEventArgs)e).Action)
            {
                case FilterAction.ClearFilter:
                    ((BaseFilter)Filter).ClearFilter();
                    _pagingDirection = PagingDirection.ToFirstPage;
                    break;
                case FilterAction.RefreshFilter:
                case FilterAction.GoToFirstPage:
                    _pagingDirection = PagingDirection.ToFirstPage;
                    break;
                case FilterAction.GoToLastPage:
                    _pagingDirection = PagingDirection.ToLastPage;
                    break;
                case FilterAction.GoToNextPage:
                    _pagingDirection = PagingDirection.ToNextPage;
                    break;
                case FilterAction.GoToPreviousPage:
                    _pagingDirection = PagingDirection.ToPreviousPage;
                    break;
            }
            // Any other action keeps the current direction but still reloads the list.
            RefreshCollectionView();
        }
    }
}
