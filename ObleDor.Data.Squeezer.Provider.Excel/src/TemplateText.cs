/*
 * Renders one piece of a template cell into a destination cell. The piece is either a literal
 * slice of the cell text or an XPath expression evaluated against the current data node. Pieces of
 * the same cell render in order into the same destination, and each appends to the text already
 * there, so a multi-piece cell is built up from left to right.
 */
using System;
using System.Text;
using System.Xml.XPath;

using Aspose.Cells;

namespace ObleDor.Data.Squeezer.Provider.Excel {
	public class TemplateText {
		//**********
		//Properties
		//**********
		#region Properties

		internal TemplateCell _ownerCell;
		internal int _startIndex;
		internal int _length;
		internal string _expression;

		#endregion

		//*******
		//Methods 
		//*******
		#region Methods

		internal XmlSearchResult Render(Cell dst, XPathNavigator data) {
			XmlSearchResult fillResult = XmlSearchResult.None;
			StringBuilder builder = new StringBuilder();
			// The whole template cell, format included, is pasted onto the destination, and then
			// the destination's previous value is restored so text from earlier pieces survives.
			Range src1 = this._ownerCell._cell.Worksheet.Cells.CreateRange(this._ownerCell._cell.Row, this._ownerCell._cell.Column, 1, 1);
			Range dst1 = dst.Worksheet.Cells.CreateRange(dst.Row, dst.Column, 1, 1);
			object dstValue = dst.Value;
			PasteOptions options = new PasteOptions { PasteType = PasteType.All };
			dst1.Copy(src1, options);
			dst.Value = dstValue;
			if (this._expression == null) {
				// A formula cell is re-created from its formula, preferring the R1C1 form so
				// relative references follow the new row.
				if (this._ownerCell._cell.IsFormula) {
					if (!string.IsNullOrEmpty(this._ownerCell._cell.R1C1Formula)) {
						dst.R1C1Formula = this._ownerCell._cell.R1C1Formula;
					} else {
						dst.Formula = this._ownerCell._cell.Formula;
					}
				} else if (this._startIndex != 0 || this._length < this._ownerCell._cell.StringValue.Length) {
					builder.Append(this._ownerCell._cell.StringValue.Substring(this._startIndex, this._length));
				} else {
					dst.PutValue(this._ownerCell._cell.Value);
				}
			} else {
				// Evaluate yields a node set or a scalar. A node set concatenates the values of
				// all its nodes, and an empty set returns NotFound without writing anything. A
				// scalar is appended as text.
				object result = data.Evaluate(this._expression);
				if (result == null) {
					return XmlSearchResult.None;
				} else if (result is XPathNodeIterator) {
					XPathNodeIterator iterator = (XPathNodeIterator)result;
					if (iterator.Count == 0) {
						return XmlSearchResult.NotFound;
					}
					fillResult = XmlSearchResult.Found;
					while (iterator.MoveNext()) {
						if (iterator.Current.Value != null) {
							builder.Append(iterator.Current.Value);
						}
					}
				} else {
					builder.Append(result.ToString());
				}
			}
			if (builder.Length > 0) {
				// Only the first non-empty piece goes through number detection; every later piece
				// appends to the existing string.
				if (!string.IsNullOrEmpty(dst.StringValue)) {
					dst.PutValue(dst.StringValue + builder.ToString());
				} else {
					Style style = this._ownerCell._cell.GetStyle();
					string text = builder.ToString();
					double value = -1;
					double.TryParse(text, out value);
					// Text becomes a number only under a percent style or a Number format of 1–8,
					// and only when it does not look like a leading-zero code. "0" and "0.5" are
					// converted, while "007" and "00" stay text. A percent style divides by 100,
					// so "25" gives 0.25.
					if (!string.IsNullOrEmpty(text) && (!text.StartsWith("0") || text.Length == 1 || value == 0 || (value > 0 && value < 1)) && text != "00" && style != null && (style.IsPercent || (style.Number >= 1 && style.Number <= 8))) {
						int number;
						if (int.TryParse(text, out number)) {
							dst.PutValue((double)(style.IsPercent ? number / 100f : number));
						} else {
							double numberD;
							if (double.TryParse(text, out numberD)) {
								dst.PutValue(style.IsPercent ? numberD / 100d : numberD);
							} else {
								dst.PutValue(text);
							}
						}
					} else {
						dst.PutValue(text);
					}
				}
			}
			return fillResult;
		}

		/// <summary>
		/// Literal piece: a slice of the template cell's text, given by start index and length.
		/// </summary>
		internal TemplateText(TemplateCell ownerCell, int startIndex, int length) {
			this._ownerCell = ownerCell;
			this._startIndex = startIndex;
			this._length = length;
		}

		/// <summary>
		/// Expression piece: the XPath text with its outer brackets already removed.
		/// </summary>
		internal TemplateText(TemplateCell ownerCell, string expression) {
			this._ownerCell = ownerCell;
			this._expression = expression;
		}
		#endregion
	}
}
