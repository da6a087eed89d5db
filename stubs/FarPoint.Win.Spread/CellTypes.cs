// Стоит вместо: FarPoint.Win.Spread.CellType — типы ячеек FarPoint Spread (текст, кнопка, список, переключатели,
// ячейка с выпадающим редактором): рисование, измерение и шаги редактирования, которые вызывает FpSpread.
namespace FarPoint.Win.Spread.CellType
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using Appearance = FarPoint.Win.Spread.Appearance;

    /// <summary>
    /// Редактор ячейки.
    /// </summary>
    public interface IEditor
    {
        /// <summary>
        /// Ввод в ячейку закончен, значение записано в ячейку.
        /// </summary>
        event EventHandler EditingStopped;
    }

    /// <summary>
    /// Выпадающий редактор ячейки (форма выбора значения).
    /// </summary>
    public interface ISubEditor
    {
        event EventHandler ValueChanged;

        event EventHandler CloseUp;

        Control GetSubEditorControl();

        Size GetPreferredSize();

        Point GetLocation(Rectangle rect);

        object GetValue();

        void SetValue(object value);
    }

    /// <summary>
    /// Основа типов ячеек: рисует и измеряет значение как текст, хранит значение редактора.
    /// </summary>
    public abstract class BaseCellType : IEditor, IFormatter
    {
        /// <summary>
        /// Тип ячеек, у которых тип не задан.
        /// </summary>
        internal static readonly BaseCellType General = new TextCellType();

        private object _editorValue;

        public event EventHandler EditingStopped;

        /// <summary>
        /// zoomFactor is ignored here and in GetPreferredSize: text is drawn and measured in the
        /// appearance font at its own size. FarPoint Spread scales cell painting by the sheet's
        /// zoom factor.
        /// </summary>
        public virtual void PaintCell(Graphics g, Rectangle r, Appearance appearance, object value, bool isSelected, bool isLocked, float zoomFactor)
        {
            TextFormatFlags flags = Flags(appearance);
            CellPadding p = appearance.CellPadding;
            var inner = new Rectangle(r.X + p.Left, r.Y + p.Top, r.Width - p.Left - p.Right, r.Height - p.Top - p.Bottom);
            TextRenderer.DrawText(g, Format(value), appearance.Font, inner, appearance.ForeColor, flags);
        }

        public virtual Size GetPreferredSize(Graphics g, Size size, Appearance appearance, object value, float zoomFactor)
        {
            CellPadding p = appearance.CellPadding;
            string text = Format(value);
            var proposed = new Size(Math.Max(1, size.Width - p.Left - p.Right), int.MaxValue);
            Size measured = TextRenderer.MeasureText(g, text.Length == 0 ? " " : text, appearance.Font, proposed, Flags(appearance));
            return new Size((text.Length == 0 ? 0 : measured.Width) + p.Left + p.Right + 2, measured.Height + p.Top + p.Bottom + 2);
        }

        public virtual Size GetPreferredSize(Control editor)
        {
            return editor.PreferredSize;
        }

        /// <summary>
        /// Настраивает элемент ввода под внешний вид ячейки.
        /// </summary>
        public virtual void InitializeEditorControl(Control control, Appearance appearance, float zoomFactor)
        {
            control.Font = appearance.Font;
        }

        /// <summary>
        /// Объект, отвечающий за точку (x, y) ячейки (например, кнопку в ней), или null.
        /// </summary>
        public virtual object IsReservedLocation(Graphics g, int x, int y, Rectangle rc, Appearance appearance, object value, float zoomFactor)
        {
            return null;
        }

        public virtual bool IsValid(object value)
        {
            return true;
        }

        public virtual void StartEditing(EventArgs e, bool selectAll, bool autoClipboard)
        {
        }

        /// <summary>
        /// Завершает ввод; false оставляет ячейку в режиме ввода.
        /// </summary>
        public virtual bool StopEditing()
        {
            return true;
        }

        public virtual void SetEditorValue(object value)
        {
            _editorValue = value;
        }

        public virtual object GetEditorValue()
        {
            return _editorValue;
        }

        public virtual string Format(object value)
        {
            return Convert.ToString(value);
        }

        internal virtual bool WordWrapping
        {
            get { return false; }
        }

        internal void OnEditingStopped()
        {
            EditingStopped?.Invoke(this, EventArgs.Empty);
        }

        private TextFormatFlags Flags(Appearance appearance)
        {
            TextFormatFlags flags = TextFormatFlags.NoPrefix;
            switch (appearance.HorizontalAlignment)
            {
                case CellHorizontalAlignment.Center:
                    flags |= TextFormatFlags.HorizontalCenter;
                    break;
                case CellHorizontalAlignment.Right:
                    flags |= TextFormatFlags.Right;
                    break;
            }
            switch (appearance.VerticalAlignment)
            {
                case CellVerticalAlignment.General:
                case CellVerticalAlignment.Center:
                    flags |= TextFormatFlags.VerticalCenter;
                    break;
                case CellVerticalAlignment.Bottom:
                    flags |= TextFormatFlags.Bottom;
                    break;
            }
            // Выравнивание по ширине переносит строки, как и WordWrap.
            if (WordWrapping || appearance.HorizontalAlignment == CellHorizontalAlignment.Justify)
            {
                flags |= TextFormatFlags.WordBreak;
            }
            return flags;
        }
    }

    /// <summary>
    /// Ячейка, значение которой вводится; может иметь выпадающий редактор.
    /// </summary>
    public class EditBaseCellType : BaseCellType
    {
        /// <summary>
        /// Экранные границы редактируемой ячейки (для размещения выпадающего редактора).
        /// </summary>
        internal Rectangle EditorBounds;

        public bool ReadOnly { get; set; }

        public virtual ISubEditor SubEditor { get; set; }

        /// <summary>
        /// Показывает выпадающий редактор с текущим значением; выбранное в нём значение становится значением редактора.
        /// </summary>
        public void ShowSubEditor()
        {
            ISubEditor subEditor = SubEditor;
            if (subEditor == null)
            {
                return;
            }
            subEditor.SetValue(GetEditorValue());
            EventHandler changed = (sender, e) => SetEditorValue(subEditor.GetValue());
            subEditor.ValueChanged += changed;
            try
            {
                var form = subEditor.GetSubEditorControl() as Form;
                if (form != null)
                {
                    Size size = subEditor.GetPreferredSize();
                    if (!size.IsEmpty)
                    {
                        form.Size = size;
                    }
                    // Нулевая координата означает место по умолчанию: под ячейкой, от её левого края.
                    Point location = subEditor.GetLocation(EditorBounds);
                    form.StartPosition = FormStartPosition.Manual;
                    form.Location = new Point(location.X != 0 ? location.X : EditorBounds.Left, location.Y != 0 ? location.Y : EditorBounds.Bottom);
                    form.ShowDialog();
                }
            }
            finally
            {
                subEditor.ValueChanged -= changed;
            }
        }
    }

    /// <summary>
    /// Текстовая ячейка.
    /// </summary>
    public class TextCellType : EditBaseCellType
    {
        public bool WordWrap { get; set; }

        /// <summary>
        /// Наибольшая длина ввода (0 — без ограничения).
        /// </summary>
        public int MaxLength { get; set; }

        internal override bool WordWrapping
        {
            get { return WordWrap; }
        }
    }

    /// <summary>
    /// Ячейка-кнопка; нажатие поднимает FpSpread.ButtonClicked.
    /// </summary>
    public class ButtonCellType : BaseCellType
    {
        public string Text { get; set; }

        public override void PaintCell(Graphics g, Rectangle r, Appearance appearance, object value, bool isSelected, bool isLocked, float zoomFactor)
        {
            if (r.Width <= 0 || r.Height <= 0)
            {
                return;
            }
            ControlPaint.DrawButton(g, r, isLocked ? ButtonState.Inactive : ButtonState.Normal);
            base.PaintCell(g, r, appearance, Text, isSelected, isLocked, zoomFactor);
        }

        public override Size GetPreferredSize(Graphics g, Size size, Appearance appearance, object value, float zoomFactor)
        {
            Size textSize = base.GetPreferredSize(g, size, appearance, Text, zoomFactor);
            return new Size(textSize.Width + 8, textSize.Height + 4);
        }

        public override void InitializeEditorControl(Control control, Appearance appearance, float zoomFactor)
        {
            base.InitializeEditorControl(control, appearance, zoomFactor);
            control.Text = Text;
        }
    }

    public enum ListAlignment
    {
        AlignLeft,
        AlignRight
    }

    /// <summary>
    /// Ячейка со списком значений; при вводе список подсказывается.
    /// </summary>
    public class ComboBoxCellType : BaseCellType
    {
        public string[] Items { get; set; }

        public ListAlignment ListAlignment { get; set; }

        /// <summary>
        /// Сколько строк списка видно без прокрутки.
        /// </summary>
        public int MaxDrop { get; set; }

        public override void PaintCell(Graphics g, Rectangle r, Appearance appearance, object value, bool isSelected, bool isLocked, float zoomFactor)
        {
            int button = Math.Min(SystemInformation.VerticalScrollBarWidth, r.Width);
            base.PaintCell(g, new Rectangle(r.X, r.Y, r.Width - button, r.Height), appearance, value, isSelected, isLocked, zoomFactor);
            if (button > 0 && r.Height > 0)
            {
                ControlPaint.DrawComboButton(g, new Rectangle(r.Right - button, r.Y, button, r.Height), isLocked ? ButtonState.Inactive : ButtonState.Normal);
            }
        }
    }

    public enum RadioOrientation
    {
        Horizontal,
        Vertical
    }

    /// <summary>
    /// Что хранится в ячейке с переключателями: номер выбранного варианта или его текст.
    /// </summary>
    public enum EditorValue
    {
        Index,
        String
    }

    /// <summary>
    /// Ячейка с переключателями; щелчок выбирает вариант и поднимает EditorValueChanged.
    /// </summary>
    public class MultiOptionCellType : BaseCellType
    {
        private const int Glyph = 13;

        public RadioOrientation Orientation { get; set; }

        public string[] Items { get; set; }

        public EditorValue EditorValue { get; set; }

        public event EventHandler EditorValueChanged;

        public override void PaintCell(Graphics g, Rectangle r, Appearance appearance, object value, bool isSelected, bool isLocked, float zoomFactor)
        {
            string[] items = Items ?? new string[0];
            for (int i = 0; i < items.Length; i++)
            {
                Rectangle item = ItemBounds(r, i);
                bool isChecked = EditorValue == EditorValue.Index ? Equals(value, i) : Equals(value, items[i]);
                var glyph = new Rectangle(item.X + 2, item.Y + (item.Height - Glyph) / 2, Glyph, Glyph);
                ControlPaint.DrawRadioButton(g, glyph, isChecked ? ButtonState.Checked : ButtonState.Normal);
                base.PaintCell(g, new Rectangle(glyph.Right + 2, item.Y, Math.Max(0, item.Right - glyph.Right - 2), item.Height), appearance, items[i], isSelected, isLocked, zoomFactor);
            }
        }

        public override Size GetPreferredSize(Graphics g, Size size, Appearance appearance, object value, float zoomFactor)
        {
            int width = 0, height = 0;
            foreach (string item in Items ?? new string[0])
            {
                Size textSize = base.GetPreferredSize(g, size, appearance, item, zoomFactor);
                int itemWidth = Glyph + 4 + textSize.Width, itemHeight = Math.Max(Glyph + 2, textSize.Height);
                width = Orientation == RadioOrientation.Vertical ? Math.Max(width, itemWidth) : width + itemWidth;
                height = Orientation == RadioOrientation.Vertical ? height + itemHeight : Math.Max(height, itemHeight);
            }
            return new Size(width, height);
        }

        /// <summary>
        /// Номер варианта под точкой ячейки r или -1.
        /// </summary>
        internal int ItemAt(Rectangle r, Point point)
        {
            for (int i = 0; i < (Items ?? new string[0]).Length; i++)
            {
                if (ItemBounds(r, i).Contains(point))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Значение ячейки для выбранного варианта.
        /// </summary>
        internal object ValueOf(int index)
        {
            return EditorValue == EditorValue.Index ? (object)index : Items[index];
        }

        internal void OnEditorValueChanged()
        {
            EditorValueChanged?.Invoke(this, EventArgs.Empty);
        }

        private Rectangle ItemBounds(Rectangle r, int index)
        {
            int count = Items.Length;
            return Orientation == RadioOrientation.Vertical
                ? new Rectangle(r.X, r.Y + r.Height * index / count, r.Width, r.Height / count)
                : new Rectangle(r.X + r.Width * index / count, r.Y, r.Width / count, r.Height);
        }
    }
}
