using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using NHibernate;
using NHibernate.Criterion;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Data;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Model;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Configuration;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Helpers;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Menu;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.UI.MasterDetail.Controls
{
    /// <summary>
    /// Grid with Master-Detail interface support.
    /// </summary>
    /// <typeparam name="TDocument">Type of Document model.</typeparam>
    /// <typeparam name="TViewModel">Type of viewModel, mustn't be like DocumentViewModel, just virtual model for View.</typeparam>
    public abstract partial class MasterDetailGridControlBase<TDocument, TViewModel> : UserControl,
                                                                                       IMasterDetailView
        where TDocument : DocumentObjectBase
        where TViewModel : DomainObject
    {

        private Dictionary<string, bool> _sortingOrders;
        protected readonly DataTable _table = new DataTable("documents");
        private readonly CheckBoxDataGridHeaderCell _customHeader = new CheckBoxDataGridHeaderCell();

        protected readonly IDictionary<int, TViewModel> _objects =
            new Dictionary<int, TViewModel>();

        private List<int> _selectedIds = new List<int>();
        
        // Last edited entity, uses for navigation save
        public DocumentObjectBase LastEditEntity { get; set; }
        public virtual void DataGridView_KeyUp(object sender, KeyEventArgs e)
        {
            // Shift+F5 moves the selection back to the last edited document.
            if (e.Shift && e.KeyCode==Keys.F5 && LastEditEntity!=null)
            {
                SetSelectedObject(LastEditEntity);
            }
        }
        /// <summary>
        /// Create GridControl.
        /// </summary>
        protected MasterDetailGridControlBase()
        {
            InitializeComponent();
            ToolbarActions = new Dictionary<string, IApplicationAction>();
            MenuActions = new Dictionary<string, MenuItemDescription>();
            DetailsList = new List<IDetailView>();
            Context = Database.Instance.CreateContext();
        }

        /// <summary>
        /// Get DataGridView sort operation, if column isn't sorted.
        /// </summary>
        /// <returns></returns>
        protected abstract Dictionary<string, bool> GetSortExpression();

        protected IEnumerable<IApplicationAction> GetMenuActions(string menuName)
        {
            var menu = MenuXml.ReadMenuStructure(menuName);
            foreach (var menuItem in menu.Items)
            {
                IApplicationAction action = ActionsManager.Instance[menuItem.Action];
                yield return action;
            }
        }


        protected IEnumerable<MenuXmlItem> GetMenuItems(string menuName)
        {
            foreach (var menuItem in MenuXml.ReadMenuStructure(menuName).Items)
            {
                yield return menuItem;
            }
        }

        /// <summary>
        /// Fill toolbar.
        /// </summary>
        protected void AddMenuActionsToToolbar(string menuName, string defaultActionName)
        {
            foreach (IApplicationAction action in GetMenuActions(menuName))
            {
                // Dictionary.Add throws if the menu lists the same action name twice.
                ToolbarActions.Add(action.ActionAttribute.Name, action);
                if (action.ActionAttribute.Name == defaultActionName)
                {
                    DefaultAction = action;
                }
            }
        }

        protected void AddMenuActionsToContextMenu(string menuName)
        {
            foreach (var item in GetMenuItems(menuName))
            {
                addMenuActionToOperations(ActionsManager.Instance[item.Action]);
                if (item.SeparatorAfter)
                {
                    addMenuSeparatorToOperations();
                }
            }
        }

        /// <summary>
        /// What column mode must be for TextBox columns (for ControlDocuments is Fill, for other autosize with cells)
        /// </summary>
        protected virtual DataGridViewAutoSizeColumnMode TextBoxColumnsAutoSizeMode
        {
            get { return DataGridViewAutoSizeColumnMode.NotSet; }
        }

        /// <summary>
        /// Return list of all values for parent control document for children tables filling
        /// </summary>
        public IList<DomainObject> AllDocuments
        {
            get
            {
                ICriteria criteria = getObjectTypeCriteria();
                criteria = getResultListCriteria(criteria);
                if (Filter != null)
                {
                    criteria = Filter.FillCriteriaWithFilters(criteria);
                    // Sorting is added only with a filter, matching the page query in LoadData.
                    foreach (KeyValuePair<string, bool> pair in SortingOrders)
                    {
                        criteria = getSortListCriteria(criteria, pair);
                    }
                }

                return criteria.List<DomainObject>();
            }
        }


        /// <summary>
        /// Количество документов.
        /// </summary>
        public int TableRowsCount
        {
            get
            {
                ICriteria criteria = getObjectTypeCriteria();
                if (Filter != null)
                {
                    criteria = Filter.FillCriteriaWithFilters(criteria);
                }
                criteria = getResultListCriteria(criteria);
                // Counts ids with the same filter and result criteria as the page query, without
                // loading rows.
                return criteria.SetProjection(Projections.Count(Projections.Id())).UniqueResult<int>();
            }
        }

        public Dictionary<string, bool> SortingOrders
        {
            // Built once from GetSortExpression on first use. Header clicks replace or change it
            // later.
            get { return _sortingOrders = _sortingOrders ?? GetSortExpression(); }
            private set { _sortingOrders = value; }
        }

        /// <summary>
        /// Set grid columns and set binding source.
        /// </summary>
        protected void setupDataGridView()
        {
            dataGridView.AutoGenerateColumns = false;

            if (! gridRequiresCheckBoxSelect())
            {
                IsSelectedColumn.ReadOnly = true;
                IsSelectedColumn.Visible = false;
            }
            else
            {
                // Column 0 is the designer's IsSelectedColumn. It gets the custom header so the
                // header can show and toggle "select all".
                dataGridView.Columns[0].HeaderCell = _customHeader;
                dataGridView.Columns[0].HeaderCell.ToolTipText = "Выделить все/снять выделение";
            }

            IDictionary<string, bool> additionalMap = AdditionalFieldCodeToIsColumnReadOnlyMap;
            DataColumn[] columns = getDataColumns();

            for (int i = 0; i < columns.Length; i++)
            {
                                
                DataGridViewColumn column;
                // Icon columns render as images with a fixed minimum width. Every other type
                // becomes a text column with programmatic sorting.
                if (columns[i].DataType == typeof (Icon))
                {
                    column = new DataGridViewImageColumn(true)
                                 {
                                     Width = 20,
                                     MinimumWidth = 20,
                                     AutoSizeMode = DataGridViewAutoSizeColumnMode.DisplayedCells
                                 };
                }
                else
                {
                    column = new DataGridViewTextBoxColumn
                                 {
                                     AutoSizeMode = TextBoxColumnsAutoSizeMode,
                                     SortMode = DataGridViewColumnSortMode.Programmatic
                                 };

                }
                column.Name = columns[i].ColumnName;
                column.HeaderText = columns[i].Caption;
                column.DataPropertyName = columns[i].ColumnName;
                column.ReadOnly = ColumnsReadOnlyDefaultValue;

                // Columns listed in the additional map are added only in TogsSpec mode. There,
                // their read-only state comes from the map instead of ColumnsReadOnlyDefaultValue.
                if (additionalMap != null && additionalMap.ContainsKey(column.Name))
                {
                    //Скрытие необязательных для заполнения столбцов для уменьшения количества заполняемых полей.
                    //У стандартного загрузчика отчетов не должно быть этих скрытых полей.
                    if (OfflineConfiguration.Default.Mode!= OfflineApplicationMode.TogsSpec)
                        continue;
                        column.ReadOnly = additionalMap[column.Name];
                }

                dataGridView.Columns.Add(column);
            }

            // ObjectID and IsSelected are added ahead of the data columns. The row arrays built in
            // reloadGrid depend on this order.
            _table.Columns.Add(new DataColumn("ObjectID", typeof(int)));
            _table.Columns.Add(new DataColumn("IsSelected", typeof(bool)));
            _table.Columns.AddRange(columns);
            components.Add(_table);
            bindingSource.DataSource = _table;
            // Double-click runs the default action, if one is set and allowed.
            dataGridView.CellDoubleClick += onDataGridViewCellDoubleClick;
        }

        private void onDataGridViewCellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            //Check, that user don't click on column header.
            if (e.RowIndex < 0)
            {
                return;
            }

            if (DefaultAction == null || ! DefaultAction.CanDo)
            {
                return;
            }
            DefaultAction.Do();
        }

        /// <summary>
        /// Add an option to the context menu.
        /// </summary>
        /// <param name="action">Action.</param>
        protected void addMenuActionToOperations(IApplicationAction action)
        {
            dataGridToolstrip.Items.Add(new BaseMenuItem(action));
        }

        protected void addMenuSeparatorToOperations()
        {
            dataGridToolstrip.Items.Add(new ToolStripSeparator());
        }

        /// <summary>
        /// Property returns the buffer in the same context menu DataGridView.
        /// </summary>
        protected ContextMenuStrip dataGridToolstrip
        {
            get { return contextMenuStrip; }
        }

        /// <summary>
        /// Default ReadOnly value of the grid columns.
        /// </summary>
        protected virtual bool ColumnsReadOnlyDefaultValue
        {
            get { return true; }
        }


        /// <summary>
        /// Additional map for changing works of grid. Currently uses only for circulation collection information for circulation type. 
        /// </summary>
        protected virtual IDictionary<string, bool> AdditionalFieldCodeToIsColumnReadOnlyMap
        {
            get { return null; }
        }

        /// <summary>
        /// Returns Ids of all records satisfying a Filters.
        /// Uses for "ALL" pages in grid.
        /// </summary>
        /// <returns></returns>
        private IList<int> LoadIds()
        {
            ICriteria criteria = getObjectTypeCriteria();

            if (Filter != null)
            {
                criteria = Filter.FillCriteriaWithFilters(criteria);
            }

            criteria = getResultListCriteria(criteria);
            // Returns ids for all pages, ignoring paging and order. Selection and the "check all"
            // logic rely on this.
            return criteria.SetProjection(Projections.Id()).List<int>();
        }

        protected abstract DataColumn[] getDataColumns();

        private IEnumerable<TViewModel> LoadData()
        {
            ICriteria criteria = getObjectTypeCriteria();
            criteria = getResultListCriteria(criteria);
            try
            {
                if (Filter != null)
                {
                    criteria = Filter.FillCriteriaWithFilters(criteria);
                    // Pages are 1-based. Page 2 with MaxRows 25 skips 25 rows and takes the next
                    // 25.
                    criteria = criteria.SetFirstResult((Filter.CurrentPage - 1)*Filter.MaxRows);
                    criteria = criteria.SetMaxResults(Filter.MaxRows);

                    // Sorting is applied only when a filter exists. Without one, rows come back in
                    // the database's order.
                    foreach (KeyValuePair<string, bool> pair in SortingOrders)
                    {
                        criteria = getSortListCriteria(criteria, pair);
                    }
                }
                return criteria.List<TViewModel>();
            }
            catch (Exception ex)
            {
                // Gathers each distinct word that follows "from" in the error text, so the message
                // can list the tables involved.
                string[] incoming = ex.Message.Split(' ');
                string tables = "";
                for (int i = 0; i < incoming.Length; ++i)
                {
                    if (incoming[i].ToLower() == "from" && i + 1 < incoming.Length && !tables.Contains(incoming[i + 1]))
                    { tables += " " + incoming[i + 1]; }
                }
                UserNotifications.ShowErrorMessage(
                    "Произошла ошибка при обращении к базе данных. " +
                    string.Format("\nПричина: {0}", (ex.InnerException ?? ex).Message) +
                    string.Format("\nПроверьте содержание таблиц {0} на предмет устранения причины ошибки", tables)
                    , "Ошибка базы данных", ex);
                // Null tells reloadGrid that loading failed.
                return null;
            }
        }

        /// <summary>
        /// Handles the RowPostPaint event of the DataGrid control. Writes down the row number (including pagination).
        /// </summary>
        private void DataGridViewRowPostPaint(object sender, DataGridViewRowPostPaintEventArgs e)
        {
            
            // Row number across pages. For example, page 3 with MaxRows 50 gives row index 0 the
            // number (3-1)*50+0+1 = 101. Filter must be set before the grid paints any row.
            string rowNumber = ((Filter.CurrentPage - 1) * Filter.MaxRows + e.RowIndex + 1).ToString();
            // Left-pads with zeros to the digit count of the visible row count. With 120 rows, "7"
            // becomes "007", so the numbers line up.
            while (rowNumber.Length < dataGridView.RowCount.ToString().Length)
            {
                rowNumber = "0" + rowNumber;
            }

            SizeF size = e.Graphics.MeasureString(rowNumber, this.Font);
            // The header column only ever grows, so it doesn't shrink back and forth as rows with
            // shorter numbers are painted. The 20 px includes the 15 px left offset used when
            // drawing.
            if (dataGridView.RowHeadersWidth < (int)(size.Width + 20))
            {
                dataGridView.RowHeadersWidth = (int)(size.Width + 20);
            }
            e.Graphics.DrawString(rowNumber, dataGridView.Font, SystemBrushes.ControlText, e.RowBounds.Location.X+15, e.RowBounds.Location.Y + ((e.RowBounds.Height - size.Height) / 2));
        }

        /// <summary>
        /// Refresh DataGridView.
        /// </summary>
        private void reloadGrid()
        {
            // While binding is suspended, OnDataGridViewSelectionChanged returns early, so linked
            // panels get no selection events for the half-built table.
            bindingSource.SuspendBinding();
            _table.Rows.Clear();
            // Null means the load failed and the error was already shown. The table then stays
            // cleared.
            IEnumerable<TViewModel> documents = LoadData();

            //может быть null в случае ошибки в таходе к БД
            if (documents == null)
                return;

            //убираем неактуальные id
            var ids = LoadIds();
            // Keeps only ticked ids that still match the current filter, so CheckedItems never
            // returns documents that have dropped out of the list.
            List<int> newIds = new List<int>();
            foreach (var selectedId in _selectedIds)
            {
                if (ids.Contains(selectedId))
                {
                    newIds.Add(selectedId);
                }
            }
            _selectedIds = newIds;
            
            
            // The header checkbox is ticked only when every id matched by the filter, on all
            // pages, is selected. An empty result never counts as "all selected".
            if (_selectedIds.Count == LoadIds().Count && _selectedIds.Count > 0)
            {
                _customHeader.CheckAll = true;
            }
            else
            {
                _customHeader.CheckAll = false;
            }
            _objects.Clear();
            foreach (TViewModel document in documents)
            {
                // Dictionary.Add throws if the query returns the same Id twice.
                _objects.Add(document.Id, document);
                object[] values = getDocumentColumnValues(document);
                // Row layout must match the table columns added in setupDataGridView: ObjectID
                // first, IsSelected second, then the values in getDataColumns order.
                // getDocumentColumnValues must return one value per data column.
                object[] newValues = new object[values.Length + 2];
                newValues[0] = document.Id;
                newValues[1] = _selectedIds.Contains(document.Id);
                values.CopyTo(newValues, 2);
                _table.Rows.Add(newValues);
            }
            bindingSource.ResumeBinding();
        } 

        /// <summary>
        /// Return array of DataGridView row cell values.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <returns></returns>
        protected abstract object[] getDocumentColumnValues(TViewModel document);

        /// <summary>
        /// Check, that DataGridView row must be check box.
        /// </summary>
        /// <returns></returns>
        protected abstract bool gridRequiresCheckBoxSelect();

        #region IMasterDetailView Members

        public Control MasterControl
        {
            get { return this; }
        }

        protected IList<IDetailView> DetailsList { get; set; }

        public IFilter Filter { get; protected set; }

        public IEnumerable<IDetailView> Details
        {
            get { return DetailsList; }
        }

        public IDictionary<string, IApplicationAction> ToolbarActions { get; protected set; }

        public IDictionary<string, MenuItemDescription> MenuActions { get; protected set; }

        public event EventHandler<MasterDetailSelectionChangedEventArgs> SelectedRowChanged;

        public event EventHandler<MasterDetailSelectionChangedEventArgs> CheckedItemsChanged;

        /// <summary>
        /// Refresh view
        /// </summary>
        public void RefreshCollectionView()
        {
            // Re-runs itself on the UI thread when called from another thread, because the grid
            // and table may only be touched there.
            if (InvokeRequired)
            {
                MethodInvoker method = RefreshCollectionView;
                Invoke(method);
            }
            else
            {
                // Each refresh opens a new context, so documents are read fresh. SelectedDocument
                // and CheckedItems load through whichever context is current.
                if (Context != null)
                    Context.Dispose();
                
                Context = Database.Instance.CreateContext();

                // Taken before reloadGrid clears the rows, so the same document can be selected
                // again afterwards.
                DocumentObjectBase selectedDocument = SelectedDocument;
                updateFilterPaging();
                reloadGrid();
                OnCheckedItemsChanged(GetSelectionChangedEventArgs());
                SetSelectedObject(selectedDocument);
            }
        }

        /// <summary>
        /// Access to documents.
        /// </summary>
        public virtual IEnumerable<DomainObject> Documents
        {
            get
            {
                var result = new List<DomainObject>();
                foreach (TViewModel obj in _objects.Values)
                {
                    result.Add(obj);
                }
                return result;
            }
        }

        /// <summary>
        /// Get selected element  from DataGridView. If row isn't selected - return null. 
        /// </summary>
        public virtual DocumentObjectBase SelectedDocument
        {
            get
            {
                if (dataGridView.SelectedRows.Count == 0)
                {
                    return null;
                }
                var rowView = dataGridView.SelectedRows[0].DataBoundItem as DataRowView;
                if (rowView == null)
                {
                    return null;
                }
                // Session.Get returns null when no document with this id exists any more.
                return Context.Session.Get<TDocument>((int)rowView.Row["ObjectID"]);

            }
        }

        public IList<DocumentObjectBase> CheckedItems
        {
            get
            {
                var result = new List<DocumentObjectBase>();
                foreach (int id in _selectedIds)
                {
                    // Session.Load may return a proxy without querying. A missing row surfaces
                    // only when the proxy is used.
                    TDocument document = Context.Session.Load<TDocument>(id);
                    result.Add(document);
                }
                return result;
            }
        }

        public OfflineDbSessionContext Context { get; private set; }

        /// <summary>
        /// Проверяет можно ли скрыть данную панель в зависимости от наличия/статуса документов. 
        /// </summary>
        /// <returns></returns>
        public virtual bool CheckCanBeHidden()
        {
            return true;
        }

        #endregion

        /// <summary>
        /// Set CheckBox read-only. Uses for DocumentPreparation in Published status.
        /// </summary>
        protected void SetGridCheckBoxSelectReadOnly()
        {
            // Makes only the checkbox column read-only. Other columns keep their own setting.
            IsSelectedColumn.ReadOnly = true;
        }

        /// <summary>
        /// Return ICriteria that return necessary columns.
        /// </summary>
        /// <param name="root"></param>
        /// <returns></returns>
        protected virtual ICriteria getResultListCriteria(ICriteria root)
        {
            return root;
        }

        protected virtual ICriteria getSortListCriteria(ICriteria root, KeyValuePair<string, bool> order)
        {

                // True means ascending, false descending.
                if (order.Value)
                    root = root.AddOrder(Order.Asc(order.Key));
                else root = root.AddOrder(Order.Desc(order.Key));
            
            return root;
        }

        /// <summary>
        /// Get criteria of root type.
        /// </summary>
        /// <returns>ICriteria</returns>
        protected virtual ICriteria getObjectTypeCriteria()
        {

            return Context.Session.CreateCriteria(typeof(TDocument));
        }

        /// <summary>
        /// Action, that invokes after double click on DataGridView row.
        /// </summary>
        protected IApplicationAction DefaultAction { get; set; }

        /// <summary>
        /// Raecting on changing selection row.
        /// </summary>
        /// <param name="args">See<see cref="MasterDetailSelectionChangedEventArgs"/>.</param>
        protected void OnSelectedRowChanged(MasterDetailSelectionChangedEventArgs args)
        {
            // Exceptions from selection handlers are swallowed, so one failing panel can't break
            // selection in the grid.
            try
            {
                EventHandler<MasterDetailSelectionChangedEventArgs> handler = SelectedRowChanged;
                if (handler != null)
                {
                    handler(this, args);
                }
            }
            catch (Exception)
            { 
            }
        }

        /// <summary>
        /// Raecting on checkbox value changed.
        /// </summary>
        /// <param name="args">See<see cref="MasterDetailSelectionChangedEventArgs"/>.</param>
        protected void OnCheckedItemsChanged(MasterDetailSelectionChangedEventArgs args)
        {
            EventHandler<MasterDetailSelectionChangedEventArgs> handler = CheckedItemsChanged;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        /// <summary>
        /// Validating on selection object in DataGridView.
        /// </summary>
        /// <param name="sender">Object, that sent event.</param>
        /// <param name="e">Event arguments.</param>
        protected void OnDataGridViewSelectionChanged(object sender, EventArgs e)
        {
            // Ignores selection changes raised while reloadGrid has binding suspended.
            if (bindingSource.IsBindingSuspended)
            {
                return;
            }
            OnSelectedRowChanged(GetSelectionChangedEventArgs()); 
        }

        /// <summary>
        /// Change CheckAll Button value, if row changes at least.
        /// </summary>
        /// <param name="rowIndex">Index of row, that had been changed.</param>
        private void CheckCustomHeaderAndUpdateSelectedItems(int rowIndex)
        {
            DataRow row = _table.Rows[rowIndex];
            if ((bool)row["IsSelected"])
            {
                _selectedIds.Add((int) row["ObjectId"]);
                // Ticking the last unticked id across all pages turns the header on. The header
                // repaints itself; the grid is not reloaded while the click is being handled.
                if (!_customHeader.CheckAll && _selectedIds.Count == LoadIds().Count)
                {
                    _customHeader.CheckAll = !_customHeader.CheckAll;
                }
            }
            else
            {
                _selectedIds.Remove((int)row["ObjectId"]);
                // Any untick clears the header checkbox, so it never shows "all" while some id is
                // unticked.
                if (_customHeader.CheckAll)
                {
                    _customHeader.CheckAll = !_customHeader.CheckAll;
                }
            }
        }

        /// <summary>
        /// Bind to changes status in DataGridView.
        /// </summary>
        /// <param name="sender">Object, which caused the event.</param>
        /// <param name="e">Data about the event.</param>
        private void OnDataGridViewCellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            //Check, that user don't click on column header.
            if (e.RowIndex < 0)
            {
                return;
            }

            CheckCustomHeaderAndUpdateSelectedItems(e.RowIndex);
            OnCheckedItemsChanged(GetSelectionChangedEventArgs());
        }

        /// <summary>
        /// Check box, if row is selected.
        /// </summary>
        /// <returns></returns>
        protected MasterDetailSelectionChangedEventArgs GetSelectionChangedEventArgs()
        {
            // Looks only at rows on the current page. Ticked ids on other pages don't set the
            // flag.
            bool hasCheckedElements = false;
            foreach (DataRow row in _table.Rows)
            {
                if ((bool) row["IsSelected"])
                {
                    hasCheckedElements = true;
                    break;
                }
            }
            return new MasterDetailSelectionChangedEventArgs(typeof (TDocument), hasCheckedElements);
        }

        /// <summary>
        /// Fast commit check box immediatly as it really must be to do.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void onDataGridViewCurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            // Commits the checkbox as soon as it is clicked, so CellValueChanged fires at once
            // rather than when the cell loses focus (Mono raises no such event for the checkbox:
            // onDataGridViewCellContentClick commits it there).
            dataGridView.CommitEdit(DataGridViewDataErrorContexts.Commit);
        }

        /// <summary>
        /// Отметка флажка строки фиксируется сразу по щелчку (Mono не поднимает для флажка CurrentCellDirtyStateChanged):
        /// выделение следует за каждой отметкой
        /// </summary>
        private void onDataGridViewCellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.ColumnIndex == 0)
            {
                dataGridView.EndEdit();
            }
        }

        /// <summary>
        /// Handles the MouseDown event of the dataGridView control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Forms.MouseEventArgs"/> instance containing the event data.</param>
        private void dataGridView_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                // A right click first selects the row under the cursor, so context menu actions
                // work on that row. A click outside any row clears the selection.
                var hti = dataGridView.HitTest(e.X, e.Y);
                if (hti.RowIndex >= 0)
                {
                    dataGridView.Rows[hti.RowIndex].Selected = true;
                }
                else
                {
                    dataGridView.ClearSelection();
                }
            }
        }

        private void dataGridView_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.ColumnIndex == 0 && gridRequiresCheckBoxSelect())
            {
                // Commits any pending checkbox edit before the column values are overwritten.
                dataGridView.EndEdit();
                // A left click on the header box toggles it; every visible row then takes its state.
                if (e.Button == MouseButtons.Left)
                {
                    _customHeader.CheckAll = !_customHeader.CheckAll;
                }
                // Unhooked while every row is rewritten. Otherwise each row change would run
                // CheckCustomHeaderAndUpdateSelectedItems, editing _selectedIds and the header
                // once per row.
                dataGridView.CellValueChanged -= OnDataGridViewCellValueChanged;
                for (int i = 0; i < dataGridView.Rows.Count; i++)
                {
                    // Every visible row takes the header checkbox's current state.
                    dataGridView.Rows[i].Cells[0].Value = _customHeader.CheckAll;    
                }
                
                if (_customHeader.CheckAll)
                {
                    _selectedIds=new List<int>();
                    // Selects every id matching the filter, including rows on other pages, not
                    // just the visible ones.
                    foreach (var id in LoadIds())
                    {
                        _selectedIds.Add(id);
                    }
                }
                else
                {
                    _selectedIds=new List<int>();
                }
                dataGridView.CellValueChanged += OnDataGridViewCellValueChanged;
                OnCheckedItemsChanged(GetSelectionChangedEventArgs());
                return;
            }
            // The checkbox column is handled above. Only text columns use Programmatic sort mode;
            // icon columns keep their default.
            if (dataGridView.Columns[e.ColumnIndex].SortMode != DataGridViewColumnSortMode.NotSortable)
            {
                
                string columnName = dataGridView.Columns[e.ColumnIndex].Name;
                // Clicking the column that is already the only sort key flips its direction. Any
                // other click replaces all sort keys with this column, ascending.
                if (SortingOrders.ContainsKey(columnName) && SortingOrders.Count == 1)
                {
                    SortingOrders[columnName] = !SortingOrders[columnName];
                }
                else
                {
                    SortingOrders = new Dictionary<string, bool>();
                    SortingOrders.Add(columnName, true);
                }

                RefreshCollectionView();
                // Set after the refresh, so the glyph shows the order just applied.
                dataGridView.Columns[e.ColumnIndex].HeaderCell.SortGlyphDirection = SortingOrders[columnName]
                    ? SortOrder.Ascending
                    : SortOrder.Descending;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

    }
}
