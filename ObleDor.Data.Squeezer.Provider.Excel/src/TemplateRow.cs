/*
 * Describes one template row: its format tags (table role and height style), its show/hide XPath
 * conditions, and one TemplateCell per column between the sheet's left and right columns. Document
 * calls MustBeHidden before it creates a DocumentRow. It then calls Render to write the cells and
 * copy the row style, and reads the height and table-style fields for row sizing and page
 * counting.
 */
using System;
using System.Xml.XPath;
using Aspose.Cells;

namespace ObleDor.Data.Squeezer.Provider.Excel {
	internal class TemplateRow {
		//**********
		//Properties
		//**********
		#region Properties

		internal TemplateRange _ownerRange;

		internal ExcelHeightStyle _heightStyle;
		internal double _height;
		/// <summary>
		/// Stays 0 when no role tag is given; Document treats two adjacent rows with 0 as a place
		/// where a page may break.
		/// </summary>
		internal ExcelTableStyle _tableStyle;

		internal Row _row;
		internal TemplateCell[] _cells;

		/// <summary>
		/// Compiled forms of the show/hide XPath are cached here on first use and reused for every
		/// data node.
		/// </summary>
		private XPathExpression _ShowFunctionXPathExpression;
		private string ShowFunctionXPath;
		private XPathExpression _HideFunctionXPathExpression;
		private string HideFunctionXPath;

		#endregion

		//*******
		//Methods 
		//*******
		#region Methods

		internal bool MustBeHidden(XPathNavigator data) {
			XPathExpression show = this.ShowFunctionXPathExpression(data);
			XPathExpression hide = this.HideFunctionXPathExpression(data);
			try {
				return (show != null && data.Select(show).Count == 0) || (hide != null && data.Select(hide).Count > 0);
			} catch (Exception ex) {
				// The wrapping exception's message holds the show XPath if one is set, otherwise
				// the hide XPath, so the condition text is reported with the XPath error.
				if (this.ShowFunctionXPath != null) {
					throw new Exception(this.ShowFunctionXPath + "\r\n", ex);
				} else if (this.HideFunctionXPath != null) {
					throw new Exception(this.HideFunctionXPath + "\r\n", ex);
				} else {
					throw;
				}
			}
		}

		/// <summary>
		/// Compiles once, on the first call, and returns null when no show condition was given.
		/// </summary>
		internal XPathExpression ShowFunctionXPathExpression(XPathNavigator data) {
			if (_ShowFunctionXPathExpression == null && ShowFunctionXPath != null) {
				_ShowFunctionXPathExpression = data.Compile(ShowFunctionXPath);
			}
			return _ShowFunctionXPathExpression;
		}

		internal XPathExpression HideFunctionXPathExpression(XPathNavigator data) {
			if (_HideFunctionXPathExpression == null && HideFunctionXPath != null) {
				_HideFunctionXPathExpression = data.Compile(HideFunctionXPath);
			}
			return _HideFunctionXPathExpression;
		}

		internal XmlSearchResult Render(Worksheet dstWorksheet, int dstRowIndex, XPathNavigator data) {
			XmlSearchResult fillResult = XmlSearchResult.None;
			foreach (TemplateCell cell in this._cells) {
				// Results are combined as in TemplateCell.Render: Found wins, otherwise the first
				// non-None result is kept.
				XmlSearchResult result = cell.Render(dstWorksheet, dstWorksheet.Cells[dstRowIndex, cell._columnIndex], data);
				if (fillResult == XmlSearchResult.None || result == XmlSearchResult.Found) {
					fillResult = result;
				}
			}
			// The template row's style is copied after the cells are rendered.
			Global.CopyStyle(dstWorksheet.Cells.Rows[dstRowIndex].Style, this._ownerRange._range.Worksheet.Cells.Rows[this._row.Index].Style);
			return fillResult;
		}
		#endregion

		internal TemplateRow(TemplateRange ownerRange, int rowIndex) {
			this._ownerRange = ownerRange;
			this._row = ownerRange._range.Worksheet.Cells.Rows[rowIndex];

			string formatTag = ownerRange._ownerElement._ownerWorksheet.GetFormatTag(rowIndex);
			if (formatTag != null) {
				// Tags are separated by ';', trimmed and compared case-insensitively, and a later
				// tag overwrites an earlier one. For example, "header; height=20" gives Header and
				// a Fixed height of 20. "repeated head" and "repeated foot" are both treated as
				// Entity.
				foreach (string tag in formatTag.Split(';')) {
					switch (tag.Trim().ToLower()) {
						case "header":
							this._tableStyle = ExcelTableStyle.Header;
							break;
						case "footer":
							this._tableStyle = ExcelTableStyle.Footer;
							break;
						case "entity":
							this._tableStyle = ExcelTableStyle.Entity;
							break;
						case "delimiter":
							this._tableStyle = ExcelTableStyle.Delimiter;
							break;
						case "repeated head":
							this._tableStyle = ExcelTableStyle.Entity;
							break;
						case "repeated foot":
							this._tableStyle = ExcelTableStyle.Entity;
							break;
						default:
							// Unknown tags without '=' are ignored, and among key=value tags only
							// "height" is used.
							string[] tagParts = tag.ToLower().Split(new char[] { '=' }, 2);
							if (tagParts.Length == 1)
								continue;
							switch (tagParts[0].Trim()) {
								case "height":
									if (tagParts[1].Trim() == "auto") {
										this._heightStyle = ExcelHeightStyle.Auto;
									} else {
										this._heightStyle = ExcelHeightStyle.Fixed;
										// A non-numeric value makes double.Parse throw, and the
										// decimal separator follows the current culture.
										this._height = double.Parse(tagParts[1].Trim());
									}
									break;
							}
							break;
					}
				}
			}

			string function = ownerRange._ownerElement._ownerWorksheet.GetRowFunction(rowIndex);
			if (function != null) {
				// A "show(...)" or "hide(...)" part keeps the text between its first '(' and last
				// ')', so "show(count(item) > 0)" gives "count(item) > 0". A later part of the
				// same kind replaces an earlier one.
				foreach (string part in function.Split(";".ToCharArray())) {
					if (part.Trim().ToLower().StartsWith("show(")) {
						int start = part.IndexOf("(") + 1;
						int length = part.LastIndexOf(")") - start;
						this.ShowFunctionXPath = part.Substring(start, length);
					} else if (part.Trim().ToLower().StartsWith("hide(")) {
						int start = part.IndexOf("(") + 1;
						int length = part.LastIndexOf(")") - start;
						this.HideFunctionXPath = part.Substring(start, length);
					}
				}
			}

			// One cell per column from _leftColumn to _rightColumn inclusive; columns 2 to 6 give
			// 5 cells.
			this._cells = new TemplateCell[ownerRange._ownerElement._ownerWorksheet._rightColumn - ownerRange._ownerElement._ownerWorksheet._leftColumn + 1];
			for (int i = 0; i < this._cells.Length; i++) {
				this._cells[i] = new TemplateCell(this, ownerRange._ownerElement._ownerWorksheet._leftColumn + i);
			}
		}
	}
}
