// Стоит вместо: FarPoint Spread, элемент FpSpread — показывает активный лист (SheetView) в DataGridView
// в виртуальном режиме: значения и оформление берутся из модели листа, ввод проходит через тип ячейки
// (StartEditing, IsValid, StopEditing) и записывается в ячейку; поднимает LeaveCell, CellDoubleClick, ButtonClicked,
// а PreviewKeyDown — для клавиш, нажатых в таблице, как настоящий элемент, у которого фокус ввода.
namespace FarPoint.Win.Spread
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using FarPoint.Win.Spread.CellType;

    public enum ScrollBarPolicy
    {
        AsNeeded,
        Always,
        Never
    }

    public enum SplitBoxPolicy
    {
        AsNeeded,
        Always,
        Never
    }

    public enum SplitBoxAlignment
    {
        Leading,
        Trailing
    }

    public enum VerticalPosition
    {
        Nearest,
        Top,
        Center,
        Bottom
    }

    public enum HorizontalPosition
    {
        Nearest,
        Left,
        Center,
        Right
    }

    public enum InputMapMode
    {
        WhenFocused,
        WhenAncestorOfFocused
    }

    /// <summary>
    /// Действия, назначаемые клавишам.
    /// </summary>
    public static class SpreadActions
    {
        /// <summary>
        /// Никакого действия: клавиша не обрабатывается таблицей и уходит форме.
        /// </summary>
        public static readonly object None = new object();
    }

    /// <summary>
    /// Клавиша с модификаторами.
    /// </summary>
    public struct Keystroke
    {
        public Keystroke(Keys keyCode, Keys modifiers)
        {
            KeyCode = keyCode;
            Modifiers = modifiers;
        }

        public Keys KeyCode { get; }

        public Keys Modifiers { get; }
    }

    /// <summary>
    /// Назначения клавиш.
    /// </summary>
    public class InputMap
    {
        private readonly Dictionary<Keystroke, object> _actions = new Dictionary<Keystroke, object>();

        public void Put(Keystroke keystroke, object action)
        {
            _actions[keystroke] = action;
        }

        internal bool IsUnbound(Keystroke keystroke)
        {
            object action;
            // Only SpreadActions.None has any effect in this stub. A keystroke mapped to any other
            // action is left to the DataGridView's own key handling and the mapped action is not
            // run, unlike FarPoint Spread, which performs the action bound to the key.
            return _actions.TryGetValue(keystroke, out action) && action == SpreadActions.None;
        }
    }

    /// <summary>
    /// Листы элемента; первый добавленный становится активным.
    /// </summary>
    public class SheetViewCollection
    {
        private readonly FpSpread _owner;
        private readonly List<SheetView> _sheets = new List<SheetView>();

        internal SheetViewCollection(FpSpread owner)
        {
            _owner = owner;
        }

        public int Count
        {
            get { return _sheets.Count; }
        }

        public SheetView this[int index]
        {
            get { return _sheets[index]; }
        }

        public void Add(SheetView sheet)
        {
            _sheets.Add(sheet);
            sheet.Owner = _owner;
            if (_owner.ActiveSheet == null)
            {
                _owner.ActiveSheet = sheet;
            }
        }

        internal bool Contains(SheetView sheet)
        {
            return _sheets.Contains(sheet);
        }
    }

    /// <summary>
    /// Таблица: показывает активный лист и принимает ввод в его ячейки.
    /// </summary>
    public class FpSpread : Control, ISupportInitialize
    {
        private readonly SpreadGrid _grid;
        private readonly Label _title;
        private readonly Dictionary<InputMapMode, InputMap> _inputMaps = new Dictionary<InputMapMode, InputMap>();
        private SheetView _activeSheet;
        private ScrollBarPolicy _horizontalPolicy;
        private ScrollBarPolicy _verticalPolicy;
        private bool _syncPosted;
        private bool _syncing;
        private bool _initializing;

        // Ячейка, которая сейчас редактируется, и её тип.
        private Cell _editCell;
        private BaseCellType _editType;

        public FpSpread()
        {
            Sheets = new SheetViewCollection(this);
            _title = new Label { Visible = false, TextAlign = ContentAlignment.MiddleCenter, Font = new Font(Control.DefaultFont, FontStyle.Bold) };
            _grid = new SpreadGrid(this)
            {
                VirtualMode = true,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                ShowCellToolTips = true
            };
            _grid.CellValueNeeded += OnCellValueNeeded;
            _grid.CellValuePushed += OnCellValuePushed;
            _grid.CellPainting += OnCellPainting;
            _grid.CellBeginEdit += OnCellBeginEdit;
            _grid.EditingControlShowing += OnEditingControlShowing;
            _grid.CellValidating += OnCellValidating;
            _grid.CellEndEdit += OnCellEndEdit;
            _grid.CellMouseClick += OnCellMouseClick;
            _grid.CellMouseDoubleClick += OnCellMouseDoubleClick;
            _grid.CurrentCellChanged += OnCurrentCellChanged;
            _grid.CellToolTipTextNeeded += OnCellToolTipTextNeeded;
            _grid.DataError += (sender, e) => e.ThrowException = false;
            _grid.PreviewKeyDown += (sender, e) => OnPreviewKeyDown(e);
            Controls.Add(_grid);
            Controls.Add(_title);
        }

        public event LeaveCellEventHandler LeaveCell;

        public event CellClickEventHandler CellDoubleClick;

        /// <summary>
        /// Нажата кнопка в ячейке-кнопке.
        /// </summary>
        public event EditorNotifyEventHandler ButtonClicked;

        public SheetViewCollection Sheets { get; }

        public SheetView ActiveSheet
        {
            get { return _activeSheet; }
            set
            {
                if (value != null && !Sheets.Contains(value))
                {
                    Sheets.Add(value);
                }
                _activeSheet = value;
                if (IsHandleCreated)
                {
                    SyncView();
                }
            }
        }

        public ScrollBar VerticalScrollBar
        {
            get { return _grid.VScroll; }
        }

        public ScrollBarPolicy HorizontalScrollBarPolicy
        {
            get { return _horizontalPolicy; }
            set
            {
                _horizontalPolicy = value;
                UpdateScrollBars();
            }
        }

        public ScrollBarPolicy VerticalScrollBarPolicy
        {
            get { return _verticalPolicy; }
            set
            {
                _verticalPolicy = value;
                UpdateScrollBars();
            }
        }

        // Разделители окна и вставка листов вкладкой в этой таблице не показываются.
        public SplitBoxAlignment ColumnSplitBoxAlignment { get; set; }

        public SplitBoxPolicy ColumnSplitBoxPolicy { get; set; }

        public SplitBoxPolicy RowSplitBoxPolicy { get; set; }

        public bool TabStripInsertTab { get; set; }

        public InputMap GetInputMap(InputMapMode mode)
        {
            InputMap map;
            if (!_inputMaps.TryGetValue(mode, out map))
            {
                map = new InputMap();
                _inputMaps.Add(mode, map);
            }
            return map;
        }

        /// <summary>
        /// Завершает ввод в текущую ячейку.
        /// </summary>
        public void StopCellEditing()
        {
            if (_grid.IsCurrentCellInEditMode)
            {
                _grid.EndEdit();
            }
        }

        /// <summary>
        /// Прокручивает таблицу так, чтобы активная ячейка стояла в заданном месте.
        /// </summary>
        public void ShowActiveCell(VerticalPosition vertical, HorizontalPosition horizontal)
        {
            DataGridViewCell current = _grid.CurrentCell;
            if (current == null)
            {
                return;
            }
            int shown = Math.Max(1, _grid.DisplayedRowCount(false));
            int row = current.RowIndex;
            int first = vertical == VerticalPosition.Top ? row
                : vertical == VerticalPosition.Center ? row - shown / 2
                : vertical == VerticalPosition.Bottom ? row - shown + 1
                : current.Displayed ? -1 : row;
            for (int i = Math.Max(0, first); first >= 0 && i <= row; i++)
            {
                if (_grid.Rows.SharedRow(i).Visible)
                {
                    _grid.FirstDisplayedScrollingRowIndex = i;
                    break;
                }
            }
            DataGridViewColumn column = _grid.Columns[current.ColumnIndex];
            // Here only Left moves a column that is already displayed to the leading edge. Center
            // and Right behave like Nearest, unlike FarPoint Spread, which scrolls the active cell
            // to the requested horizontal position.
            if ((horizontal == HorizontalPosition.Left || !current.Displayed) && !column.Frozen)
            {
                _grid.FirstDisplayedScrollingColumnIndex = current.ColumnIndex;
            }
        }

        public void BeginInit()
        {
            _initializing = true;
        }

        public void EndInit()
        {
            _initializing = false;
            if (IsHandleCreated)
            {
                SyncView();
            }
        }

        /// <summary>
        /// Лист изменился: перерисовка, а при изменении строк, столбцов и размеров — перестройка таблицы
        /// (одна на пачку изменений, после текущего сообщения).
        /// </summary>
        internal void OnSheetChanged(SheetView sheet, bool layout)
        {
            if (sheet != _activeSheet)
            {
                return;
            }
            if (layout && IsHandleCreated && !_syncPosted && !_initializing)
            {
                _syncPosted = true;
                BeginInvoke(new MethodInvoker(SyncView));
            }
            _grid.Invalidate();
        }

        /// <summary>
        /// Переносит активную ячейку и выделение листа в таблицу.
        /// </summary>
        internal void ShowActive(SheetView sheet)
        {
            if (sheet != _activeSheet || !IsHandleCreated || _syncPosted)
            {
                return;
            }
            _syncing = true;
            try
            {
                int row = sheet.ActiveRowIndex, column = sheet.ActiveColumnIndex;
                if (row >= 0 && row < _grid.RowCount && column >= 0 && column < _grid.ColumnCount
                    && _grid.Rows.SharedRow(row).Visible && _grid.Columns[column].Visible)
                {
                    _grid.CurrentCell = _grid[column, row];
                }
                _grid.ClearSelection();
                foreach (Rectangle range in sheet.Selections)
                {
                    for (int r = range.Top; r < Math.Min(range.Bottom, _grid.RowCount); r++)
                    {
                        for (int c = range.Left; c < Math.Min(range.Right, _grid.ColumnCount); c++)
                        {
                            _grid[c, r].Selected = true;
                        }
                    }
                }
            }
            finally
            {
                _syncing = false;
            }
        }

        internal bool IsUnbound(Keys keyData)
        {
            var keystroke = new Keystroke(keyData & Keys.KeyCode, keyData & Keys.Modifiers);
            // Every mode's map is searched for the keystroke, so WhenFocused and
            // WhenAncestorOfFocused behave the same in this stub. FarPoint Spread applies each map
            // only in the focus situation its mode names.
            foreach (InputMap map in _inputMaps.Values)
            {
                if (map.IsUnbound(keystroke))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Отдаёт клавишу родителю таблицы (форме) мимо самой таблицы.
        /// </summary>
        internal bool PassKey(Keys keyData)
        {
            return ProcessDialogKey(keyData);
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            SyncView();
        }

        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);
            int top = _title.Visible ? _title.PreferredHeight + 4 : 0;
            _title.SetBounds(0, 0, Width, top);
            _grid.SetBounds(0, top, Width, Math.Max(0, Height - top));
        }

        /// <summary>
        /// Перестраивает таблицу по активному листу: столбцы, строки, размеры, заголовки, закрепление.
        /// </summary>
        private void SyncView()
        {
            _syncPosted = false;
            SheetView sheet = _activeSheet;
            _title.Text = sheet != null ? sheet.TitleInfo.Text : null;
            _title.Visible = !string.IsNullOrEmpty(_title.Text);
            PerformLayout();
            if (sheet != null && !sheet.Visible)
            {
                return;
            }
            _syncing = true;
            try
            {
                if (_grid.IsCurrentCellInEditMode)
                {
                    _grid.CancelEdit();
                }
                _grid.CurrentCell = null;
                int columns = sheet != null ? sheet.ColumnCount : 0;
                if (columns == 0)
                {
                    _grid.RowCount = 0;
                }
                _grid.ColumnCount = columns;
                for (int c = 0; c < columns; c++)
                {
                    Column column = sheet.Columns[c];
                    DataGridViewColumn gridColumn = _grid.Columns[c];
                    gridColumn.SortMode = DataGridViewColumnSortMode.NotSortable;
                    gridColumn.Width = Clamp(column.Width, gridColumn.MinimumWidth);
                    gridColumn.Visible = column.Visible;
                    gridColumn.Resizable = column.Resizable ? DataGridViewTriState.True : DataGridViewTriState.False;
                    // Only columns are frozen here, and the sheet's frozen rows still scroll with
                    // the rest. FarPoint Spread keeps frozen rows fixed as well.
                    gridColumn.Frozen = c < sheet.FrozenColumnCount;
                }
                int rows = columns > 0 ? sheet.RowCount : 0;
                _grid.RowCount = rows;
                for (int r = 0; r < rows; r++)
                {
                    Row row = sheet.Rows[r];
                    DataGridViewRow shared = _grid.Rows.SharedRow(r);
                    int height = Clamp(row.Height, shared.MinimumHeight);
                    if (shared.Height != height || shared.Visible != row.Visible)
                    {
                        DataGridViewRow gridRow = _grid.Rows[r];
                        gridRow.Height = height;
                        gridRow.Visible = row.Visible;
                    }
                }
                float headerWidth = 0, headerHeight = 0;
                if (sheet != null)
                {
                    foreach (Column column in sheet.RowHeader.Columns)
                    {
                        headerWidth += column.Visible ? column.Width : 0;
                    }
                    foreach (Row row in sheet.ColumnHeader.Rows)
                    {
                        headerHeight += row.Visible ? row.Height : 0;
                    }
                }
                _grid.RowHeadersVisible = headerWidth > 0;
                _grid.RowHeadersWidth = Clamp(headerWidth, 4);
                _grid.ColumnHeadersVisible = headerHeight > 0;
                _grid.ColumnHeadersHeight = Clamp(headerHeight, 4);
            }
            finally
            {
                _syncing = false;
            }
            if (sheet != null)
            {
                ShowActive(sheet);
            }
            _grid.Invalidate();
        }

        private static int Clamp(float size, int minimum)
        {
            return (int)Math.Max(minimum, Math.Min(32767, size));
        }

        private void UpdateScrollBars()
        {
            bool horizontal = _horizontalPolicy != ScrollBarPolicy.Never, vertical = _verticalPolicy != ScrollBarPolicy.Never;
            // Here only Never hides a bar, and Always behaves like AsNeeded, so a bar shows only
            // when the content overflows. In FarPoint Spread, Always keeps the bar visible even
            // when nothing needs scrolling.
            _grid.ScrollBars = horizontal && vertical ? ScrollBars.Both : horizontal ? ScrollBars.Horizontal : vertical ? ScrollBars.Vertical : ScrollBars.None;
        }

        /// <summary>
        /// Ячейка данных активного листа или null вне листа.
        /// </summary>
        private Cell DataCell(int row, int column)
        {
            SheetView sheet = _activeSheet;
            if (sheet == null || row < 0 || column < 0 || row >= sheet.RowCount || column >= sheet.ColumnCount)
            {
                return null;
            }
            return sheet.Cells[row, column];
        }

        private void OnCellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
        {
            Cell cell = DataCell(e.RowIndex, e.ColumnIndex);
            if (cell != null)
            {
                e.Value = cell.Text;
            }
        }

        private void OnCellToolTipTextNeeded(object sender, DataGridViewCellToolTipTextNeededEventArgs e)
        {
            Cell cell = DataCell(e.RowIndex, e.ColumnIndex);
            if (cell != null)
            {
                e.ToolTipText = cell.Note;
            }
        }

        private void OnCellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
        {
            Cell cell = DataCell(e.RowIndex, e.ColumnIndex);
            BaseCellType type = cell != null ? cell.EditType : null;
            var editBase = type as EditBaseCellType;
            if (cell == null || cell.Locked || (type != null && editBase == null && !(type is ComboBoxCellType)) || (editBase != null && editBase.ReadOnly))
            {
                e.Cancel = true;
                return;
            }
            _editCell = cell;
            _editType = type;
            if (editBase != null)
            {
                editBase.EditorBounds = _grid.RectangleToScreen(_grid.GetCellDisplayRectangle(e.ColumnIndex, e.RowIndex, false));
            }
            if (type != null)
            {
                type.SetEditorValue(cell.Value);
                type.StartEditing(EventArgs.Empty, true, false);
            }
        }

        private void OnEditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
        {
            var textBox = e.Control as TextBox;
            if (textBox == null || _editCell == null)
            {
                return;
            }
            var textType = _editType as TextCellType;
            textBox.MaxLength = textType != null && textType.MaxLength > 0 ? textType.MaxLength : 32767;
            var combo = _editType as ComboBoxCellType;
            textBox.AutoCompleteMode = AutoCompleteMode.None;
            if (combo != null && combo.Items != null)
            {
                var items = new AutoCompleteStringCollection();
                items.AddRange(combo.Items);
                textBox.AutoCompleteCustomSource = items;
                textBox.AutoCompleteSource = AutoCompleteSource.CustomSource;
                textBox.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
            }
            if (_editType != null)
            {
                _editType.InitializeEditorControl(textBox, _editCell.GetAppearance(), 1f);
            }
        }

        /// <summary>
        /// Уход из ячейки: введённое проверяется типом ячейки и записывается в неё, затем поднимается LeaveCell.
        /// </summary>
        private void OnCellValidating(object sender, DataGridViewCellValidatingEventArgs e)
        {
            if (_syncing || _activeSheet == null)
            {
                return;
            }
            if (_editCell != null && _grid.IsCurrentCellInEditMode)
            {
                object value = string.IsNullOrEmpty(e.FormattedValue as string) ? null : e.FormattedValue;
                if (_editType != null)
                {
                    _editType.SetEditorValue(value);
                    if (!_editType.IsValid(value) || !_editType.StopEditing())
                    {
                        // Тип ячейки оставил её в режиме ввода; показать значение, которое он дал редактору.
                        if (_grid.EditingControl != null)
                        {
                            _grid.EditingControl.Text = Convert.ToString(_editType.GetEditorValue());
                        }
                        e.Cancel = true;
                        return;
                    }
                    value = _editType.GetEditorValue();
                }
                Commit(value);
            }
            var args = new LeaveCellEventArgs(_activeSheet, e.RowIndex, e.ColumnIndex);
            LeaveCell?.Invoke(this, args);
            e.Cancel |= args.Cancel;
        }

        private void OnCellValuePushed(object sender, DataGridViewCellValueEventArgs e)
        {
            if (_editCell != null)
            {
                Commit(string.IsNullOrEmpty(e.Value as string) ? null : e.Value);
            }
        }

        private void Commit(object value)
        {
            Cell cell = _editCell;
            BaseCellType type = _editType;
            _editCell = null;
            _editType = null;
            cell.Value = value;
            if (type != null)
            {
                type.OnEditingStopped();
            }
        }

        private void OnCellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            _editCell = null;
            _editType = null;
        }

        private void OnCurrentCellChanged(object sender, EventArgs e)
        {
            if (!_syncing && _activeSheet != null && _grid.CurrentCell != null)
            {
                _activeSheet.ActiveRowIndex = _grid.CurrentCell.RowIndex;
                _activeSheet.ActiveColumnIndex = _grid.CurrentCell.ColumnIndex;
            }
        }

        /// <summary>
        /// Щелчок по ячейке: кнопка поднимает ButtonClicked, переключатель выбирает вариант,
        /// кнопка выпадающего редактора открывает его.
        /// </summary>
        private void OnCellMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            Cell cell = DataCell(e.RowIndex, e.ColumnIndex);
            if (cell == null || e.Button != MouseButtons.Left || cell.Locked)
            {
                return;
            }
            BaseCellType type = cell.EditType;
            Rectangle bounds = _grid.GetCellDisplayRectangle(e.ColumnIndex, e.RowIndex, false);
            var point = new Point(bounds.X + e.X, bounds.Y + e.Y);
            if (type is ButtonCellType)
            {
                ButtonClicked?.Invoke(this, new EditorNotifyEventArgs(_activeSheet, e.RowIndex, e.ColumnIndex));
                return;
            }
            var options = type as MultiOptionCellType;
            if (options != null)
            {
                int index = options.ItemAt(bounds, point);
                if (index >= 0)
                {
                    _activeSheet.ActiveRowIndex = e.RowIndex;
                    _activeSheet.ActiveColumnIndex = e.ColumnIndex;
                    options.OnEditorValueChanged();
                    cell.Value = options.ValueOf(index);
                }
                return;
            }
            var editBase = type as EditBaseCellType;
            if (editBase == null || _grid.IsCurrentCellInEditMode)
            {
                return;
            }
            using (Graphics g = _grid.CreateGraphics())
            {
                if (editBase.IsReservedLocation(g, point.X, point.Y, bounds, cell.GetAppearance(), cell.Value, 1f) == null)
                {
                    return;
                }
            }
            _grid.CurrentCell = _grid[e.ColumnIndex, e.RowIndex];
            if (_grid.BeginEdit(true) && _editType == editBase)
            {
                editBase.SetEditorValue(cell.Text);
                editBase.ShowSubEditor();
                _grid.EditingControl.Text = Convert.ToString(editBase.GetEditorValue());
                _grid.EndEdit();
            }
        }

        private void OnCellMouseDoubleClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            CellDoubleClick?.Invoke(this, new CellClickEventArgs(_activeSheet, e.RowIndex, e.ColumnIndex, e.Button, e.ColumnIndex < 0, e.RowIndex < 0));
        }

        /// <summary>
        /// Рисует ячейку данных, стопку строк заголовка столбца или стопку столбцов заголовка строки.
        /// </summary>
        private void OnCellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            SheetView sheet = _activeSheet;
            if (sheet == null || e.RowIndex >= sheet.RowCount || e.ColumnIndex >= sheet.ColumnCount || (e.RowIndex < 0 && e.ColumnIndex < 0))
            {
                return;
            }
            Rectangle r = e.CellBounds;
            if (e.RowIndex >= 0 && e.ColumnIndex >= 0)
            {
                bool selected = (e.State & DataGridViewElementStates.Selected) != 0;
                PaintCell(e.Graphics, r, sheet.Cells[e.RowIndex, e.ColumnIndex], selected, null);
            }
            else if (e.RowIndex < 0)
            {
                float total = 0;
                foreach (Row row in sheet.ColumnHeader.Rows)
                {
                    total += row.Visible ? row.Height : 0;
                }
                float y = r.Y;
                foreach (Row row in sheet.ColumnHeader.Rows)
                {
                    if (!row.Visible)
                    {
                        continue;
                    }
                    float height = row.Height * r.Height / Math.Max(1f, total);
                    string auto = row.Index == sheet.LabelRow ? AutoText(sheet.ColumnHeaderAutoText, e.ColumnIndex) : null;
                    PaintCell(e.Graphics, new Rectangle(r.X, (int)y, r.Width, (int)Math.Ceiling(height)), sheet.ColumnHeader.Cells[row.Index, e.ColumnIndex], false, auto);
                    y += height;
                }
            }
            else
            {
                int x = r.X;
                foreach (Column column in sheet.RowHeader.Columns)
                {
                    if (!column.Visible)
                    {
                        continue;
                    }
                    // The last row-header column always gets the row number, counted from one,
                    // whatever auto-text setting the sheet has for row headers. FarPoint Spread
                    // lets that setting pick numbers, letters or blank.
                    string auto = column.Index == sheet.RowHeaderColumnCount - 1 ? (e.RowIndex + 1).ToString() : null;
                    PaintCell(e.Graphics, new Rectangle(x, r.Y, (int)column.Width, r.Height), sheet.RowHeader.Cells[e.RowIndex, column.Index], false, auto);
                    x += (int)column.Width;
                }
            }
            e.Handled = true;
        }

        private static string AutoText(HeaderAutoText autoText, int column)
        {
            if (autoText == HeaderAutoText.Numbers)
            {
                return (column + 1).ToString();
            }
            if (autoText == HeaderAutoText.Letters)
            {
                string letters = string.Empty;
                for (int n = column + 1; n > 0; n = (n - 1) / 26)
                {
                    letters = (char)('A' + (n - 1) % 26) + letters;
                }
                return letters;
            }
            return null;
        }

        private static void PaintCell(Graphics g, Rectangle r, Cell cell, bool selected, string autoText)
        {
            Appearance appearance = cell.GetAppearance();
            if (selected)
            {
                appearance.BackColor = SystemColors.Highlight;
                appearance.ForeColor = SystemColors.HighlightText;
            }
            using (var back = new SolidBrush(appearance.BackColor))
            {
                g.FillRectangle(back, r);
            }
            // Grid lines are always drawn with ControlDark along the bottom and right edges of
            // every cell, including header cells. The sheet's grid-line settings, which FarPoint
            // Spread uses for colour and visibility, are not consulted.
            g.DrawLine(SystemPens.ControlDark, r.Left, r.Bottom - 1, r.Right - 1, r.Bottom - 1);
            g.DrawLine(SystemPens.ControlDark, r.Right - 1, r.Top, r.Right - 1, r.Bottom - 1);
            if (cell.IsCovered)
            {
                return;
            }
            object value = cell.Value == null || (cell.Value is string && (string)cell.Value == string.Empty) ? autoText : cell.Value;
            // The zoom factor is always passed as 1, here and in the editor and reserved-location
            // calls. FarPoint Spread passes the sheet's current zoom factor, so cells keep their
            // normal size in this stub at any zoom.
            cell.PaintType.PaintCell(g, r, appearance, value, selected, cell.Locked, 1f);
            IBorder border = cell.Border;
            if (border != null && cell.IsData)
            {
                border.Paint(g, r);
            }
            if (cell.Note.Length > 0 && cell.NoteStyle == NoteStyle.RedTriangleNote)
            {
                Size size = cell.NoteIndicatorSize.IsEmpty ? new Size(5, 5) : cell.NoteIndicatorSize;
                bool left = cell.NoteIndicatorPosition == NoteIndicatorPosition.UpperLeft;
                int x = left ? r.Left : r.Right - 1;
                int dx = left ? size.Width : -size.Width;
                using (var brush = new SolidBrush(cell.NoteIndicatorColor))
                {
                    g.FillPolygon(brush, new[] { new Point(x, r.Top), new Point(x + dx, r.Top), new Point(x, r.Top + size.Height) });
                }
            }
        }

        /// <summary>
        /// DataGridView, отдающий родителю клавиши, которым назначено SpreadActions.None.
        /// </summary>
        private sealed class SpreadGrid : DataGridView
        {
            private readonly FpSpread _spread;

            internal SpreadGrid(FpSpread spread)
            {
                _spread = spread;
                DoubleBuffered = true;
            }

            internal ScrollBar VScroll
            {
                get { return VerticalScrollBar; }
            }

            protected override bool ProcessDialogKey(Keys keyData)
            {
                return _spread.IsUnbound(keyData) ? _spread.PassKey(keyData) : base.ProcessDialogKey(keyData);
            }
        }
    }
}
