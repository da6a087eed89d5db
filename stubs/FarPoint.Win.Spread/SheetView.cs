// Стоит вместо: FarPoint Spread (FarPoint.Win.Spread) — модель листа в памяти: ячейки со значениями, типами,
// блокировкой, стилями и объединением, строки, столбцы, заголовки столбцов и строк, именованные стили,
// событие изменения ячейки. Показ и ввод — в FpSpread.cs.
namespace FarPoint.Win.Spread
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Windows.Forms;
    using FarPoint.Win.Spread.CellType;

    /// <summary>
    /// Область листа: данные, заголовок столбцов или заголовок строк.
    /// </summary>
    internal sealed class Area
    {
        internal readonly SheetView Sheet;
        internal readonly object Owner;
        internal readonly List<Row> RowList;
        internal readonly List<Column> ColumnList;
        internal readonly Cells Cells;
        internal readonly Rows Rows;
        internal readonly Columns Columns;
        internal string DefaultStyleName;

        internal Area(SheetView sheet, object owner, List<Row> rows, List<Column> columns)
        {
            Sheet = sheet;
            Owner = owner;
            RowList = rows;
            ColumnList = columns;
            Cells = new Cells(this);
            Rows = new Rows(this);
            Columns = new Columns(this);
        }

        internal bool IsData
        {
            get { return Owner is SheetView; }
        }

        internal Cell GetCell(int row, int column)
        {
            Row r = RowList[row];
            Column c = ColumnList[column];
            Cell cell;
            if (!r.CellMap.TryGetValue(c, out cell))
            {
                cell = new Cell(this, r, c);
                r.CellMap.Add(c, cell);
            }
            return cell;
        }
    }

    /// <summary>
    /// Лист: данные, заголовки, стили, активная ячейка.
    /// </summary>
    public class SheetView
    {
        internal const float DefaultRowHeight = 20f;
        internal const float DefaultColumnWidth = 60f;
        internal const float DefaultHeaderColumnWidth = 40f;

        internal readonly List<Row> RowList = new List<Row>();
        internal readonly List<Column> ColumnList = new List<Column>();
        internal readonly List<Row> HeaderRowList = new List<Row>();
        internal readonly List<Column> HeaderColumnList = new List<Column>();
        internal readonly HashSet<Cell> SpanCells = new HashSet<Cell>();
        internal readonly List<Rectangle> Selections = new List<Rectangle>();
        internal readonly Area DataArea;
        internal FpSpread Owner;

        private int _frozenColumnCount;
        private bool _visible = true;
        private string _titleText;

        public SheetView()
        {
            DataArea = new Area(this, this, RowList, ColumnList);
            ColumnHeader = new ColumnHeader(this);
            RowHeader = new RowHeader(this);
            NamedStyles = new NamedStyleCollection();
            TitleInfo = new TitleInfo(this);
            ColumnHeaderAutoText = HeaderAutoText.Letters;
            ColumnHeaderAutoTextIndex = -1;
            ColumnHeaderRowCount = 1;
            RowHeaderColumnCount = 1;
            ColumnCount = 1;
        }

        public event SheetViewEventHandler CellChanged;

        public NamedStyleCollection NamedStyles { get; set; }

        public ColumnHeader ColumnHeader { get; }

        public RowHeader RowHeader { get; }

        public TitleInfo TitleInfo { get; }

        public Cells Cells
        {
            get { return DataArea.Cells; }
        }

        public Rows Rows
        {
            get { return DataArea.Rows; }
        }

        public Columns Columns
        {
            get { return DataArea.Columns; }
        }

        public int RowCount
        {
            get { return RowList.Count; }
            set { Rows.Resize(value); }
        }

        public int ColumnCount
        {
            get { return ColumnList.Count; }
            set { Columns.Resize(value); }
        }

        public int ColumnHeaderRowCount
        {
            get { return HeaderRowList.Count; }
            set { ColumnHeader.Rows.Resize(value); }
        }

        public int RowHeaderColumnCount
        {
            get { return HeaderColumnList.Count; }
            set { RowHeader.Columns.Resize(value); }
        }

        public HeaderAutoText ColumnHeaderAutoText { get; set; }

        /// <summary>
        /// Строка заголовка, в которой показывается автотекст и подпись столбца (-1 — последняя).
        /// </summary>
        public int ColumnHeaderAutoTextIndex { get; set; }

        public string SheetName { get; set; }

        public string DefaultStyleName
        {
            get { return DataArea.DefaultStyleName; }
            set
            {
                DataArea.DefaultStyleName = value;
                ViewChanged(false);
            }
        }

        /// <summary>
        /// Элемент, показывающий лист (null, пока лист не добавлен ни в один).
        /// </summary>
        public FpSpread FpSpread
        {
            get { return Owner; }
        }

        public int FrozenColumnCount
        {
            get { return _frozenColumnCount; }
            set
            {
                _frozenColumnCount = value;
                ViewChanged(true);
            }
        }

        /// <summary>
        /// Пока лист скрыт, его изменения не перерисовываются.
        /// </summary>
        public bool Visible
        {
            get { return _visible; }
            set
            {
                _visible = value;
                ViewChanged(true);
            }
        }

        internal int ActiveRowIndex { get; set; }

        internal int ActiveColumnIndex { get; set; }

        /// <summary>
        /// Активная ячейка; вне листа — ячейка с индексами строки и столбца -1.
        /// </summary>
        public Cell ActiveCell
        {
            get
            {
                if (ActiveRowIndex >= 0 && ActiveRowIndex < RowCount && ActiveColumnIndex >= 0 && ActiveColumnIndex < ColumnCount)
                {
                    return Cells[ActiveRowIndex, ActiveColumnIndex];
                }
                return new Cell(DataArea, new Row(this, null), new Column(this, null, false));
            }
        }

        public Row ActiveRow
        {
            get { return ActiveRowIndex >= 0 && ActiveRowIndex < RowCount ? Rows[ActiveRowIndex] : new Row(this, null); }
        }

        public void SetActiveCell(int row, int column)
        {
            ActiveRowIndex = row;
            ActiveColumnIndex = column;
            if (Owner != null)
            {
                Owner.ShowActive(this);
            }
        }

        public void AddSelection(int row, int column, int rowCount, int columnCount)
        {
            Selections.Add(new Rectangle(column, row, columnCount, rowCount));
            if (Owner != null)
            {
                Owner.ShowActive(this);
            }
        }

        public void ClearSelection()
        {
            Selections.Clear();
            if (Owner != null)
            {
                Owner.ShowActive(this);
            }
        }

        internal string TitleText
        {
            get { return _titleText; }
            set
            {
                _titleText = value;
                ViewChanged(true);
            }
        }

        /// <summary>
        /// Строка заголовка столбцов, в которой стоит подпись столбца.
        /// </summary>
        internal int LabelRow
        {
            get { return ColumnHeaderAutoTextIndex >= 0 && ColumnHeaderAutoTextIndex < HeaderRowList.Count ? ColumnHeaderAutoTextIndex : HeaderRowList.Count - 1; }
        }

        internal NamedStyle FindStyle(string name)
        {
            return name == null || NamedStyles == null ? null : NamedStyles.Find(name);
        }

        internal void OnCellChanged(Area area, Cell cell)
        {
            if (area.IsData && CellChanged != null)
            {
                CellChanged(this, new SheetViewEventArgs(this, cell.Row.Index, cell.Column.Index));
            }
            ViewChanged(false);
        }

        internal void ViewChanged(bool layout)
        {
            if (Owner != null && _visible)
            {
                Owner.OnSheetChanged(this, layout);
            }
        }

        /// <summary>
        /// Убирает ячейки удалённого столбца из всех строк.
        /// </summary>
        internal void ForgetColumn(Column column)
        {
            foreach (Row row in RowList)
            {
                row.CellMap.Remove(column);
            }
            foreach (Row row in HeaderRowList)
            {
                row.CellMap.Remove(column);
            }
        }

        internal static Graphics MeasureGraphics(out Bitmap bitmap)
        {
            bitmap = new Bitmap(1, 1);
            return Graphics.FromImage(bitmap);
        }
    }

    /// <summary>
    /// Заголовок столбцов (одна или несколько строк над данными).
    /// </summary>
    public class ColumnHeader
    {
        internal readonly Area Area;

        internal ColumnHeader(SheetView sheet)
        {
            Area = new Area(sheet, this, sheet.HeaderRowList, sheet.ColumnList);
        }

        public Cells Cells
        {
            get { return Area.Cells; }
        }

        public Rows Rows
        {
            get { return Area.Rows; }
        }

        public string DefaultStyleName
        {
            get { return Area.DefaultStyleName; }
            set
            {
                Area.DefaultStyleName = value;
                Area.Sheet.ViewChanged(false);
            }
        }
    }

    /// <summary>
    /// Заголовок строк (один или несколько столбцов слева от данных).
    /// </summary>
    public class RowHeader
    {
        internal readonly Area Area;

        internal RowHeader(SheetView sheet)
        {
            Area = new Area(sheet, this, sheet.RowList, sheet.HeaderColumnList);
        }

        public Cells Cells
        {
            get { return Area.Cells; }
        }

        public Columns Columns
        {
            get { return Area.Columns; }
        }
    }

    /// <summary>
    /// Заголовок над листом.
    /// </summary>
    public class TitleInfo
    {
        private readonly SheetView _sheet;

        internal TitleInfo(SheetView sheet)
        {
            _sheet = sheet;
        }

        public string Text
        {
            get { return _sheet.TitleText; }
            set { _sheet.TitleText = value; }
        }
    }

    /// <summary>
    /// Ячейки области по индексам строки и столбца.
    /// </summary>
    public class Cells
    {
        private readonly Area _area;

        internal Cells(Area area)
        {
            _area = area;
        }

        /// <summary>
        /// Владелец: лист, заголовок столбцов или заголовок строк.
        /// </summary>
        public object Parent
        {
            get { return _area.Owner; }
        }

        public Cell this[int row, int column]
        {
            get { return _area.GetCell(row, column); }
        }
    }

    /// <summary>
    /// Строки или столбцы области: вставка, удаление и перенумерация.
    /// </summary>
    public abstract class Lines<T> : IEnumerable
    {
        internal readonly Area Area;
        private readonly List<T> _list;

        internal Lines(Area area, List<T> list)
        {
            Area = area;
            _list = list;
        }

        public int Count
        {
            get { return _list.Count; }
        }

        public T this[int index]
        {
            get { return _list[index]; }
        }

        /// <summary>
        /// Вставляет count пустых линий перед линией index.
        /// </summary>
        public void Add(int index, int count)
        {
            for (int i = 0; i < count; i++)
            {
                _list.Insert(index + i, Create(_list));
            }
            Renumber();
        }

        public void Remove(int index, int count)
        {
            for (int i = index; i < index + count; i++)
            {
                Forget(_list[i]);
            }
            _list.RemoveRange(index, count);
            Renumber();
        }

        internal void Resize(int count)
        {
            if (count > Count)
            {
                Add(Count, count - Count);
            }
            else if (count < Count)
            {
                Remove(count, Count - count);
            }
        }

        internal abstract T Create(List<T> list);

        internal abstract void SetIndex(T line, int index);

        /// <summary>
        /// Отсоединяет удаляемую линию от листа.
        /// </summary>
        internal virtual void Forget(T line)
        {
            SetIndex(line, -1);
        }

        private void Renumber()
        {
            for (int i = 0; i < _list.Count; i++)
            {
                SetIndex(_list[i], i);
            }
            Area.Sheet.ViewChanged(true);
        }

        public IEnumerator GetEnumerator()
        {
            return _list.ToArray().GetEnumerator();
        }
    }

    /// <summary>
    /// Строки области.
    /// </summary>
    public class Rows : Lines<Row>
    {
        internal Rows(Area area)
            : base(area, area.RowList)
        {
        }

        public void Clear()
        {
            Remove(0, Count);
        }

        internal override Row Create(List<Row> list)
        {
            return new Row(Area.Sheet, list);
        }

        internal override void SetIndex(Row line, int index)
        {
            line.Index = index;
        }
    }

    /// <summary>
    /// Столбцы области.
    /// </summary>
    public class Columns : Lines<Column>
    {
        internal Columns(Area area)
            : base(area, area.ColumnList)
        {
        }

        internal override Column Create(List<Column> list)
        {
            return new Column(Area.Sheet, list, list == Area.Sheet.HeaderColumnList);
        }

        internal override void SetIndex(Column line, int index)
        {
            line.Index = index;
        }

        internal override void Forget(Column line)
        {
            base.Forget(line);
            Area.Sheet.ForgetColumn(line);
        }
    }

    /// <summary>
    /// Строка листа или заголовка столбцов; хранит свои ячейки.
    /// </summary>
    public class Row
    {
        internal readonly SheetView Sheet;
        internal readonly List<Row> List;
        internal readonly Dictionary<Column, Cell> CellMap = new Dictionary<Column, Cell>();

        private float _height = SheetView.DefaultRowHeight;
        private bool _visible = true;
        private string _label;

        internal Row(SheetView sheet, List<Row> list)
        {
            Sheet = sheet;
            List = list;
            Index = -1;
        }

        /// <summary>
        /// Индекс строки; -1 у строки вне листа.
        /// </summary>
        public int Index { get; internal set; }

        public object Tag { get; set; }

        public float Height
        {
            get { return _height; }
            set
            {
                _height = value;
                Sheet.ViewChanged(true);
            }
        }

        public bool Visible
        {
            get { return _visible; }
            set
            {
                _visible = value;
                Sheet.ViewChanged(true);
            }
        }

        /// <summary>
        /// Подпись строки: текст последнего столбца заголовка строк.
        /// </summary>
        public string Label
        {
            get { return IsLabelled ? Sheet.RowHeader.Cells[Index, Sheet.HeaderColumnList.Count - 1].Text : _label; }
            set
            {
                if (IsLabelled)
                {
                    Sheet.RowHeader.Cells[Index, Sheet.HeaderColumnList.Count - 1].Text = value;
                }
                else
                {
                    _label = value;
                }
            }
        }

        private bool IsLabelled
        {
            get { return List == Sheet.RowList && Index >= 0 && Sheet.HeaderColumnList.Count > 0; }
        }

        /// <summary>
        /// Высота, при которой видно содержимое всех видимых ячеек строки.
        /// </summary>
        public float GetPreferredHeight()
        {
            int height = 0;
            Bitmap bitmap;
            using (Graphics g = SheetView.MeasureGraphics(out bitmap))
            using (bitmap)
            {
                foreach (Cell cell in CellMap.Values)
                {
                    if (cell.Column.Visible && cell.Column.Index >= 0)
                    {
                        height = Math.Max(height, cell.PreferredSize(g, new Size((int)cell.Column.Width, (int)_height)).Height);
                    }
                }
            }
            return height > 0 ? height : SheetView.DefaultRowHeight;
        }
    }

    /// <summary>
    /// Столбец листа или заголовка строк.
    /// </summary>
    public class Column
    {
        internal readonly SheetView Sheet;
        internal readonly List<Column> List;
        internal bool? LockedValue;
        internal CellHorizontalAlignment? HorizontalAlignmentValue;

        private float _width;
        private bool _visible = true;
        private bool _resizable = true;
        private BaseCellType _cellType;
        private string _styleName;
        private string _label;

        internal Column(SheetView sheet, List<Column> list, bool header)
        {
            Sheet = sheet;
            List = list;
            Index = -1;
            _width = header ? SheetView.DefaultHeaderColumnWidth : SheetView.DefaultColumnWidth;
        }

        /// <summary>
        /// Индекс столбца; -1 у столбца вне листа.
        /// </summary>
        public int Index { get; internal set; }

        public float Width
        {
            get { return _width; }
            set
            {
                _width = value;
                Sheet.ViewChanged(true);
            }
        }

        public bool Visible
        {
            get { return _visible; }
            set
            {
                _visible = value;
                Sheet.ViewChanged(true);
            }
        }

        public bool Resizable
        {
            get { return _resizable; }
            set
            {
                _resizable = value;
                Sheet.ViewChanged(true);
            }
        }

        /// <summary>
        /// Тип ячеек столбца, у которых нет своего типа.
        /// </summary>
        public BaseCellType CellType
        {
            get { return _cellType; }
            set
            {
                _cellType = value;
                Sheet.ViewChanged(false);
            }
        }

        public string StyleName
        {
            get { return _styleName; }
            set
            {
                _styleName = value;
                Sheet.ViewChanged(false);
            }
        }

        public bool Locked
        {
            get
            {
                NamedStyle style = Sheet.FindStyle(_styleName);
                return LockedValue ?? (style != null ? style.LockedValue : null) ?? false;
            }
            set
            {
                LockedValue = value;
                Sheet.ViewChanged(false);
            }
        }

        public CellHorizontalAlignment HorizontalAlignment
        {
            get { return HorizontalAlignmentValue ?? CellHorizontalAlignment.General; }
            set
            {
                HorizontalAlignmentValue = value;
                Sheet.ViewChanged(false);
            }
        }

        /// <summary>
        /// Подпись столбца: текст строки заголовка с автотекстом (ColumnHeaderAutoTextIndex).
        /// </summary>
        public string Label
        {
            get { return IsLabelled ? Sheet.ColumnHeader.Cells[Sheet.LabelRow, Index].Text : _label; }
            set
            {
                if (IsLabelled)
                {
                    Sheet.ColumnHeader.Cells[Sheet.LabelRow, Index].Text = value;
                }
                else
                {
                    _label = value;
                }
            }
        }

        private bool IsLabelled
        {
            get { return List == Sheet.ColumnList && Index >= 0 && Sheet.HeaderRowList.Count > 0; }
        }

        /// <summary>
        /// Ширина, при которой видно содержимое всех ячеек столбца, включая заголовок.
        /// </summary>
        public float GetPreferredWidth()
        {
            int width = 0;
            var rows = new List<Row>(Sheet.RowList);
            if (List == Sheet.ColumnList)
            {
                rows.AddRange(Sheet.HeaderRowList);
            }
            Bitmap bitmap;
            using (Graphics g = SheetView.MeasureGraphics(out bitmap))
            using (bitmap)
            {
                foreach (Row row in rows)
                {
                    Cell cell;
                    if (row.Visible && row.CellMap.TryGetValue(this, out cell))
                    {
                        width = Math.Max(width, cell.PreferredSize(g, new Size(10000, (int)row.Height)).Width);
                    }
                }
            }
            return width;
        }
    }

    /// <summary>
    /// Ячейка: значение, тип, блокировка, стиль, примечание, объединение.
    /// Свойства, не заданные ячейке, берутся из её стиля, затем из столбца и его стиля, затем из стиля области.
    /// </summary>
    public class Cell
    {
        private readonly Area _area;
        private object _value;
        private bool? _locked;
        private BaseCellType _cellType;
        private string _styleName;
        private Color? _backColor;
        private CellHorizontalAlignment? _horizontalAlignment;
        private CellVerticalAlignment? _verticalAlignment;
        private string _note;
        private int _rowSpan = 1;
        private int _columnSpan = 1;

        internal Cell(Area area, Row row, Column column)
        {
            _area = area;
            Row = row;
            Column = column;
        }

        public Row Row { get; }

        public Column Column { get; }

        public Cells Parent
        {
            get { return _area.Cells; }
        }

        public object Tag { get; set; }

        /// <summary>
        /// Значение; его изменение в области данных поднимает SheetView.CellChanged.
        /// </summary>
        public object Value
        {
            get { return _value; }
            set
            {
                if (Equals(_value, value))
                {
                    return;
                }
                _value = value;
                _area.Sheet.OnCellChanged(_area, this);
            }
        }

        public string Text
        {
            get { return PaintType.Format(_value); }
            // In this stub, setting the text stores the string itself as the value through Value.
            // In FarPoint Spread, the text is parsed by the cell's type, so a numeric cell there
            // receives a number rather than the string.
            set { Value = value; }
        }

        /// <summary>
        /// Собственный тип ячейки (null, если не задан).
        /// </summary>
        public BaseCellType CellType
        {
            get { return _cellType; }
            set
            {
                _cellType = value;
                Changed();
            }
        }

        /// <summary>
        /// Редактор ячейки — её действующий тип.
        /// </summary>
        public IEditor Editor
        {
            get { return EditType; }
        }

        public bool Locked
        {
            get { return _locked ?? Pick(null, s => s.LockedValue, Column.LockedValue) ?? false; }
            set
            {
                _locked = value;
                Changed();
            }
        }

        /// <summary>
        /// Именованный стиль; его смена сбрасывает собственные тип, блокировку, цвет и выравнивание ячейки.
        /// </summary>
        public string StyleName
        {
            get { return _styleName; }
            set
            {
                _styleName = value;
                _locked = null;
                _cellType = null;
                _backColor = null;
                _horizontalAlignment = null;
                _verticalAlignment = null;
                Changed();
            }
        }

        public Color BackColor
        {
            get { return Pick(_backColor, s => s.BackColorValue, null) ?? Color.Empty; }
            set
            {
                _backColor = value;
                Changed();
            }
        }

        public CellHorizontalAlignment HorizontalAlignment
        {
            get { return Pick(_horizontalAlignment, s => s.HorizontalAlignmentValue, Column.HorizontalAlignmentValue) ?? CellHorizontalAlignment.General; }
            set
            {
                _horizontalAlignment = value;
                Changed();
            }
        }

        public CellVerticalAlignment VerticalAlignment
        {
            get { return Pick(_verticalAlignment, s => s.VerticalAlignmentValue, null) ?? CellVerticalAlignment.General; }
            set
            {
                _verticalAlignment = value;
                Changed();
            }
        }

        public string Note
        {
            get { return _note ?? string.Empty; }
            set
            {
                _note = value;
                Changed();
            }
        }

        public Size NoteIndicatorSize { get; set; }

        public int RowSpan
        {
            get { return _rowSpan; }
            set
            {
                _rowSpan = value;
                Spanned();
            }
        }

        public int ColumnSpan
        {
            get { return _columnSpan; }
            set
            {
                _columnSpan = value;
                Spanned();
            }
        }

        /// <summary>
        /// Тип, которым ячейка редактируется: свой или (в области данных) столбца.
        /// </summary>
        internal BaseCellType EditType
        {
            get { return _cellType ?? (_area.IsData ? Column.CellType : null); }
        }

        /// <summary>
        /// Тип, которым ячейка рисуется: свой, столбца, форматтер стиля или обычный текст.
        /// </summary>
        internal BaseCellType PaintType
        {
            get { return EditType ?? PickRef(s => s.Formatter as BaseCellType) ?? BaseCellType.General; }
        }

        internal bool IsData
        {
            get { return _area.IsData; }
        }

        /// <summary>
        /// Закрыта ли ячейка объединённой с ней ячейкой.
        /// </summary>
        internal bool IsCovered
        {
            get
            {
                foreach (Cell span in _area.Sheet.SpanCells)
                {
                    if (span != this && span._area == _area && span.Row.Index >= 0 && span.Column.Index >= 0
                        && Row.Index >= span.Row.Index && Row.Index < span.Row.Index + span._rowSpan
                        && Column.Index >= span.Column.Index && Column.Index < span.Column.Index + span._columnSpan)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        internal IBorder Border
        {
            get { return PickRef(s => s.Border); }
        }

        internal NoteStyle NoteStyle
        {
            get { return Pick(null, s => s.NoteStyleValue, null) ?? NoteStyle.RedTriangleNote; }
        }

        internal NoteIndicatorPosition NoteIndicatorPosition
        {
            get { return Pick(null, s => s.NoteIndicatorPositionValue, null) ?? NoteIndicatorPosition.UpperRight; }
        }

        internal Color NoteIndicatorColor
        {
            get { return Pick(null, s => s.NoteIndicatorColorValue, null) ?? Color.Red; }
        }

        /// <summary>
        /// Внешний вид ячейки для рисования и измерения.
        /// </summary>
        internal Appearance GetAppearance()
        {
            Color? back = Pick(_backColor, s => s.BackColorValue, null);
            return new Appearance
            {
                Font = PickRef(s => s.Font) ?? Control.DefaultFont,
                BackColor = back ?? (_area.IsData ? SystemColors.Window : SystemColors.Control),
                ForeColor = Pick(null, s => s.ForeColorValue, null) ?? SystemColors.ControlText,
                HorizontalAlignment = HorizontalAlignment,
                VerticalAlignment = VerticalAlignment,
                CellPadding = Pick(null, s => s.CellPaddingValue, null) ?? new CellPadding(1)
            };
        }

        internal Size PreferredSize(Graphics g, Size size)
        {
            return PaintType.GetPreferredSize(g, size, GetAppearance(), _value, 1f);
        }

        /// <summary>
        /// Значение по порядку: своё, стиль ячейки, столбец, стиль столбца, стиль области.
        /// </summary>
        private T? Pick<T>(T? own, Func<NamedStyle, T?> fromStyle, T? fromColumn) where T : struct
        {
            if (own.HasValue)
            {
                return own;
            }
            NamedStyle style = _area.Sheet.FindStyle(_styleName);
            T? value = style != null ? fromStyle(style) : null;
            if (value.HasValue)
            {
                return value;
            }
            if (fromColumn.HasValue && _area.IsData)
            {
                return fromColumn;
            }
            style = _area.IsData ? _area.Sheet.FindStyle(Column.StyleName) : null;
            value = style != null ? fromStyle(style) : null;
            if (value.HasValue)
            {
                return value;
            }
            style = _area.Sheet.FindStyle(_area.DefaultStyleName);
            return style != null ? fromStyle(style) : null;
        }

        private T PickRef<T>(Func<NamedStyle, T> fromStyle) where T : class
        {
            foreach (string name in new[] { _styleName, _area.IsData ? Column.StyleName : null, _area.DefaultStyleName })
            {
                NamedStyle style = _area.Sheet.FindStyle(name);
                T value = style != null ? fromStyle(style) : null;
                if (value != null)
                {
                    return value;
                }
            }
            return null;
        }

        private void Changed()
        {
            _area.Sheet.ViewChanged(false);
        }

        private void Spanned()
        {
            if (_rowSpan > 1 || _columnSpan > 1)
            {
                _area.Sheet.SpanCells.Add(this);
            }
            else
            {
                _area.Sheet.SpanCells.Remove(this);
            }
            Changed();
        }
    }

    /// <summary>
    /// Именованный стиль. Стиль, созданный от родительского, получает копию его свойств.
    /// </summary>
    public class NamedStyle
    {
        internal Color? BackColorValue;
        internal Color? ForeColorValue;
        internal CellHorizontalAlignment? HorizontalAlignmentValue;
        internal CellVerticalAlignment? VerticalAlignmentValue;
        internal CellPadding? CellPaddingValue;
        internal NoteStyle? NoteStyleValue;
        internal NoteIndicatorPosition? NoteIndicatorPositionValue;
        internal Color? NoteIndicatorColorValue;
        internal bool? LockedValue;

        public NamedStyle(string name)
        {
            Name = name;
        }

        public NamedStyle(string name, string parent, NamedStyle parentStyle)
            : this(name)
        {
            Parent = parent;
            if (parentStyle != null)
            {
                Font = parentStyle.Font;
                Formatter = parentStyle.Formatter;
                Border = parentStyle.Border;
                BackColorValue = parentStyle.BackColorValue;
                ForeColorValue = parentStyle.ForeColorValue;
                HorizontalAlignmentValue = parentStyle.HorizontalAlignmentValue;
                VerticalAlignmentValue = parentStyle.VerticalAlignmentValue;
                CellPaddingValue = parentStyle.CellPaddingValue;
                NoteStyleValue = parentStyle.NoteStyleValue;
                NoteIndicatorPositionValue = parentStyle.NoteIndicatorPositionValue;
                NoteIndicatorColorValue = parentStyle.NoteIndicatorColorValue;
                LockedValue = parentStyle.LockedValue;
            }
        }

        public string Name { get; }

        public string Parent { get; }

        public Font Font { get; set; }

        public IFormatter Formatter { get; set; }

        public IBorder Border { get; set; }

        public Color BackColor
        {
            get { return BackColorValue ?? Color.Empty; }
            set { BackColorValue = value; }
        }

        public Color ForeColor
        {
            get { return ForeColorValue ?? Color.Empty; }
            set { ForeColorValue = value; }
        }

        public CellHorizontalAlignment HorizontalAlignment
        {
            get { return HorizontalAlignmentValue ?? CellHorizontalAlignment.General; }
            set { HorizontalAlignmentValue = value; }
        }

        public CellVerticalAlignment VerticalAlignment
        {
            get { return VerticalAlignmentValue ?? CellVerticalAlignment.General; }
            set { VerticalAlignmentValue = value; }
        }

        public CellPadding CellPadding
        {
            get { return CellPaddingValue ?? new CellPadding(0); }
            set { CellPaddingValue = value; }
        }

        public NoteStyle NoteStyle
        {
            get { return NoteStyleValue ?? NoteStyle.RedTriangleNote; }
            set { NoteStyleValue = value; }
        }

        public NoteIndicatorPosition NoteIndicatorPosition
        {
            get { return NoteIndicatorPositionValue ?? NoteIndicatorPosition.UpperRight; }
            set { NoteIndicatorPositionValue = value; }
        }

        public Color NoteIndicatorColor
        {
            get { return NoteIndicatorColorValue ?? Color.Red; }
            set { NoteIndicatorColorValue = value; }
        }

        public bool Locked
        {
            get { return LockedValue ?? false; }
            set { LockedValue = value; }
        }
    }

    public class NamedStyleCollection
    {
        private readonly List<NamedStyle> _styles = new List<NamedStyle>();

        public void Add(NamedStyle style)
        {
            _styles.Add(style);
        }

        /// <summary>
        /// Стиль по имени или null.
        /// </summary>
        public NamedStyle Find(string name)
        {
            return _styles.Find(s => s.Name == name);
        }
    }

    /// <summary>
    /// Преобразует значение ячейки в текст.
    /// </summary>
    public interface IFormatter
    {
        string Format(object value);
    }

    /// <summary>
    /// Внешний вид ячейки при рисовании.
    /// </summary>
    public class Appearance
    {
        public Font Font { get; set; }

        public Color BackColor { get; set; }

        public Color ForeColor { get; set; }

        public CellHorizontalAlignment HorizontalAlignment { get; set; }

        public CellVerticalAlignment VerticalAlignment { get; set; }

        public CellPadding CellPadding { get; set; }
    }

    /// <summary>
    /// Отступ содержимого от краёв ячейки.
    /// </summary>
    public struct CellPadding
    {
        public CellPadding(int all)
        {
            Left = Top = Right = Bottom = all;
        }

        public int Left { get; }

        public int Top { get; }

        public int Right { get; }

        public int Bottom { get; }
    }

    public enum CellHorizontalAlignment
    {
        General,
        Left,
        Center,
        Right,
        Justify
    }

    public enum CellVerticalAlignment
    {
        General,
        Top,
        Center,
        Bottom,
        Justify
    }

    public enum HeaderAutoText
    {
        Blank,
        Numbers,
        Letters
    }

    public enum NoteStyle
    {
        RedTriangleNote,
        CellMouseOver
    }

    public enum NoteIndicatorPosition
    {
        UpperRight,
        UpperLeft
    }

    public delegate void SheetViewEventHandler(object sender, SheetViewEventArgs e);

    public class SheetViewEventArgs : EventArgs
    {
        public SheetViewEventArgs(SheetView view, int row, int column)
        {
            View = view;
            Row = row;
            Column = column;
        }

        public SheetView View { get; }

        public int Row { get; }

        public int Column { get; }
    }

    public delegate void LeaveCellEventHandler(object sender, LeaveCellEventArgs e);

    /// <summary>
    /// Уход из ячейки; Cancel оставляет пользователя в ней.
    /// </summary>
    public class LeaveCellEventArgs : EventArgs
    {
        public LeaveCellEventArgs(SheetView view, int row, int column)
        {
            View = view;
            Row = row;
            Column = column;
        }

        public SheetView View { get; }

        public int Row { get; }

        public int Column { get; }

        public bool Cancel { get; set; }
    }

    public delegate void CellClickEventHandler(object sender, CellClickEventArgs e);

    public class CellClickEventArgs : EventArgs
    {
        public CellClickEventArgs(SheetView view, int row, int column, MouseButtons button, bool rowHeader, bool columnHeader)
        {
            View = view;
            Row = row;
            Column = column;
            Button = button;
            RowHeader = rowHeader;
            ColumnHeader = columnHeader;
        }

        public SheetView View { get; }

        public int Row { get; }

        public int Column { get; }

        public MouseButtons Button { get; }

        public bool RowHeader { get; }

        public bool ColumnHeader { get; }
    }

    public delegate void EditorNotifyEventHandler(object sender, EditorNotifyEventArgs e);

    /// <summary>
    /// Нажатие кнопки в ячейке.
    /// </summary>
    public class EditorNotifyEventArgs : EventArgs
    {
        public EditorNotifyEventArgs(SheetView view, int row, int column)
        {
            View = view;
            Row = row;
            Column = column;
        }

        public SheetView View { get; }

        public int Row { get; }

        public int Column { get; }
    }
}
