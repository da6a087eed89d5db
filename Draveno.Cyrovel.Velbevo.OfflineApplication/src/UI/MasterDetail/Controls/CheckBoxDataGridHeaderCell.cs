/*
 * Column header cell that paints the normal header and then draws a checkbox centered over it,
 * checked according to CheckAll.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.UI.MasterDetail.Controls
{
    /// <summary>
    /// Заголовок колонки отметок с флажком "отметить все": флажок переключает и отметку строк
    /// по нему ставит обработчик нажатия на заголовок колонки
    /// </summary>
    public class CheckBoxDataGridHeaderCell : DataGridViewColumnHeaderCell
    {
        /// <summary>
        /// Side of the checkbox in pixels.
        /// </summary>
        private const int BOX_SIZE = 13;

        private bool _checkAll;

        /// <summary>
        /// Флажок "отметить все"
        /// </summary>
        public bool CheckAll
        {
            get { return _checkAll; }
            set
            {
                _checkAll = value;
                // Without a grid the value is only stored; once the cell is attached, the whole
                // grid is invalidated so the header repaints with the new state.
                if (DataGridView != null)
                {
                    DataGridView.Invalidate();
                }
            }
        }

        protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex,
            DataGridViewElementStates dataGridViewElementState, object value, object formattedValue, string errorText,
            DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
        {
            base.Paint(graphics, clipBounds, cellBounds, rowIndex, dataGridViewElementState, value, formattedValue, errorText,
                cellStyle, advancedBorderStyle, paintParts);
            // The box is centered by integer halving: for a 100x24 cell it starts (100-13)/2 = 43
            // pixels right and (24-13)/2 = 5 pixels down from the cell corner.
            var box = new Rectangle(cellBounds.X + (cellBounds.Width - BOX_SIZE) / 2, cellBounds.Y + (cellBounds.Height - BOX_SIZE) / 2,
                BOX_SIZE, BOX_SIZE);
            ControlPaint.DrawCheckBox(graphics, box, CheckAll ? ButtonState.Checked : ButtonState.Normal);
        }
    }
}
