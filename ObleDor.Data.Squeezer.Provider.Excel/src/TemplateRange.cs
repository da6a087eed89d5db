/*
 * Holds a contiguous block of template rows between two markup tags, from startRow to endRow
 * inclusive, and wraps each row in a TemplateRow that reads cells through this range's worksheet.
 */
using Aspose.Cells;

namespace ObleDor.Data.Squeezer.Provider.Excel {
	internal class TemplateRange {
		//**********
		//Properties
		//**********
		#region Properties

		internal TemplateElement _ownerElement;

		internal Range _range;

		internal TemplateRow[] _rows;

		#endregion

		//*******
		//Methods 
		//*******
		#region Methods

		internal TemplateRange(TemplateElement ownerElement, int startRow, int endRow) {
			this._ownerElement = ownerElement;
			this._range = ownerElement._ownerWorksheet.GetRange(startRow, endRow);
			this._rows = new TemplateRow[endRow - startRow + 1];
			for (int i = 0; startRow + i <= endRow; i++) {
				this._rows[i] = new TemplateRow(this, i + startRow);
			}
		}

		#endregion
	}
}
