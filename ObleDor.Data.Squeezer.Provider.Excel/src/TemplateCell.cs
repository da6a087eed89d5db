/*
 * Splits one template cell into literal text and bracketed expressions, then renders it into a
 * destination cell. The constructor cuts the cell text at each balanced [ … ] span, which may
 * contain nested brackets, into TemplateText pieces. It also records the merge span when the cell
 * is the top-left cell of a merged area. Render writes the pieces in order, merges the destination
 * to the same span and finally applies the template cell's style.
 */
using System.Collections;
using System.Text.RegularExpressions;
using System.Xml.XPath;
using Aspose.Cells;

namespace ObleDor.Data.Squeezer.Provider.Excel {
	internal class TemplateCell {
		//******
		//Fields
		//******
		#region Fields

		private static readonly Regex _expressionRegex = new Regex(@"\[(?>[^\[\]\n]+|\[(?<d>)|\](?<-d>))*(?(d)(?!))\]", RegexOptions.Compiled);

		#endregion

		//**********
		//Properties
		//**********
		#region Properties

		internal TemplateRow _ownerRow;
		/// <summary>
		/// Absolute column index in the template sheet; the rendered cell goes into the same column
		/// of the output row.
		/// </summary>
		internal int _columnIndex;

		internal Cell _cell;

		internal TemplateText[] _texts;

		/// <summary>
		/// Size of the merged area this cell starts; both stay 1 when the cell is not the top-left
		/// cell of a merged area.
		/// </summary>
		internal int _columnSpan = 1;
		internal int _rowSpan = 1;

		/// <summary>
		/// The result is Found if any piece is Found; otherwise it is the first non-None result, or
		/// None when every piece returns None or the cell has no text.
		/// </summary>
		public XmlSearchResult Render(Worksheet dstWorksheet, Cell dst, XPathNavigator data) {
			XmlSearchResult fillResult = XmlSearchResult.None;
			if (this._texts != null) {
				foreach (TemplateText text in this._texts) {
					XmlSearchResult result = text.Render(dst, data);
					if (fillResult == XmlSearchResult.None || result == XmlSearchResult.Found) {
						fillResult = result;
					}
				}
			}
			if (this._rowSpan > 1 || this._columnSpan > 1) {
				dstWorksheet.Cells.Merge(dst.Row, dst.Column, this._rowSpan, this._columnSpan);
			}
			// The style is applied last, after values and merging, so the template's formatting is
			// what remains on the cell.
			dst.SetStyle(Global.CopyStyle(dst.GetStyle(), this._cell.GetStyle()));
			return fillResult;
		}

		#endregion

		//*******
		//Methods
		//*******
		#region Methods

		public TemplateCell(TemplateRow ownerRow, int columnIndex) {
			this._ownerRow = ownerRow;
			this._columnIndex = columnIndex;
			this._cell = ownerRow._ownerRange._range.Worksheet.Cells[ownerRow._row.Index, columnIndex];
			if (!string.IsNullOrEmpty(this._cell.StringValue)) {
				ArrayList texts = new ArrayList();
				int nextTextStartIndex = 0;
				// Example: "Total: [sum(x)] EUR" gives the literal "Total: ", the expression
				// "sum(x)" and the literal " EUR".
				Match match = _expressionRegex.Match(this._cell.StringValue);
				while (match.Success) {
					int brakets = 0;
					string text = match.Value;
					for (int i = 0; i < text.Length; i++) {
						char ch = text[i];
						if (ch == '[') {
							brakets++;
						} else if (ch == ']') {
							brakets--;
						}
					}
					// The pattern matches balanced brackets only, so nothing is skipped here; a
					// skipped span would stay in the following literal text.
					if (brakets != 0) {
						match = match.NextMatch();
						continue;
					}
					// Literal text between the end of the previous match and the start of this one
					// becomes its own piece.
					if (match.Index > nextTextStartIndex) {
						texts.Add(new TemplateText(this, nextTextStartIndex, match.Index - nextTextStartIndex));
					}
					// Only the outer brackets are removed; inner brackets stay part of the
					// expression.
					texts.Add(new TemplateText(this, match.Value.Substring(1, match.Value.Length - 2)));
					nextTextStartIndex = match.Index + match.Length;
					match = match.NextMatch();
				}
				if (nextTextStartIndex < this._cell.StringValue.Length) {
					texts.Add(new TemplateText(this, nextTextStartIndex, this._cell.StringValue.Length - nextTextStartIndex));
				}
				this._texts = (TemplateText[])texts.ToArray(typeof(TemplateText));
			}
			// Every merged area of the template sheet is scanned, and only an area whose top-left
			// cell is this cell sets the spans.
			foreach (CellArea area in ownerRow._ownerRange._range.Worksheet.Cells.MergedCells) {
				if (area.StartColumn == this._cell.Column && area.StartRow == this._cell.Row) {
					this._columnSpan = area.EndColumn - area.StartColumn + 1;
					this._rowSpan = area.EndRow - area.StartRow + 1;
				}
			}
		}

		#endregion
	}
}
