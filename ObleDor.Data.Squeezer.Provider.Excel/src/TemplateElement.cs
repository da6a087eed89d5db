/*
 * Builds a tree from markup tags on worksheet rows: each element takes its opening tag, adds
 * untagged row spans as ranges and nested tags as child elements, and stops at a closing tag. The
 * shared ref row counter passes position between recursive calls and ends on the closing tag's
 * row.
 */
using System;
using System.Collections;

namespace ObleDor.Data.Squeezer.Provider.Excel {
	internal class TemplateElement {
		//**********
		//Properties
		//**********
		#region Properties

		internal TemplateWorksheet _ownerWorksheet;
		internal TemplateElement _parent;
		internal string _expression;

		/// <summary>
		/// Holds ranges and nested elements in row order.
		/// </summary>
		internal ArrayList _children = new ArrayList();

		#endregion

		//*******
		//Methods 
		//*******
		#region Methods

		internal TemplateElement(TemplateWorksheet ownerWorksheet, TemplateElement parent, ref int currentRow) {
			this._ownerWorksheet = ownerWorksheet;
			this._parent = parent;
			this._expression = ownerWorksheet.GetMarkupTag(currentRow);
			int nextRow = currentRow + 1;
			string nextMarkupTag = ownerWorksheet.GetMarkupTag(nextRow);
			// Rows with no tag are skipped. A closing tag still missing past the last row is an error.
			while (true) {
				if (nextMarkupTag == null) {
					if (nextRow > ownerWorksheet._worksheet.Cells.MaxRow)
						throw new Exception("Unable to locate closing tag of <" + this._expression + ">.");
					nextRow++;
					nextMarkupTag = ownerWorksheet.GetMarkupTag(nextRow);
					continue;
				}
				// Example: tag at row 3, next tag at row 6 gives a range of rows 4 to 5; a tag at
				// row 4 adds none.
				if (nextRow > currentRow + 1) {
					this._children.Add(new TemplateRange(this, currentRow + 1, nextRow - 1));
				}
				currentRow = nextRow;
				// Any tag starting with "/" closes this element; it is not matched against the
				// opening expression.
				if (nextMarkupTag.StartsWith("/")) {
					return;
				}
				this._children.Add(new TemplateElement(ownerWorksheet, this, ref currentRow));
				// The child has left currentRow on its closing tag, so scanning resumes on the row
				// after it.
				nextRow = currentRow + 1;
				nextMarkupTag = ownerWorksheet.GetMarkupTag(nextRow);
			}
		}

		#endregion
	}
}
