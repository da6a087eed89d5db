/*
 * Names the two kinds of value a report editor cell holds: number or text.
 */
using System.Windows.Forms;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Controls.ReportEditor
{
    /// <summary>
    /// Тип ячейки
    /// </summary>
    public enum CellFormatType
    { 
        Number,
        Text
    }
}
