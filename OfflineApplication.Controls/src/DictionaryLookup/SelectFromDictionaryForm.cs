/*
 * Implements a dialog, also usable as a drop-down sub-editor, for picking one TObject from a
 * paged, filterable IDataSource shown in a spreadsheet grid. Setting DataSource builds the
 * columns. The first Load or filter edit applies the filter lazily, and AfterReload then fills the
 * visible page, updates the total count and refits the columns. Column 0 holds a radio-style cell,
 * and each row's Tag holds its data object, so checking a row makes that object SelectedValue. OK,
 * Enter or a double-click raises ValueChanged and closes. GetValue and SetValue translate between
 * the selected object and the property named by SelectedDataMemder.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using FarPoint.Win;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Data;
using System.Reflection;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Controls.ReportEditor.DictionaryLookup
{
    public partial class SelectFromDictionaryForm<TObject> : Form, ISubEditor where TObject : class
    {

        #region --local variables--
        // выбранное значение 
        private object _selectedValue = null;
        // Источник данных для справочника
        private IDataSource<TObject> _dataSource;
        
        /// <summary>
        /// Separates the first Load, which loads data, from later Loads, which only reapply the
        /// current filter text.
        /// </summary>
        private bool _firstLoad = true;
        /// <summary>
        /// Becomes true once the filter has been applied to the data source; until then
        /// DisplayedObjectsCount reports 0 and filter edits trigger the initial load.
        /// </summary>
        private bool _dataReady = false;
        #endregion --local variables--

        #region --properties--
        /// <summary>
        /// Источник данных
        /// </summary>
        public IDataSource<TObject> DataSource
        {
            get { return _dataSource; }
            set
            {
                _dataSource = value;
                // Fills the {0} placeholder of the paging captions with the page size, so a
                // RowsPerPage of 50 shows 50 on both buttons.
                _nextPage.Text = string.Format(_nextPage.Text, _dataSource.RowsPerPage);
                _prevPage.Text = string.Format(_prevPage.Text, _dataSource.RowsPerPage);
                // Reapplies the filter to the new source only if data was already loaded;
                // otherwise loading waits for Load or the first filter edit.
                if (_dataReady)
                    ReloadGridData(true);
                // Rebuilds the columns and empties the rows, so the grid shows no rows again until
                // the next AfterReload.
                initGrid();
            }
        }

        /// <summary>
        /// Свойство объекта, по которому искать и выводить значение
        /// </summary>
        public string SelectedDataMemder { get; set; }

        /// <summary>
        /// Выбранный объект
        /// </summary>
        public object SelectedValue
        {
            get { return _selectedValue; }
            set { _selectedValue = value; }
        }

        /// <summary>
        /// Соответствие имен свойств объекта (ключ) и имен колонок в таблице.
        /// Если null, то отображается только одна колонка со строковым представлением объекта.
        /// </summary>
        public Dictionary<string, string> PropNames { get; set; }

        /// <summary>
        /// Текст, вводимый для фильтрации
        /// </summary>
        public string FilterText
        {
            get { return _filter.Text; }
            set { _filter.Text = value; }
        }

        /// <summary>
        /// Только при PropNames == null. Имя колонки - выводится в случае нескольких полей справочника с одинаковым значением - какое именно выбрать, например "Все регионы РФ".
        /// Если null, то колонки со специальным значением не накладывается.
        /// </summary>
        public string SingleColumnHeaderName
        {
            get;
            set;
        }

        #endregion --properties--

        #region --public methods--

        /// <summary>
        /// Получить найденное по фильру единственное значение (или null, если строк больше одной), заполнив выбранный объект и отфильтровав данные. Для авторасшифровки кодов справочника
        /// </summary>
        /// <param name="filterText">фильтр</param>
        /// <returns>возвращает цзначение, которое надо выводить вместо фильтра - текущие фильтр, если искать в справочнике можно по этому фильтру, объект SelectedValue, если SelectiredDataMember не заполнен (т.е. искать нужно именно по этое объекту) или найденное по SelectedDataMember свойство объекта, или null, если данных больше одной строки</returns>
        public object GetSingleResultByFilter(string filterText)
        {
            // Filters the whole source with the given text before inspecting the result.
            DataSource.ApplyFilter(filterText);
			
			// Whenever the source returns a page list at all, the filter text itself is returned
			// and the steps below are not reached.
			if (DataSource.GetCurrentPageData() != null)
				return filterText;

            // Assigning the text box raises filterTextChanged when the text differs, which
            // refilters and redraws the grid.
            _filter.Text = filterText;
            // Only an unambiguous match selects anything; zero or several matching rows give null
            // and leave SelectedValue unchanged.
            if (DataSource.TotalRowsCount != 1)
                return null;

            _selectedValue = DataSource.GetCurrentPageData()[0].DataObject;
            return GetValue();
        }


        /// <summary>
        /// Получить значение (если SelectedDataMemder заполнено - вызывает при этом рефлекшн) из значения SelectedValue.
        /// </summary>
        /// <returns>Вернет текущее выбранное значение</returns>
        public object GetValue()
        {
            // Returns null when nothing is selected. Returns the object itself when
            // SelectedDataMemder is empty or names no public property of TObject. Otherwise
            // returns that property's value read by reflection, for example the code of the
            // selected record.
            return SelectedValue == null ? null :
                (string.IsNullOrEmpty(SelectedDataMemder) == true)
                    ? SelectedValue
                    : typeof(TObject).GetProperty(SelectedDataMemder) == null
                        ? SelectedValue
                        : typeof(TObject).GetProperty(SelectedDataMemder).GetValue(SelectedValue, null);

        }

        /// <summary>
        /// Установить значение.
        /// </summary>
        public void SetValue(object value)
        {
		    // установка значения фильтра
			FilterText = value != null ? value.ToString() : string.Empty;
            if (string.IsNullOrEmpty(SelectedDataMemder))
            {
                // значения подставляются напрямую
                SelectedValue = value;
            }
            else
            {
                // With a data member set, the value is cast to string here, so callers pass the
                // member's text value; null or empty text leaves the selection unchanged.
                if (value == null || String.IsNullOrEmpty((string)value))
                    return;
                
                // Matching looks only at rows of the current page, after the FilterText assignment
                // above has refiltered the source.
                TObject obj = findPropertyByValue(value);
                if (obj != null)
                {
                    // Redraws the grid, which also re-marks any row whose object is still
                    // SelectedValue.
                    AfterReload();
					//если полученная при поиске по значению строка одна - проставление ее значения в таблицу, т.о. мы выбираем этот единственный вариант. Иначе - значение не будет проставлено в таблицу и пользователь может продолжить редактировать список для выбора и заново запустить поиск по значению для нужного результата.
					if (DataSource.TotalRowsCount <= 1)
					{
						// With at most one row in total, row 0 is necessarily the found object, so
						// it is marked directly.
						Row row = _valueSpread.ActiveSheet.Rows[0];
						_selectedValue = obj;
						// Value 0 is the index of the only radio item, which shows the row as
						// checked; -1 elsewhere unchecks it.
						_valueSpread.ActiveSheet.Cells[row.Index, 0].Value = 0;
						_valueSpread.ActiveSheet.SetActiveCell(row.Index, 0);
						_valueSpread.ActiveSheet.AddSelection(row.Index, 0, 1, _valueSpread.ActiveSheet.ColumnCount);
						_valueSpread.ShowActiveCell(VerticalPosition.Center, HorizontalPosition.Left);
					}
                }
                else
                {
                    // Clears the selection and lets a derived form react to a value that matched
                    // no object.
                    _selectedValue = null;
                    OnNoObjectFound(value);
                }
            }
        }

        #endregion --public methods--

        #region --constructors--

        /// <summary>
        /// Конструктор для использования в дизайнере
        /// </summary>
        public SelectFromDictionaryForm()
        {
            InitializeComponent();
            
            // установка начальных настроек грида
            var sheet = new SheetView
                            {
                                ColumnCount = 1,
                                FrozenColumnCount = 1,
                                ColumnHeaderRowCount = 1,
                                ColumnHeaderAutoText = HeaderAutoText.Blank,
                                RowCount = 0
                            };
            // Builds a single-item option cell whose editor value is the item index, giving 0 for
            // checked and -1 for unchecked; it serves as the row selector in column 0.
            var cellType = new MultiOptionCellType
                               {
                                   Orientation = RadioOrientation.Vertical, 
                                   Items = new [] { string.Empty }, 
                                   EditorValue = EditorValue.Index
                               };
            sheet.Columns[0].CellType = cellType;
            sheet.Columns[0].Locked = false;
            sheet.Columns[0].HorizontalAlignment = CellHorizontalAlignment.General;
            // Each change of a row's selector moves the selection to that row, handled by
            // selectFromDictionaryFormEditingStopped.
            cellType.EditorValueChanged += selectFromDictionaryFormEditingStopped;
            _valueSpread.Sheets.Add(sheet);
            _valueSpread.Focus();
        }
        #endregion --constructors--

        #region --private methods--

        /// <summary>
        /// Makes the radio column behave as single choice. The previously selected row is found by
        /// reference equality of its Tag and unchecked, then the active row is highlighted across
        /// all columns and its Tag becomes SelectedValue.
        /// </summary>
        private void selectFromDictionaryFormEditingStopped(object sender, EventArgs e)
        {
            foreach (Row row in _valueSpread.ActiveSheet.Rows)
            {
                if (row.Tag == _selectedValue)
                {
                    // предыдущее выделенное значение
                    _valueSpread.ActiveSheet.Cells[row.Index, 0].Value = -1;
                }
            }
            _valueSpread.ActiveSheet.AddSelection(_valueSpread.ActiveSheet.ActiveRow.Index, 0, 1, _valueSpread.ActiveSheet.ColumnCount);
            SelectedValue = _valueSpread.ActiveSheet.ActiveRow.Tag;
            // Ends editing so the checked value is committed to the cell and the hosted editor
            // closes.
            _valueSpread.StopCellEditing();
        }

        /// <summary>
        /// Инициализация грида. таблица набирается по свойствам объекта, если PropNames не null, и свойство выводится.
        /// Если PropNames==null, то выводится вся строка.
        /// </summary>
        private void initGrid()
        {
            // The sheet is hidden while columns change, and rows are dropped because their cells
            // would no longer match the new column layout.
            var sheet = _valueSpread.ActiveSheet;
            sheet.Visible = false;
            sheet.RowCount = 0;
            sheet.ColumnCount = 1;
            if (DataSource == null)
            {
                sheet.Visible = true;
                return;
            }
            Type type = typeof(TObject);
            var properties = new List<PropertyInfo>(); 
            PropertyInfo[] typeprops = type.GetProperties();
            // Columns follow the order of TObject's public properties, not the order of PropNames,
            // and headers come from the PropNames values. For example, PropNames {Code: "Код",
            // Name: "Имя"} on a type declaring Name before Code yields columns selector, Имя, Код.
            if (PropNames != null && PropNames.Count > 0)
            {
                foreach (var prop in typeprops)
                {
                    // игнорим индексируемые свойства и свойства, не указанные в PropNames
                    if ((prop.GetIndexParameters().Length == 0) && (PropNames.ContainsKey(prop.Name)))
                    {
                        sheet.ColumnCount++;
                        sheet.Columns[sheet.ColumnCount - 1].HorizontalAlignment = CellHorizontalAlignment.Left;
                        // Column indexes start at 1 after the selector column, matching how
                        // ShowCurrentPage writes FieldValues from index 1 onward.
                        sheet.ColumnHeader.Cells[0, sheet.ColumnCount - 1].Text = PropNames[prop.Name];
                        properties.Add(prop);
                    }
                }
            }
            else
            {
                // Without PropNames there is one data column beside the selector, and its header
                // is SingleColumnHeaderName, which may be null.
                sheet.ColumnCount++;
                sheet.ColumnHeader.Cells[0, 1].Text = SingleColumnHeaderName;
            }
            // вычисляем ширину колонок (красиво) и форматируем отображение
            foreach (Column col in sheet.Columns)
            {
                // Sets each column to its content width plus 10 pixels;
                // SelectFromDictionaryForm_ResizeEnd later stretches the last column.
                col.Width = col.GetPreferredWidth() + 10;
            }
            sheet.Visible = true;

            // отключаем обработку Escape в гриде
            InputMap inputManager = _valueSpread.GetInputMap(InputMapMode.WhenAncestorOfFocused);
            // Escape is removed from the grid's key map so the form's CancelButton still receives
            // it while the grid has focus.
            inputManager.Put(new Keystroke(Keys.Escape, Keys.None), SpreadActions.None);
        }

        /// <summary>
        /// Поиск объекта с кодом, указанным в value
        /// </summary>
        /// <param name="value">Значение, которое ищем</param>
        /// <returns></returns>
        private TObject findPropertyByValue(object value)
        {
            // Returns null when there is no value or no member to compare against.
            if (value == null || string.IsNullOrEmpty(SelectedDataMemder))
                return null;
            var prop = typeof(TObject).GetProperty(SelectedDataMemder);
            foreach (var item in DataSource.GetCurrentPageData())
            {
                // A null property value is compared as an empty string. Equals is type-sensitive,
                // so the string "5" does not match an int property holding 5.
                if ((prop.GetValue(item.DataObject, null) ?? string.Empty).Equals(value))
                    return item.DataObject;
            }
            return null;
        }

        /// <summary>
        /// Фильтр, по нему определяется набор данных,
        /// который выводится
        /// </summary>
        private void filterTextChanged(object sender, EventArgs e)
        {
            // The first filter edit performs the initial load, and later edits only reapply the
            // filter to the already loaded source.
            if (!_dataReady)
            { // ленивая загрузка
                ReloadGridData(false);
            }
            else
            {
                DataSource.ApplyFilter(_filter.Text);
            }
            FilterText = _filter.Text;
            // Redraws page one of the new result, the total and the column widths.
            AfterReload();
        }

        /// <summary>
        /// При закрытии формы снимается выделение
        /// </summary>
        private void selectFromDictionaryFormFormClosing(object sender, FormClosingEventArgs e)
        {
            // Снятие выделенной ранее ячейки
            foreach (Row row in _valueSpread.ActiveSheet.Rows)
            {
                // Unchecks the selected row and clears the highlight; ShowCurrentPage re-marks the
                // row on the next reload while SelectedValue still holds the object.
                if (row.Tag == _selectedValue)
                {
                    // предыдущее выделенное значение
                    _valueSpread.ActiveSheet.Cells[row.Index, 0].Value = -1;
                }
            }
            _valueSpread.ActiveSheet.ClearSelection();
       }

        private void valueSpreadPreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            // Enter confirms the selection as the OK button does, and only when something is
            // selected; otherwise the key goes on to the grid.
            if (e.KeyCode != Keys.Return || SelectedValue == null) return;

            _valueSpread.StopCellEditing();
            if (ValueChanged != null) ValueChanged(this, EventArgs.Empty);
            Close();
            // Marks Enter as handled input for the grid after the form has been closed.
            e.IsInputKey = true;
        }

        private void filterPreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            // Enter in the filter box confirms the choice like OK, but only when something is
            // already selected.
            if (e.KeyCode == Keys.Return && SelectedValue != null)
            {
                _valueSpread.StopCellEditing();
                if (ValueChanged != null) ValueChanged(this, EventArgs.Empty);
                Close();
            }
        }

        private void selectFromDictionaryFormShown(object sender, EventArgs e)
        {
            // Focus starts in the filter box so typing narrows the list at once.
            _filter.Focus();
        }

        private void valueSpread_CellDoubleClick(object sender, CellClickEventArgs e)
        {
            // Only double-clicks on the selector column of a data row confirm; header cells and
            // data columns are ignored.
            if ((e.Column == 0) && (!e.RowHeader) && (!e.ColumnHeader))
            {
                if (ValueChanged != null)
                {
                    ValueChanged(this, EventArgs.Empty);
                }
                Close();
            }
        }

        private void valueSpread_ControlAdded(object sender, ControlEventArgs e)
        {
            if (e.Control is FpMultiOption)
            {
                // The option editor is a child control created during editing, and double-clicks
                // on it do not reach CellDoubleClick, so they are hooked here as it is added.
                e.Control.DoubleClick += fpMultiOptionDoubleClick;
            }
        }

        private void fpMultiOptionDoubleClick(object sender, EventArgs e)
        {
            // Closes without raising ValueChanged.
            Close();
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            // With nothing selected the user is asked to confirm; answering No keeps the form
            // open, and Yes still raises ValueChanged with a null SelectedValue.
            if (SelectedValue == null && MessageBox.Show("Не выбрано значение справочника. Закрыть форму?",
                "Закрыть форму?", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No) return;
            if (ValueChanged != null) ValueChanged(this, EventArgs.Empty);
            Close();
        }

        #region ISubEditor implementation

        public Control GetSubEditorControl()
        {
            return this;
        }

        public Size GetPreferredSize()
        {
            // Width is the sum of all column widths plus the row header and a 10-pixel margin,
            // capped at the form's current width; height is fixed at 450.
            int width = 0;
            if (_valueSpread == null || _valueSpread.ActiveSheet == null)
                return Size.Empty;            
            foreach (Column column in _valueSpread.ActiveSheet.Columns)
            {
                width += (int)column.Width;
            }
            width += (int)_valueSpread.ActiveSheet.RowHeader.Columns[0].Width;
            width += 10;
            return new Size(Math.Min(width, Width), 450);
        }

        public event EventHandler ValueChanged;
        public event EventHandler CloseUp;

        /// <summary>
        /// Returns offsets for a form shown next to rect: each coordinate is 0 unless the form
        /// would overflow the primary screen's working area. With a working area 1040 high, rect.Y
        /// 800, rect height 20 and form height 373, 800 + 373 + 20 = 1193 &gt; 1040, so y = 800 -
        /// 373 = 427, above the rectangle.
        /// </summary>
        public Point GetLocation(Rectangle rect)
        {
            int x = 0;
            int y = 0;
            if (rect.Y + Height + rect.Height > Screen.PrimaryScreen.WorkingArea.Height)
            {
                y = rect.Y - Height;
            }
            // When the form would pass the right edge, it is aligned 10 pixels inside that edge.
            if (rect.X + Width > Screen.PrimaryScreen.WorkingArea.Width)
            {
                x = Screen.PrimaryScreen.WorkingArea.Width - Width - 10;
            }
            return new Point(x, y);
        }

       #endregion ISubEditor implementaion 

        public int DisplayedObjectsCount
        {
            get
            {
                int count = 0;
                // Reads the filtered total only after the first load; before that the source has
                // not been filtered.
                if (_dataReady)
                {
                    count = DataSource.TotalRowsCount;
                }
                return count;
            }
        }
        /// <summary>
        /// Hook called from SetValue when no object on the current page matches; it does nothing
        /// here.
        /// </summary>
        protected virtual void OnNoObjectFound(object value){}

        #region - buttons -

        private void _btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void PrevPageClick(object sender, EventArgs e)
        {
            // The source changes page first, then the grid redraws that page and refits its
            // columns.
            _dataSource.MoveToPrevPage();
            ShowCurrentPage();
            AfterReload();
        }

        private void NextPageClick(object sender, EventArgs e)
        {
            _dataSource.MoveToNextPage();
            ShowCurrentPage();
            AfterReload();
        }
        #endregion - buttons -

        /// <summary>
        /// Rebuilds the rows from the source's current page. Each row keeps its object in Tag and a
        /// running number as label starting at CurrentPageIndex + 1, and locked text cells in
        /// columns 1 onward.
        /// </summary>
        private void ShowCurrentPage()
        {
            try
            {
                SheetView sheet = _valueSpread.ActiveSheet;
                sheet.Visible = false;
                var objects = _dataSource.GetCurrentPageData();
                int rowCounter = _dataSource.CurrentPageIndex + 1;
                sheet.Rows.Clear();
                foreach (var dataItemInfo in objects)
                {
                    sheet.RowCount++;
                    sheet.Rows[sheet.RowCount - 1].Tag = dataItemInfo.DataObject;
                    sheet.Rows[sheet.RowCount - 1].Label = rowCounter.ToString();
                    // Reference comparison re-checks the selected object when its page is shown
                    // again.
                    if (dataItemInfo.DataObject == _selectedValue)
                    {
                        sheet.Cells[sheet.RowCount - 1, 0].Value = 0;
                    }
                    rowCounter++;
                    int counter = 1;
                    foreach (string data in dataItemInfo.FieldValues)
                    {
                        // Tabs are replaced by spaces before display.
                        sheet.Cells[sheet.RowCount - 1, counter].Value = data.Replace('\t', ' ');
                        sheet.Cells[sheet.RowCount - 1, counter].Locked = true;
                        counter++;
                    }
                }
                _prevPage.Enabled = _dataSource.PrevPageAvailable;
                _nextPage.Enabled = _dataSource.NextPageAvailable;
                // An empty page shows "no data" when there is no filter text and "nothing found"
                // when a filter is active, and the grid itself is hidden in both cases.
                noDataLbl.Visible = objects.Count == 0 && string.IsNullOrEmpty(_filter.Text);
                noFilterElementsLbl.Visible = objects.Count == 0 && !string.IsNullOrEmpty(_filter.Text);
                _valueSpread.Visible = objects.Count > 0;
                sheet.SetActiveCell(0, 0);
                sheet.Visible = true;
				_valueSpread.ShowActiveCell(VerticalPosition.Center, HorizontalPosition.Center);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Fits the last column to the space the other columns leave and then refits row heights to
        /// the new widths.
        /// </summary>
        private void SelectFromDictionaryForm_ResizeEnd(object sender, EventArgs e)
        {
            SheetView sheet = _valueSpread.ActiveSheet;
            sheet.Visible = false;
            float restWidth = sheet.RowHeader.Columns[0].Width;
            for (int i = 0; i < sheet.ColumnCount - 1; i++)
            {
                restWidth += sheet.Columns[i].Width;
            }
            int scrollWidth = _valueSpread.VerticalScrollBar != null ? _valueSpread.VerticalScrollBar.Width : 0;
            Column lastColumn = sheet.Columns[sheet.ColumnCount - 1];
            // restWidth becomes the free width for the last column. With spread 572, row header
            // 40, other columns 30 + 100 and a 17-pixel scroll bar, it is 572 - 170 - 17 = 385.
            restWidth = _valueSpread.Width - restWidth - scrollWidth;
            var preferredWidth = lastColumn.GetPreferredWidth();
            // The preferred width is capped at the spread width minus the row header and scroll
            // bar, plus the selector column width; with the numbers above that gives 545.
            var formWidth = _valueSpread.Width - sheet.RowHeader.Columns[0].Width + sheet.Columns[0].Width - scrollWidth;
            if(preferredWidth > formWidth)
                preferredWidth = formWidth;
            // Fills the free space minus 4 pixels when the content fits, so 385 gives 381.
            // Otherwise the capped preferred width is used, for example 545, and the grid scrolls
            // horizontally.
            lastColumn.Width = restWidth > preferredWidth ? restWidth - 4 : preferredWidth;
            foreach (Row row in sheet.Rows)
            {
                row.Height = row.GetPreferredHeight();
            }
            sheet.Visible = true;
            _valueSpread.ActiveSheet = sheet;
        }

        /// <summary>
        /// A load failure on first show is reported in a message box and does not stop the form
        /// from opening.
        /// </summary>
        private void SelectFromDictionaryForm_Load(object sender, EventArgs e)
        {
            if (_firstLoad)
            {
                _firstLoad = false;
                try
                {
                    ReloadGridData(false);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("При инициализации формы произошла ошибка: " + ex.Message,
                                    "Не могу открыть форму", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            else
            {
                // On later shows the source is refiltered with the current text before the grid is
                // redrawn.
                DataSource.ApplyFilter(FilterText);
            }
            AfterReload();
        }

        /// <summary>
        /// Applies the current filter text to the source once, or again when forced, for example
        /// after DataSource is replaced.
        /// </summary>
        private void ReloadGridData(bool force)
        {
            if (!_dataReady || force)
            {
                DataSource.ApplyFilter(_filter.Text);
                _dataReady = true;
            }
        }

        /// <summary>
        /// Order matters: rows are filled first, then the total is read, then column widths are
        /// computed from the new content.
        /// </summary>
        private void AfterReload()
        {
            ShowCurrentPage();
            _labelCountValue.Text = DataSource.TotalRowsCount.ToString();
            SelectFromDictionaryForm_ResizeEnd(this, new EventArgs());
        }

        #endregion --private methods--
    }
}
