// Stand-in for Aspose.Cells (worksheet, page setup, auto filter, row auto-fit): only the members that
// Reports.Export, the Excel provider (ObleDor.Data.Squeezer.Provider.Excel) and the program call, written from
// those calls, over NPOI's HSSF sheet. Margins are in centimetres.
using NPOI.HSSF.Model;
using NPOI.HSSF.Record;
using NPOI.HSSF.UserModel;
using NPOI.SS.Formula;
using NPOI.SS.Formula.PTG;
using NPOI.SS.UserModel;
using NPOI.SS.Util;

namespace Aspose.Cells
{
	/// <summary>
	/// Лист книги.
	/// </summary>
	public class Worksheet
	{
		internal readonly Workbook _workbook;
		internal readonly HSSFSheet _sheet;

		internal Worksheet(Workbook workbook, HSSFSheet sheet)
		{
			_workbook = workbook;
			_sheet = sheet;
			Cells = new Cells(this);
			PageSetup = new PageSetup(this);
			AutoFilter = new AutoFilter(this);
		}

		public Cells Cells { get; private set; }

		public PageSetup PageSetup { get; private set; }

		public AutoFilter AutoFilter { get; private set; }

		/// <summary>
		/// Имя листа; имя, занятое другим листом, или недопустимое имя даёт исключение.
		/// </summary>
		public string Name
		{
			get { return _sheet.SheetName; }
			set { _workbook._book.SetSheetName(Index, value); }
		}

		public int Index
		{
			get { return _workbook._book.GetSheetIndex(_sheet); }
		}

		/// <summary>
		/// Переносит лист на место index.
		/// </summary>
		public void Move(int index)
		{
			_workbook._book.SetSheetOrder(Name, index);
		}

		public void AutoFitRow(int row)
		{
			Cells.FitRow(row, Cells.MinColumn, Cells.MaxColumn);
		}

		public void AutoFitRow(int startRow, int endRow, int startColumn, int endColumn)
		{
			for (int row = startRow; row <= endRow; row++)
			{
				Cells.FitRow(row, startColumn, endColumn);
			}
		}

		/// <summary>
		/// Подбирает высоту всех строк (при OnlyAuto - только строк без заданной высоты).
		/// </summary>
		public void AutoFitRows(AutoFitterOptions options)
		{
			int minColumn = Cells.MinColumn;
			int maxColumn = Cells.MaxColumn;
			int maxRow = Cells.MaxRow;
			for (int row = Cells.MinRow; row <= maxRow; row++)
			{
				IRow r = _sheet.GetRow(row);
				if (r != null && !(options.OnlyAuto && ((HSSFRow)r).HasCustomHeight()))
				{
					Cells.FitRow(row, minColumn, maxColumn);
				}
			}
		}
	}

	/// <summary>
	/// Параметры подбора высоты строк.
	/// </summary>
	public class AutoFitterOptions
	{
		public bool OnlyAuto { get; set; }
	}

	/// <summary>
	/// Автофильтр листа.
	/// </summary>
	public class AutoFilter
	{
		private readonly Worksheet _worksheet;

		internal AutoFilter(Worksheet worksheet)
		{
			_worksheet = worksheet;
		}

		/// <summary>
		/// Область фильтра, например "A1:C10", или null.
		/// </summary>
		public string Range
		{
			get
			{
				HSSFWorkbook book = _worksheet._workbook._book;
				NameRecord record = book.Workbook.GetSpecificBuiltinRecord(NameRecord.BUILTIN_FILTER_DB, _worksheet.Index + 1);
				if (record == null)
				{
					return null;
				}
				string reference = HSSFFormulaParser.ToFormulaString(book, record.NameDefinition);
				return reference.Substring(reference.LastIndexOf('!') + 1).Replace("$", string.Empty);
			}
			set { _worksheet._sheet.SetAutoFilter(CellRangeAddress.ValueOf(value)); }
		}
	}

	/// <summary>
	/// Параметры страницы листа.
	/// </summary>
	public class PageSetup
	{
		private const double _cmPerInch = 2.54;
		private readonly Worksheet _worksheet;

		internal PageSetup(Worksheet worksheet)
		{
			_worksheet = worksheet;
		}

		private HSSFSheet Sheet
		{
			get { return _worksheet._sheet; }
		}

		private IPrintSetup Print
		{
			get { return _worksheet._sheet.PrintSetup; }
		}

		public bool BlackAndWhite
		{
			get { return Print.NoColor; }
			set { Print.NoColor = value; }
		}

		public bool CenterHorizontally
		{
			get { return Sheet.HorizontallyCenter; }
			set { Sheet.HorizontallyCenter = value; }
		}

		public bool CenterVertically
		{
			get { return Sheet.VerticallyCenter; }
			set { Sheet.VerticallyCenter = value; }
		}

		public int FitToPagesTall
		{
			get { return Print.FitHeight; }
			set { Print.FitHeight = (short)value; }
		}

		public int FitToPagesWide
		{
			get { return Print.FitWidth; }
			set { Print.FitWidth = (short)value; }
		}

		/// <summary>
		/// Масштаб печати в процентах.
		/// </summary>
		public int Zoom
		{
			get { return Print.Scale; }
			set { Print.Scale = (short)value; }
		}

		public PageOrientationType Orientation
		{
			get { return Print.Landscape ? PageOrientationType.Landscape : PageOrientationType.Portrait; }
			set { Print.Landscape = value == PageOrientationType.Landscape; }
		}

		public PaperSizeType PaperSize
		{
			get { return (PaperSizeType)Print.PaperSize; }
			set { Print.PaperSize = (short)value; }
		}

		public PrintOrderType Order
		{
			get { return Print.LeftToRight ? PrintOrderType.OverThenDown : PrintOrderType.DownThenOver; }
			set { Print.LeftToRight = value == PrintOrderType.OverThenDown; }
		}

		public double TopMargin
		{
			get { return Sheet.GetMargin(MarginType.TopMargin) * _cmPerInch; }
			set { Sheet.SetMargin(MarginType.TopMargin, value / _cmPerInch); }
		}

		public double BottomMargin
		{
			get { return Sheet.GetMargin(MarginType.BottomMargin) * _cmPerInch; }
			set { Sheet.SetMargin(MarginType.BottomMargin, value / _cmPerInch); }
		}

		public double LeftMargin
		{
			get { return Sheet.GetMargin(MarginType.LeftMargin) * _cmPerInch; }
			set { Sheet.SetMargin(MarginType.LeftMargin, value / _cmPerInch); }
		}

		public double RightMargin
		{
			get { return Sheet.GetMargin(MarginType.RightMargin) * _cmPerInch; }
			set { Sheet.SetMargin(MarginType.RightMargin, value / _cmPerInch); }
		}

		public double HeaderMargin
		{
			get { return Print.HeaderMargin * _cmPerInch; }
			set { Print.HeaderMargin = value / _cmPerInch; }
		}

		public double FooterMargin
		{
			get { return Print.FooterMargin * _cmPerInch; }
			set { Print.FooterMargin = value / _cmPerInch; }
		}

		private static string Part(IHeaderFooter headerFooter, int section)
		{
			string text = section == 0 ? headerFooter.Left : section == 1 ? headerFooter.Center : headerFooter.Right;
			return string.IsNullOrEmpty(text) ? null : text;
		}

		private static void SetPart(IHeaderFooter headerFooter, int section, string text)
		{
			if (section == 0)
			{
				headerFooter.Left = text;
			}
			else if (section == 1)
			{
				headerFooter.Center = text;
			}
			else
			{
				headerFooter.Right = text;
			}
		}

		/// <summary>
		/// Часть верхнего колонтитула: 0 - левая, 1 - средняя, 2 - правая; пустая часть - null.
		/// </summary>
		public string GetHeader(int section)
		{
			return Part(Sheet.Header, section);
		}

		public void SetHeader(int section, string headerScript)
		{
			SetPart(Sheet.Header, section, headerScript);
		}

		public string GetFooter(int section)
		{
			return Part(Sheet.Footer, section);
		}

		public void SetFooter(int section, string footerScript)
		{
			SetPart(Sheet.Footer, section, footerScript);
		}

		public bool PrintDraft
		{
			get { return Print.Draft; }
			set { Print.Draft = value; }
		}

		public int FirstPageNumber
		{
			get { return Print.PageStart; }
			set { Print.PageStart = (short)value; }
		}

		/// <summary>
		/// Область печати, например "$A$1:$D$20", или null.
		/// </summary>
		public string PrintArea
		{
			get
			{
				string area = _worksheet._workbook._book.GetPrintArea(_worksheet.Index);
				return area == null ? null : area.Substring(area.LastIndexOf('!') + 1);
			}
			set
			{
				if (string.IsNullOrEmpty(value))
				{
					_worksheet._workbook._book.RemovePrintArea(_worksheet.Index);
				}
				else
				{
					_worksheet._workbook._book.SetPrintArea(_worksheet.Index, value);
				}
			}
		}

		public PrintCommentsType PrintComments
		{
			get { return !Print.Notes ? PrintCommentsType.PrintNoComments : Print.EndNote ? PrintCommentsType.PrintSheetEnd : PrintCommentsType.PrintInPlace; }
			set
			{
				Print.Notes = value != PrintCommentsType.PrintNoComments;
				Print.EndNote = value == PrintCommentsType.PrintSheetEnd;
			}
		}

		public PrintErrorsType PrintErrors
		{
			get { return (PrintErrorsType)Print.CellError; }
			set { Print.CellError = (DisplayCellErrorType)value; }
		}

		public bool PrintGridlines
		{
			get { return Sheet.IsPrintGridlines; }
			set { Sheet.IsPrintGridlines = value; }
		}

		private PrintHeadersRecord Headings
		{
			get { return (PrintHeadersRecord)Sheet.Sheet.FindFirstRecordBySid(PrintHeadersRecord.sid); }
		}

		public bool PrintHeadings
		{
			get { return Headings.PrintHeaders; }
			set { Headings.PrintHeaders = value; }
		}

		private NameRecord TitlesRecord
		{
			get { return _worksheet._workbook._book.Workbook.GetSpecificBuiltinRecord(NameRecord.BUILTIN_PRINT_TITLE, _worksheet.Index + 1); }
		}

		/// <summary>
		/// Часть имени Print_Titles листа: строки ("$1:$3") или столбцы ("$A:$B"), или null.
		/// </summary>
		private string Titles(bool rows)
		{
			NameRecord record = TitlesRecord;
			if (record == null)
			{
				return null;
			}
			foreach (string part in HSSFFormulaParser.ToFormulaString(_worksheet._workbook._book, record.NameDefinition).Split(','))
			{
				CellRangeAddress range = CellRangeAddress.ValueOf(part.Substring(part.LastIndexOf('!') + 1));
				bool wholeRows = range.FirstColumn <= 0 && (range.LastColumn == -1 || range.LastColumn == 255);
				if (rows && wholeRows)
				{
					return "$" + (range.FirstRow + 1) + ":$" + (range.LastRow + 1);
				}
				if (!rows && !wholeRows)
				{
					return "$" + CellReference.ConvertNumToColString(range.FirstColumn) + ":$" + CellReference.ConvertNumToColString(range.LastColumn);
				}
			}
			return null;
		}

		/// <summary>
		/// Пишет Print_Titles листа; уже заведённое имя правится на месте (поиск имени в NPOI 2.4.1 его не находит).
		/// </summary>
		private void SetTitles(string rows, string columns)
		{
			NameRecord record = TitlesRecord;
			if (record == null)
			{
				Sheet.RepeatingRows = string.IsNullOrEmpty(rows) ? null : CellRangeAddress.ValueOf(rows);
				Sheet.RepeatingColumns = string.IsNullOrEmpty(columns) ? null : CellRangeAddress.ValueOf(columns);
				return;
			}
			string sheet = "'" + Sheet.SheetName.Replace("'", "''") + "'!";
			var parts = new System.Collections.Generic.List<string>();
			if (!string.IsNullOrEmpty(columns))
			{
				parts.Add(sheet + columns);
			}
			if (!string.IsNullOrEmpty(rows))
			{
				CellRangeAddress range = CellRangeAddress.ValueOf(rows);
				parts.Add(sheet + "$A$" + (range.FirstRow + 1) + ":$IV$" + (range.LastRow + 1));
			}
			record.NameDefinition = parts.Count == 0 ? new Ptg[0] : HSSFFormulaParser.Parse(string.Join(",", parts), _worksheet._workbook._book, FormulaType.NamedRange, _worksheet.Index);
		}

		/// <summary>
		/// Сквозные столбцы, например "$A:$B", или null.
		/// </summary>
		public string PrintTitleColumns
		{
			get { return Titles(false); }
			set { SetTitles(Titles(true), value); }
		}

		/// <summary>
		/// Сквозные строки, например "$1:$3", или null.
		/// </summary>
		public string PrintTitleRows
		{
			get { return Titles(true); }
			set { SetTitles(value, Titles(false)); }
		}
	}

	/// <summary>
	/// Размер бумаги (значения - коды размеров .xls).
	/// </summary>
	public enum PaperSizeType
	{
		PaperLetter = 1,
		PaperA3 = 8,
		PaperA4 = 9
	}

	public enum PageOrientationType
	{
		Portrait,
		Landscape
	}

	public enum PrintOrderType
	{
		DownThenOver,
		OverThenDown
	}

	public enum PrintCommentsType
	{
		PrintNoComments,
		PrintInPlace,
		PrintSheetEnd
	}

	/// <summary>
	/// Печать ошибок (значения совпадают с кодами .xls).
	/// </summary>
	public enum PrintErrorsType
	{
		PrintErrorsDisplayed,
		PrintErrorsBlank,
		PrintErrorsDash,
		PrintErrorsNA
	}
}
