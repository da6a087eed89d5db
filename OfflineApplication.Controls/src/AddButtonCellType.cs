/*
 * Draws a spreadsheet cell with a small square button on its right edge and a word-wrapped label
 * in the rest of the cell. The button shows "+" when IsTop is set and "-" when it is not, and the
 * label text comes from LabelText. Size requests and painting share one TextCellType that is
 * created on first use, so the label is measured and drawn the same way. When the button's editor
 * control opens, its caption gets either the label or a fixed word added to it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using Appearance = FarPoint.Win.Spread.Appearance;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Controls.ReportEditor
{
    public class AddButtonCellType : ButtonCellType
    {
        /// <summary>
        /// Created by whichever of GetPreferredSize or PaintCell runs first, then reused by both.
        /// </summary>
        private TextCellType _text;

        public string LabelText { get; set; }
        public bool IsTop { get; set; }

        public override Size GetPreferredSize(Graphics g, Size size, Appearance appearance, object value, float zoomFactor)
        {
            // The text cell type is created on the first size request. PaintCell makes the
            // same check, so it does not rely on GetPreferredSize having run first.
            if (_text == null)
            {
                _text = new TextCellType {WordWrap = true};
                _text.SetEditorValue(LabelText);
            }
            // The label is measured in the width left after the 20-pixel button, so a 200-pixel
            // cell measures text at 180. The height is raised to at least 20 so the button always
            // fits.
            Size preferred = _text.GetPreferredSize(g,new Size(size.Width - 20, size.Height), appearance, LabelText, zoomFactor);
            return new Size(preferred.Width, Math.Max(preferred.Height, 20));
        }

        /// <summary>
        /// Until a size or paint request has created the text cell type, the button's own editor
        /// size is used.
        /// </summary>
        public override Size GetPreferredSize(Control editor)
        {
            if (_text == null)
            {
                return base.GetPreferredSize(editor);
            }
            return _text.GetPreferredSize(editor);
        }

        public override void PaintCell(Graphics g, Rectangle r, Appearance appearance, object value, bool isSelected, bool isLocked, float zoomFactor)
        {
            GraphicsState gState = g.Save();
            CellPadding cp = appearance.CellPadding;

            // The caption is set again on every paint, so a change to IsTop shows at the next
            // repaint.
            Text = IsTop ? "+" : "-";

            Rectangle rButton = new Rectangle(r.X + r.Width - 20, r.Y, 20, r.Height);
            
            appearance.HorizontalAlignment = CellHorizontalAlignment.Center;
            appearance.VerticalAlignment = CellVerticalAlignment.Center;
            // The button is centred with no padding. The padding saved in cp is put back for the
            // label. The appearance object is changed in place and keeps left/top alignment after
            // this call.
            appearance.CellPadding = new CellPadding(0);
            
            base.PaintCell(g, rButton, appearance, value, isSelected, isLocked, zoomFactor);
            if (_text == null)
            {
                _text = new TextCellType {WordWrap = true};
            }
            // The editor value is set on every paint, so a new LabelText is drawn without
            // rebuilding the text cell type.
            _text.SetEditorValue(LabelText);
            
            Rectangle rText = new Rectangle(r.X, r.Y, r.Width - 20, r.Height);
            appearance.HorizontalAlignment = CellHorizontalAlignment.Left;
            appearance.VerticalAlignment = CellVerticalAlignment.Top;
            appearance.CellPadding = cp;
            _text.PaintCell(g, rText, appearance, LabelText, isSelected, isLocked, zoomFactor);

            // Puts back the graphics state saved at entry, so changes made while painting the
            // button or the label do not reach later drawing.
            g.Restore(gState);
        }

        public override void InitializeEditorControl(Control control, Appearance appearance, float zoomFactor)
        {
            appearance.VerticalAlignment = CellVerticalAlignment.Center;
            appearance.HorizontalAlignment = CellHorizontalAlignment.Center;
            base.InitializeEditorControl(control, appearance, zoomFactor);
            if (IsTop)
            {
                // The text is added after whatever caption the base button editor has set.
                control.Text = control.Text + " " + LabelText;
            }
            else
            {
                control.Text = control.Text + " удалить";
            }
        }
    }
}
