// Stand-in for Aspose.Cells.Rendering (printing a workbook): only the members the program calls, written from those
// calls. Pages are laid out from the sheets' rows, column widths, margins and paper size, and drawn through
// System.Drawing.Printing to the named printer.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using NPOI.SS.UserModel;
using NPOI.SS.Util;

namespace Aspose.Cells.Rendering
{
	public enum PrintingPageType
	{
		Default
	}

	/// <summary>
	/// Параметры вывода: IsCellAutoFit - уместить столбцы листа по ширине страницы.
	/// </summary>
	public class ImageOrPrintOptions
	{
		public bool IsCellAutoFit { get; set; }
		public PrintingPageType PrintingPage { get; set; }
		public ImageFormat ImageFormat { get; set; }
	}

	/// <summary>
	/// Вывод книги постранично на принтер.
	/// </summary>
	public class WorkbookRender
	{
		private const float _pointsPerCm = 72 / 2.54f;
		private readonly List<Page> _pages = new List<Page>();

		public WorkbookRender(Workbook workbook, ImageOrPrintOptions options)
		{
			foreach (Worksheet sheet in workbook.Worksheets)
			{
				Layout(sheet, options);
			}
			PageCount = _pages.Count;
		}

		/// <summary>
		/// Число выводимых страниц (не больше разложенных).
		/// </summary>
		public int PageCount { get; set; }

		private static float ColumnWidth(Worksheet sheet, int column)
		{
			double width = sheet.Cells.GetColumnWidth(column);
			return width == 0 ? 0 : (float)(width * 7 + 5) * 0.75f;
		}

		private void Layout(Worksheet sheet, ImageOrPrintOptions options)
		{
			Cells cells = sheet.Cells;
			if (cells.MaxRow < 0)
			{
				return;
			}
			// Of the page setup only orientation, paper size and margins are read; Aspose.Cells
			// also applies settings such as the print area and fit-to-page scaling.
			PageSetup setup = sheet.PageSetup;
			bool landscape = setup.Orientation == PageOrientationType.Landscape;
			// Any paper size other than A3 is laid out as A4, whereas Aspose.Cells uses the
			// sheet's own paper size.
			float paperWidth = (setup.PaperSize == PaperSizeType.PaperA3 ? 297 : 210) / 10f * _pointsPerCm;
			float paperHeight = (setup.PaperSize == PaperSizeType.PaperA3 ? 420 : 297) / 10f * _pointsPerCm;
			float width = (landscape ? paperHeight : paperWidth) - (float)(setup.LeftMargin + setup.RightMargin) * _pointsPerCm;
			float height = (landscape ? paperWidth : paperHeight) - (float)(setup.TopMargin + setup.BottomMargin) * _pointsPerCm;
			float total = 0;
			for (int c = cells.MinColumn; c <= cells.MaxColumn; c++)
			{
				total += ColumnWidth(sheet, c);
			}
			// IsCellAutoFit here shrinks all rows and columns by one factor so that the used
			// columns fit the printable width; in Aspose.Cells it fits cell sizes to their
			// contents.
			float scale = options.IsCellAutoFit && total > width ? width / total : 1;
			var page = new Page { Sheet = sheet, FirstRow = cells.MinRow, Scale = scale, Landscape = landscape, Left = (float)setup.LeftMargin * _pointsPerCm, Top = (float)setup.TopMargin * _pointsPerCm };
			float used = 0;
			// Pages break only between rows, so columns wider than the printable width run past
			// the page edge, unlike Aspose.Cells, which also breaks pages across columns.
			for (int row = cells.MinRow; row <= cells.MaxRow; row++)
			{
				float rowHeight = (float)cells.GetRowHeight(row) * scale;
				if (used + rowHeight > height && row > page.FirstRow)
				{
					page.LastRow = row - 1;
					_pages.Add(page);
					page = new Page { Sheet = sheet, FirstRow = row, Scale = scale, Landscape = landscape, Left = page.Left, Top = page.Top };
					used = 0;
				}
				used += rowHeight;
			}
			page.LastRow = cells.MaxRow;
			_pages.Add(page);
		}

		/// <summary>
		/// Печатает страницы на принтер с именем printerName.
		/// </summary>
		public void ToPrinter(string printerName)
		{
			int count = Math.Min(PageCount, _pages.Count);
			if (count == 0)
			{
				return;
			}
			using (var document = new PrintDocument())
			{
				document.PrinterSettings.PrinterName = printerName;
				document.DefaultPageSettings.Landscape = _pages[0].Landscape;
				int index = 0;
				document.QueryPageSettings += (sender, e) => e.PageSettings.Landscape = _pages[index].Landscape;
				document.PrintPage += (sender, e) =>
				{
					Draw(e.Graphics, _pages[index]);
					e.HasMorePages = ++index < count;
				};
				document.Print();
			}
		}

		private static void Draw(Graphics graphics, Page page)
		{
			// Drawing and fonts are in points (Mono's printing surface draws no text under a scaled pixel transform).
			graphics.PageUnit = GraphicsUnit.Point;
			Worksheet sheet = page.Sheet;
			Cells cells = sheet.Cells;
			int minColumn = cells.MinColumn;
			int maxColumn = cells.MaxColumn;
			float y = page.Top;
			for (int row = page.FirstRow; row <= page.LastRow; row++)
			{
				float rowHeight = (float)cells.GetRowHeight(row) * page.Scale;
				float x = page.Left;
				for (int column = minColumn; column <= maxColumn; column++)
				{
					float columnWidth = ColumnWidth(sheet, column) * page.Scale;
					RectangleF bounds = new RectangleF(x, y, columnWidth, rowHeight);
					x += columnWidth;
					CellRangeAddress merged = Merged(sheet, row, column);
					if (columnWidth == 0 || (merged != null && (merged.FirstRow != row || merged.FirstColumn != column)))
					{
						continue;
					}
					if (merged != null)
					{
						bounds.Width = 0;
						for (int c = merged.FirstColumn; c <= merged.LastColumn; c++)
						{
							bounds.Width += ColumnWidth(sheet, c) * page.Scale;
						}
						for (int r = merged.FirstRow + 1; r <= merged.LastRow; r++)
						{
							bounds.Height += (float)cells.GetRowHeight(r) * page.Scale;
						}
					}
					DrawCell(graphics, cells[row, column], bounds, page.Scale);
				}
				y += rowHeight;
			}
		}

		private static CellRangeAddress Merged(Worksheet sheet, int row, int column)
		{
			for (int i = 0; i < sheet._sheet.NumMergedRegions; i++)
			{
				CellRangeAddress region = sheet._sheet.GetMergedRegion(i);
				if (region.IsInRange(row, column))
				{
					return region;
				}
			}
			return null;
		}

		private static void DrawCell(Graphics graphics, Cell cell, RectangleF bounds, float scale)
		{
			Style style = cell.GetStyle();
			if (style.Pattern == BackgroundType.Solid && !style.ForegroundColor.IsEmpty)
			{
				using (var brush = new SolidBrush(style.ForegroundColor))
				{
					graphics.FillRectangle(brush, bounds);
				}
			}
			DrawBorder(graphics, style.Borders[BorderType.LeftBorder], bounds.Left, bounds.Top, bounds.Left, bounds.Bottom);
			DrawBorder(graphics, style.Borders[BorderType.RightBorder], bounds.Right, bounds.Top, bounds.Right, bounds.Bottom);
			DrawBorder(graphics, style.Borders[BorderType.TopBorder], bounds.Left, bounds.Top, bounds.Right, bounds.Top);
			DrawBorder(graphics, style.Borders[BorderType.BottomBorder], bounds.Left, bounds.Bottom, bounds.Right, bounds.Bottom);
			string text = cell.StringValue;
			if (text.Length == 0)
			{
				return;
			}
			var format = new StringFormat();
			format.Alignment = style.HorizontalAlignment == TextAlignmentType.Center ? StringAlignment.Center
				: style.HorizontalAlignment == TextAlignmentType.Right || (style.HorizontalAlignment == TextAlignmentType.General && cell.Value is double) ? StringAlignment.Far : StringAlignment.Near;
			format.LineAlignment = style.VerticalAlignment == TextAlignmentType.Center ? StringAlignment.Center
				: style.VerticalAlignment == TextAlignmentType.Top ? StringAlignment.Near : StringAlignment.Far;
			if (!style.IsTextWrapped)
			{
				format.FormatFlags = StringFormatFlags.NoWrap | StringFormatFlags.NoClip;
			}
			FontStyle fontStyle = (style.Font.IsBold ? FontStyle.Bold : 0) | (style.Font.IsItalic ? FontStyle.Italic : 0) | (style.Font.Underline != FontUnderlineType.None ? FontStyle.Underline : 0);
			using (var font = new System.Drawing.Font(style.Font.Name, Math.Max(1, style.Font.Size) * scale, fontStyle, GraphicsUnit.Point))
			using (var brush = new SolidBrush(style.Font.Color.IsEmpty ? Color.Black : style.Font.Color))
			{
				graphics.DrawString(text, font, brush, bounds, format);
			}
		}

		private static void DrawBorder(Graphics graphics, Border border, float x1, float y1, float x2, float y2)
		{
			if (border.LineStyle == CellBorderType.None)
			{
				return;
			}
			float width = border.LineStyle == CellBorderType.Thick ? 1.5f : border.LineStyle == CellBorderType.Medium ? 1 : 0.5f;
			using (var pen = new Pen(border.Color.IsEmpty ? Color.Black : border.Color, width))
			{
				graphics.DrawLine(pen, x1, y1, x2, y2);
			}
		}

		private class Page
		{
			public Worksheet Sheet;
			public int FirstRow;
			public int LastRow;
			public float Scale;
			public bool Landscape;
			public float Left;
			public float Top;
		}
	}
}
