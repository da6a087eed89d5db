// Stand-in for Aspose.Cells (workbook, sheets, licence): only the members that Reports.Export, the Excel provider
// (ObleDor.Data.Squeezer.Provider.Excel) and the program call, written from those calls; the .xls work is handed
// to NPOI's HSSF engine.
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;

namespace Aspose.Cells
{
	/// <summary>
	/// Книга Excel в формате .xls (поверх HSSFWorkbook). Новая книга содержит один лист.
	/// </summary>
	public class Workbook
	{
		internal HSSFWorkbook _book;
		internal DataFormatter _formatter = new DataFormatter();
		private readonly Dictionary<string, ICellStyle> _styles = new Dictionary<string, ICellStyle>();

		public Workbook()
		{
			Attach(new HSSFWorkbook());
			_book.CreateSheet("Sheet1");
		}

		/// <summary>
		/// Only .xls (BIFF8) streams can be read here, because the stream goes straight to
		/// HSSFWorkbook, which throws on other formats; Aspose.Cells detects the format and also
		/// opens .xlsx and others.
		/// </summary>
		public Workbook(Stream stream)
		{
			Attach(new HSSFWorkbook(stream));
		}

		/// <summary>
		/// Заменяет содержимое книги книгой из потока.
		/// </summary>
		public void Open(Stream stream)
		{
			Attach(new HSSFWorkbook(stream));
		}

		private void Attach(HSSFWorkbook book)
		{
			_book = book;
			_styles.Clear();
			Worksheets = new WorksheetCollection(this);
			Settings = new WorkbookSettings(book);
		}

		public WorksheetCollection Worksheets { get; private set; }

		public WorkbookSettings Settings { get; private set; }

		/// <summary>
		/// Задаёт цвет палитры .xls; index от 0 до 55 (ячейки палитры HSSF 8..63).
		/// </summary>
		public void ChangePalette(Color color, int index)
		{
			_book.GetCustomPalette().SetColorAtIndex((short)(index + 8), color.R, color.G, color.B);
		}

		/// <summary>
		/// This always writes .xls, whatever the file name's extension; Aspose.Cells picks the save
		/// format from the extension.
		/// </summary>
		public void Save(string fileName)
		{
			using (var stream = File.Create(fileName))
			{
				Write(stream);
			}
		}

		public MemoryStream SaveToStream()
		{
			var stream = new MemoryStream();
			Write(stream);
			return stream;
		}

		private void Write(Stream stream)
		{
			foreach (Worksheet sheet in Worksheets)
			{
				sheet.Cells.Flush();
			}
			// Formulas are computed by Excel when it opens the file.
			_book.ForceFormulaRecalculation = true;
			_book.Write(stream);
		}

		internal Color ColorAt(short index)
		{
			var color = index >= 8 && index < 64 ? _book.GetCustomPalette().GetColor(index) : null;
			if (color == null)
			{
				return Color.Empty;
			}
			byte[] rgb = color.RGB;
			return Color.FromArgb(rgb[0], rgb[1], rgb[2]);
		}

		/// <summary>
		/// Индекс палитры .xls для цвета: точный, иначе ближайший; пустой цвет - automatic.
		/// </summary>
		internal short IndexOf(Color color, short automatic)
		{
			if (color.IsEmpty)
			{
				return automatic;
			}
			HSSFPalette palette = _book.GetCustomPalette();
			return (palette.FindColor(color.R, color.G, color.B) ?? palette.FindSimilarColor(color.R, color.G, color.B)).Indexed;
		}

		internal IFont GetFont(Font f)
		{
			short color = IndexOf(f.Color, HSSFColor.COLOR_NORMAL);
			short weight = (short)(f.IsBold ? FontBoldWeight.Bold : FontBoldWeight.Normal);
			var offset = f.IsSuperscript ? FontSuperScript.Super : f.IsSubscript ? FontSuperScript.Sub : FontSuperScript.None;
			var underline = (NPOI.SS.UserModel.FontUnderlineType)f.Underline;
			IFont font = _book.FindFont(weight, color, (short)(f.Size * 20), f.Name, f.IsItalic, f.IsStrikeout, offset, underline);
			if (font == null)
			{
				font = _book.CreateFont();
				font.Boldweight = weight;
				font.Color = color;
				font.FontHeight = f.Size * 20;
				font.FontName = f.Name;
				font.IsItalic = f.IsItalic;
				font.IsStrikeout = f.IsStrikeout;
				font.TypeOffset = offset;
				font.Underline = underline;
			}
			return font;
		}

		/// <summary>
		/// Стиль ячейки .xls для значения стиля; одинаковые значения делят один стиль (в .xls их не больше 4000).
		/// </summary>
		internal ICellStyle GetCellStyle(Style s)
		{
			IFont font = GetFont(s.Font);
			short format = string.IsNullOrEmpty(s.Custom) ? (short)s.Number : _book.CreateDataFormat().GetFormat(s.Custom);
			short foreground = IndexOf(s.ForegroundColor, HSSFColor.Automatic.Index);
			short background = IndexOf(s.BackgroundColor, (short)(HSSFColor.Automatic.Index + 1));
			short[] borderColors = new short[6];
			for (int i = 0; i < 6; i++)
			{
				borderColors[i] = IndexOf(s.Borders[(BorderType)i].Color, HSSFColor.Automatic.Index);
			}
			Border up = s.Borders[BorderType.DiagonalUp], down = s.Borders[BorderType.DiagonalDown];
			var diagonal = (BorderDiagonal)((down.LineStyle != CellBorderType.None ? 1 : 0) | (up.LineStyle != CellBorderType.None ? 2 : 0));
			Border shown = up.LineStyle != CellBorderType.None ? up : down;
			var horizontal = (HorizontalAlignment)System.Math.Max(0, System.Array.IndexOf(Style._horizontal, s.HorizontalAlignment));
			int vertical = System.Array.IndexOf(Style._vertical, s.VerticalAlignment);
			string key = string.Join("|", font.Index, format, foreground, background, s.Pattern, string.Join(",", borderColors),
				s.Borders[BorderType.LeftBorder].LineStyle, s.Borders[BorderType.RightBorder].LineStyle, s.Borders[BorderType.TopBorder].LineStyle,
				s.Borders[BorderType.BottomBorder].LineStyle, diagonal, shown.LineStyle, s.IsFormulaHidden, s.IsLocked, s.IsTextWrapped,
				s.IndentLevel, s.RotationAngle, s.ShrinkToFit, horizontal, vertical);
			ICellStyle cs;
			if (_styles.TryGetValue(key, out cs))
			{
				return cs;
			}
			cs = _book.CreateCellStyle();
			cs.SetFont(font);
			cs.DataFormat = format;
			cs.FillForegroundColor = foreground;
			cs.FillBackgroundColor = background;
			cs.FillPattern = (FillPattern)s.Pattern;
			cs.BorderLeft = (BorderStyle)s.Borders[BorderType.LeftBorder].LineStyle;
			cs.BorderRight = (BorderStyle)s.Borders[BorderType.RightBorder].LineStyle;
			cs.BorderTop = (BorderStyle)s.Borders[BorderType.TopBorder].LineStyle;
			cs.BorderBottom = (BorderStyle)s.Borders[BorderType.BottomBorder].LineStyle;
			cs.LeftBorderColor = borderColors[(int)BorderType.LeftBorder];
			cs.RightBorderColor = borderColors[(int)BorderType.RightBorder];
			cs.TopBorderColor = borderColors[(int)BorderType.TopBorder];
			cs.BottomBorderColor = borderColors[(int)BorderType.BottomBorder];
			cs.BorderDiagonal = diagonal;
			cs.BorderDiagonalLineStyle = (BorderStyle)shown.LineStyle;
			cs.BorderDiagonalColor = IndexOf(shown.Color, HSSFColor.Automatic.Index);
			cs.IsHidden = s.IsFormulaHidden;
			cs.IsLocked = s.IsLocked;
			cs.WrapText = s.IsTextWrapped;
			cs.Indention = (short)s.IndentLevel;
			cs.Rotation = (short)s.RotationAngle;
			cs.ShrinkToFit = s.ShrinkToFit;
			cs.Alignment = horizontal;
			cs.VerticalAlignment = (VerticalAlignment)(vertical < 0 ? 2 : vertical);
			_styles.Add(key, cs);
			return cs;
		}
	}

	/// <summary>
	/// Настройки окна книги.
	/// </summary>
	public class WorkbookSettings
	{
		private readonly HSSFWorkbook _book;

		internal WorkbookSettings(HSSFWorkbook book)
		{
			_book = book;
		}

		public bool IsHScrollBarVisible
		{
			get { return _book.Workbook.WindowOne.DisplayHorizontalScrollbar; }
			set { _book.Workbook.WindowOne.DisplayHorizontalScrollbar = value; }
		}

		public bool IsVScrollBarVisible
		{
			get { return _book.Workbook.WindowOne.DisplayVerticalScrollbar; }
			set { _book.Workbook.WindowOne.DisplayVerticalScrollbar = value; }
		}
	}

	/// <summary>
	/// Листы книги в порядке их следования.
	/// </summary>
	public class WorksheetCollection : IEnumerable
	{
		private readonly Workbook _workbook;
		private readonly Dictionary<ISheet, Worksheet> _sheets = new Dictionary<ISheet, Worksheet>();

		internal WorksheetCollection(Workbook workbook)
		{
			_workbook = workbook;
		}

		private Worksheet Get(ISheet sheet)
		{
			Worksheet worksheet;
			if (!_sheets.TryGetValue(sheet, out worksheet))
			{
				_sheets.Add(sheet, worksheet = new Worksheet(_workbook, (HSSFSheet)sheet));
			}
			return worksheet;
		}

		public Worksheet this[int index]
		{
			get { return Get(_workbook._book.GetSheetAt(index)); }
		}

		/// <summary>
		/// Лист по имени или null.
		/// </summary>
		public Worksheet this[string name]
		{
			get
			{
				ISheet sheet = _workbook._book.GetSheet(name);
				return sheet == null ? null : Get(sheet);
			}
		}

		public int Count
		{
			get { return _workbook._book.NumberOfSheets; }
		}

		/// <summary>
		/// Добавляет лист "SheetN" в конец книги и возвращает его индекс.
		/// </summary>
		public int Add()
		{
			int n = Count + 1;
			while (_workbook._book.GetSheet("Sheet" + n) != null)
			{
				n++;
			}
			_workbook._book.CreateSheet("Sheet" + n);
			return Count - 1;
		}

		public IEnumerator GetEnumerator()
		{
			for (int i = 0; i < Count; i++)
			{
				yield return this[i];
			}
		}
	}

	/// <summary>
	/// Лицензия: ничего не открывает, замена лицензий не проверяет.
	/// </summary>
	public class License
	{
		/// <summary>
		/// The empty body ignores the name and loads or checks nothing; Aspose.Cells reads the
		/// licence there and throws when it is missing or invalid.
		/// </summary>
		public void SetLicense(string licenseName)
		{
		}
	}
}
