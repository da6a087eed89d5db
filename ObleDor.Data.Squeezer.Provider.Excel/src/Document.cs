/*
 * Builds a new Aspose.Cells workbook by expanding a parsed template against an XML data element.
 * For each template sheet, the constructor hides columns first, then flattens the template tree
 * into a list of DocumentRow objects and hands that list to FillWorksheet. FillWorksheet writes
 * the rows, autofits or fixes their heights, and then walks those heights to advance a page
 * counter. A list longer than 65536 rows is spread over several numbered sheets, and the same
 * startPage value is carried by ref through every part.
 */
using System;
using System.Collections;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using Aspose.Cells;

namespace ObleDor.Data.Squeezer.Provider.Excel {
	public class Document {
		//*********
		//Constants 
		//*********
		#region Constants

		/// <summary>
		/// Unit of width (in mm)
		/// </summary>
		private const double _lineWidth = 1.0;

		/// <summary>
		/// 1 point = 0.035277777777777776 cm
		/// </summary>
		private const double _pointToCm = 0.035277777777777776;

		#endregion

		//**********
		//Properties
		//**********
		#region Properties

		internal Workbook _workbook;

		#endregion

		//*******
		//Methods 
		//*******
		#region Methods

		/// <summary>
		/// Transforms the specified template using the specified data to generate a workbook.
		/// </summary>
		/// <param name="template"></param>
		/// <param name="data"></param>
		internal Document(Template template, XmlElement data) {
			this._workbook = new Workbook();
			this.SetWorkbook(template._workbook, this._workbook);

			// Each template sheet is expanded from the same root data element, so every sheet
			// starts its XPath selections at the top of the document.
			foreach (TemplateWorksheet templateWorksheet in template._worksheets) {
				templateWorksheet.HideColumns(data);
				DocumentRow[] rows = this.GetDocumentRows(templateWorksheet._rootElement, data.CreateNavigator());
				// The page counter restarts at 1 for each template sheet and runs on through all
				// split parts of that sheet.
				int startPage = 1;
				// A list that fits is written with index 0, so the sheet keeps the template
				// sheet's name unchanged.
				if (rows.Length <= 65536) {
					this.FillWorksheet(templateWorksheet, rows, 0, ref startPage);
				} else {
					// Split parts are numbered from 1 and named with a suffix such as "_1" and
					// "_2". With 70000 rows, pass 1 writes 65536 rows and pass 2 writes the
					// remaining 4464, after which the returned array is empty.
					int index = 1;
					while (rows.Length != 0) {
						// FillWorksheet returns the rows left after the 65536 it wrote, so each pass
						// fills one more sheet.
						rows = this.FillWorksheet(templateWorksheet, rows, index, ref startPage);
						index = index + 1;
					}
				}
			}
		}

		/// <summary>
		/// Only the scroll bar visibility is carried over from the template workbook.
		/// </summary>
		private void SetWorkbook(Workbook src, Workbook dst) {
			dst.Settings.IsHScrollBarVisible = src.Settings.IsHScrollBarVisible;
			dst.Settings.IsVScrollBarVisible = src.Settings.IsVScrollBarVisible;
		}

		/// <summary>
		/// Copies the print layout field by field. Each of the three header and footer sections is
		/// copied only when the template sets it, so an unset section keeps the new sheet's
		/// default.
		/// </summary>
		private void SetPageSetup(PageSetup src, PageSetup dst) {
			dst.BlackAndWhite = src.BlackAndWhite;
			dst.CenterHorizontally = src.CenterHorizontally;
			dst.CenterVertically = src.CenterVertically;
			dst.FitToPagesTall = src.FitToPagesTall;
			dst.FitToPagesWide = src.FitToPagesWide;
			dst.Zoom = src.Zoom;

			dst.Orientation = src.Orientation;
			dst.PaperSize = src.PaperSize;
			dst.Order = src.Order;
			dst.TopMargin = src.TopMargin;
			dst.BottomMargin = src.BottomMargin;
			dst.LeftMargin = src.LeftMargin;
			dst.RightMargin = src.RightMargin;
			dst.HeaderMargin = src.HeaderMargin;
			dst.FooterMargin = src.FooterMargin;
			for (int i = 0; i < 3; i++) {
				if (src.GetHeader(i) != null) {
					dst.SetHeader(i, src.GetHeader(i));
				}
				if (src.GetFooter(i) != null) {
					dst.SetFooter(i, src.GetFooter(i));
				}
			}
			dst.PrintDraft = src.PrintDraft;
			dst.FirstPageNumber = src.FirstPageNumber;
			dst.PaperSize = src.PaperSize;
			dst.PrintArea = src.PrintArea;
			dst.PrintComments = src.PrintComments;
			dst.PrintErrors = src.PrintErrors;
			dst.PrintGridlines = src.PrintGridlines;
			dst.PrintHeadings = src.PrintHeadings;
			dst.PrintTitleColumns = src.PrintTitleColumns;
			dst.PrintTitleRows = src.PrintTitleRows;
		}

		/// <summary>
		/// Prepares an empty sheet before rows are rendered: it sets the name, copies the
		/// autofilter range when one exists, copies the page setup, and copies column styles and
		/// widths.
		/// </summary>
		private void SetWorksheet(TemplateWorksheet src, Worksheet dst, int index) {
			dst.Name = index > 0 ? src._worksheet.Name + "_" + index : src._worksheet.Name;
			if (src._worksheet.AutoFilter.Range != null) {
				dst.AutoFilter.Range = src._worksheet.AutoFilter.Range;
			}
			this.SetPageSetup(src._worksheet.PageSetup, dst.PageSetup);
			// Columns from _leftColumn to _rightColumn inclusive are copied; the do/while runs at
			// least once, so a one-column template still copies _leftColumn.
			int i = src._leftColumn;
			do {
				// For every column after the first, a blank column is inserted at that index
				// before its style and width are set.
				if (i > src._leftColumn) {
					dst.Cells.InsertColumn(i);
				}
				Global.CopyStyle(dst.Cells.Columns[i].Style, src._worksheet.Cells.Columns[i].Style);
				dst.Cells.SetColumnWidth(i, src._worksheet.Cells.GetColumnWidth(i));
			} while (i++ < src._rightColumn);
		}

		/// <summary>
		/// Handles at most the first 65536 rows of the list it is given, in three passes: render
		/// the rows and group Auto rows, set the row heights, then measure the heights to advance
		/// startPage. It returns the rows it did not write.
		/// </summary>
		private DocumentRow[] FillWorksheet(TemplateWorksheet templateWorksheet, DocumentRow[] rows, int index, ref int startPage) {
			// The first template sheet reuses the blank sheet a new Workbook already contains;
			// every other sheet, and every further part of a split sheet, is appended.
			Worksheet worksheet = templateWorksheet._worksheet.Index == 0 && index <= 1 ? this._workbook.Worksheets[0] : this._workbook.Worksheets[this._workbook.Worksheets.Add()];
			this.SetWorksheet(templateWorksheet, worksheet, index);
			// autoFits holds runs of consecutive Auto-height rows, and currentAutoFit is the run
			// that is still open.
			ArrayList autoFits = new ArrayList();
			AutoFit currentAutoFit = null;
			int rowIndex = 0;
			// Rows past index 65535 are left for the next sheet.
			while (rowIndex < rows.Length && rowIndex <= 65535) {
				rows[rowIndex].Render(worksheet, rowIndex);
				if (rows[rowIndex]._templateRow._heightStyle == ExcelHeightStyle.Auto) {
					// A row whose predecessor is also Auto extends the open run. For example, Auto
					// rows 3, 4 and 5 after a Fixed row 2 give one AutoFit(3, 5).
					if (rowIndex > 0 && rows[rowIndex - 1]._templateRow._heightStyle == ExcelHeightStyle.Auto) {
						currentAutoFit.MaxRow = rowIndex;
					} else {
						autoFits.Add(currentAutoFit = new AutoFit(rowIndex, rowIndex));
					}
				}
				rowIndex++;
			}
			// Autofit covers the whole used column range of the rendered sheet, which is read
			// after all rows are written.
			int minColumn = worksheet.Cells.MinColumn;
			int maxColumn = worksheet.Cells.MaxColumn;
			foreach (AutoFit autoFit in autoFits) {
				worksheet.AutoFitRow(autoFit.MinRow, autoFit.MaxRow, minColumn, maxColumn);
			}
			rowIndex = 0;
			// Heights are set after autofitting, and Auto rows are skipped here, so those rows
			// keep their autofitted height.
			while (rowIndex < rows.Length && rowIndex <= 65535) {
				switch (rows[rowIndex]._templateRow._heightStyle) {
					case ExcelHeightStyle.Fixed:
						worksheet.Cells.SetRowHeight(rowIndex, rows[rowIndex]._templateRow._height);
						break;
					case ExcelHeightStyle.Auto:
						break;
					// Rows without a height tag take the template row's height, capped at 409.
					default:
						worksheet.Cells.SetRowHeight(rowIndex, rows[rowIndex]._templateRow._row.Height > 409 ? 409 : rows[rowIndex]._templateRow._row.Height);
						break;
				}
				rowIndex++;
			}
			//Alignment of header/footer
			int startRowIndex = 0;
			// Usable page height in cm: the paper height from Global is divided by 10, then the
			// four margins and one point are subtracted. For A4 portrait with 2.5 cm top and
			// bottom margins and 1.3 cm header and footer margins: 29.7 − 2.5 − 2.5 − 1.3 − 1.3 −
			// 0.0353 ≈ 22.06.
			double height = Global.GetPaperHeight(worksheet) / 10 - worksheet.PageSetup.TopMargin - worksheet.PageSetup.BottomMargin - worksheet.PageSetup.HeaderMargin - worksheet.PageSetup.FooterMargin - _pointToCm;
			double pageHeight = 0;
			rowIndex = 0;
			while (rowIndex < rows.Length && rowIndex <= 65535) {
				// Row height is converted from points to cm, less one point; e.g. a 15 pt row
				// counts as 14 × 0.03528 ≈ 0.494 cm.
				double rowHeight = (worksheet.Cells.GetRowHeight(rowIndex) - 1) * _pointToCm;
				// When the next row would overflow the page, the loop searches backwards for a
				// break point. A break is allowed between two rows with no table style, after a
				// footer row before a non-footer row, or before a header row that does not follow
				// a header.
				if (pageHeight + rowHeight > height) {
					for (int i = rowIndex; i > startRowIndex; i--) {
						ExcelTableStyle previousTableStyle = rows[i - 1]._templateRow._tableStyle;
						ExcelTableStyle tableStyle = rows[i]._templateRow._tableStyle;
						if ((previousTableStyle == 0 && tableStyle == 0) || (previousTableStyle == ExcelTableStyle.Footer && tableStyle != ExcelTableStyle.Footer) || (previousTableStyle != ExcelTableStyle.Header && tableStyle == ExcelTableStyle.Header)) {
							// At a break, the new page is assumed to begin at row i, so pageHeight
							// restarts as the sum of rows i through rowIndex. If no break point is
							// found, neither startPage nor pageHeight changes for this row.
							startPage++;
							rowHeight = 0;
							for (int j = i; j <= rowIndex; j++) {
								rowHeight = rowHeight + (worksheet.Cells.GetRowHeight(j) - 1) * _pointToCm;
							}
							pageHeight = rowHeight;
							break;
						}
					}
				} else {
					pageHeight = pageHeight + rowHeight;
				}

				rowIndex++;
			}
			// The result is empty when every row fit, and an empty result ends the constructor's
			// loop.
			return rows.Skip(65536).ToArray();
		}

		/// <summary>
		/// Expands the template tree depth first. A range emits one DocumentRow for each visible
		/// template row, bound to the current data node. A nested element runs its XPath and
		/// recurses once per selected node, so an element that selects three nodes repeats its rows
		/// three times, in document order.
		/// </summary>
		private DocumentRow[] GetDocumentRows(TemplateElement templateElement, XPathNavigator data) {
			ArrayList documentRows = new ArrayList();
			foreach (object child in templateElement._children) {
				if (child is TemplateRange) {
					TemplateRow[] templateRows = ((TemplateRange)child)._rows;
					ArrayList rows = new ArrayList();
					for (int i = 0; i < templateRows.Length; i++) {
						// Rows hidden by their show/hide conditions are dropped here, so they take
						// up no row on the sheet.
						if (!templateRows[i].MustBeHidden(data)) {
							rows.Add(new DocumentRow(templateRows[i], data));
						}
					}
					documentRows.AddRange((DocumentRow[])rows.ToArray(typeof(DocumentRow)));
				} else if (child is TemplateElement) {
					TemplateElement element = (TemplateElement)child;
					XPathNodeIterator iterator = data.Select(element._expression);
					while (iterator.MoveNext()) {
						// Clone gives the recursion a navigator that stays on this node. The
						// iterator's Current moves on the next MoveNext, and each DocumentRow
						// keeps the navigator it is given.
						documentRows.AddRange(this.GetDocumentRows(element, iterator.Current.Clone()));
					}
				}
			}
			return (DocumentRow[])documentRows.ToArray(typeof(DocumentRow));
		}

		#endregion

		//*******
		//Classes
		//*******
		#region Classes

		private class AutoFit {
			/// <summary>
			/// Inclusive first and last row of one run of consecutive Auto-height rows.
			/// </summary>
			public int MinRow;
			public int MaxRow;

			public AutoFit(int minRow, int maxRow) {
				this.MinRow = minRow;
				this.MaxRow = maxRow;
			}
		}

		#endregion
	}
}
