// Stand-in for Aspose.Cells (cell style, font, borders and their enums): only the members that Reports.Export, the
// Excel provider (ObleDor.Data.Squeezer.Provider.Excel) and the program call, written from those calls. A style is
// a value: it is read from a cell and set back with Cell.SetStyle.
using System.Drawing;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;

namespace Aspose.Cells
{
	/// <summary>
	/// Стиль ячейки (значение, снятое со стиля .xls).
	/// </summary>
	public class Style
	{
		internal static readonly TextAlignmentType[] _horizontal = { TextAlignmentType.General, TextAlignmentType.Left, TextAlignmentType.Center,
			TextAlignmentType.Right, TextAlignmentType.Fill, TextAlignmentType.Justify, TextAlignmentType.CenterAcross, TextAlignmentType.Distributed };
		internal static readonly TextAlignmentType[] _vertical = { TextAlignmentType.Top, TextAlignmentType.Center, TextAlignmentType.Bottom,
			TextAlignmentType.Justify, TextAlignmentType.Distributed };

		internal Style(Workbook workbook, ICellStyle cs)
		{
			HSSFWorkbook book = workbook._book;
			var parent = ((HSSFCellStyle)cs).ParentStyle;
			Name = parent == null ? null : parent.UserStyleName;
			ForegroundColor = workbook.ColorAt(cs.FillForegroundColor);
			BackgroundColor = workbook.ColorAt(cs.FillBackgroundColor);
			Pattern = (BackgroundType)cs.FillPattern;
			Borders[BorderType.LeftBorder].Set(cs.BorderLeft, workbook.ColorAt(cs.LeftBorderColor));
			Borders[BorderType.RightBorder].Set(cs.BorderRight, workbook.ColorAt(cs.RightBorderColor));
			Borders[BorderType.TopBorder].Set(cs.BorderTop, workbook.ColorAt(cs.TopBorderColor));
			Borders[BorderType.BottomBorder].Set(cs.BorderBottom, workbook.ColorAt(cs.BottomBorderColor));
			Color diagonal = workbook.ColorAt(cs.BorderDiagonalColor);
			Borders[BorderType.DiagonalDown].Set(((int)cs.BorderDiagonal & 1) != 0 ? cs.BorderDiagonalLineStyle : BorderStyle.None, diagonal);
			Borders[BorderType.DiagonalUp].Set(((int)cs.BorderDiagonal & 2) != 0 ? cs.BorderDiagonalLineStyle : BorderStyle.None, diagonal);
			string format = HSSFDataFormat.GetBuiltinFormat(cs.DataFormat);
			if (format == null)
			{
				Custom = cs.GetDataFormatString();
			}
			else
			{
				Number = cs.DataFormat;
			}
			IsFormulaHidden = cs.IsHidden;
			IsLocked = cs.IsLocked;
			IsTextWrapped = cs.WrapText;
			IndentLevel = cs.Indention;
			RotationAngle = cs.Rotation;
			ShrinkToFit = cs.ShrinkToFit;
			HorizontalAlignment = _horizontal[(int)cs.Alignment];
			VerticalAlignment = cs.VerticalAlignment == NPOI.SS.UserModel.VerticalAlignment.None ? TextAlignmentType.Bottom : _vertical[(int)cs.VerticalAlignment];
			IFont font = cs.GetFont(book);
			Font.Color = workbook.ColorAt(font.Color);
			Font.IsBold = font.IsBold;
			Font.IsItalic = font.IsItalic;
			Font.IsStrikeout = font.IsStrikeout;
			Font.IsSubscript = font.TypeOffset == FontSuperScript.Sub;
			Font.IsSuperscript = font.TypeOffset == FontSuperScript.Super;
			Font.Name = font.FontName;
			Font.Size = (int)font.FontHeightInPoints;
			Font.Underline = (FontUnderlineType)font.Underline;
		}

		public string Name { get; set; }

		public Color BackgroundColor { get; set; }

		public Color ForegroundColor { get; set; }

		public BackgroundType Pattern { get; set; }

		public BorderCollection Borders { get; } = new BorderCollection();

		/// <summary>
		/// Пользовательский формат числа (null, если формат встроенный).
		/// </summary>
		public string Custom { get; set; }

		public bool IsFormulaHidden { get; set; }

		public bool IsLocked { get; set; }

		public bool IsTextWrapped { get; set; }

		public int IndentLevel { get; set; }

		/// <summary>
		/// Номер встроенного формата числа Excel (1-8: числовые и денежные, 9-10: проценты).
		/// </summary>
		public int Number { get; set; }

		public int RotationAngle { get; set; }

		public bool ShrinkToFit { get; set; }

		public Font Font { get; } = new Font();

		public TextAlignmentType HorizontalAlignment { get; set; }

		public TextAlignmentType VerticalAlignment { get; set; }

		public bool IsPercent
		{
			get { return (Custom ?? HSSFDataFormat.GetBuiltinFormat((short)Number) ?? string.Empty).Contains("%"); }
		}
	}

	/// <summary>
	/// Шрифт стиля.
	/// </summary>
	public class Font
	{
		public Color Color { get; set; }
		public bool IsBold { get; set; }
		public bool IsItalic { get; set; }
		public bool IsStrikeout { get; set; }
		public bool IsSubscript { get; set; }
		public bool IsSuperscript { get; set; }
		public string Name { get; set; }
		public int Size { get; set; }
		public FontUnderlineType Underline { get; set; }
	}

	/// <summary>
	/// Граница ячейки.
	/// </summary>
	public class Border
	{
		public CellBorderType LineStyle { get; set; }
		public Color Color { get; set; }

		internal void Set(BorderStyle lineStyle, Color color)
		{
			LineStyle = (CellBorderType)lineStyle;
			Color = color;
		}
	}

	/// <summary>
	/// Границы ячейки по видам.
	/// </summary>
	public class BorderCollection
	{
		private readonly Border[] _borders = { new Border(), new Border(), new Border(), new Border(), new Border(), new Border() };

		public Border this[BorderType type]
		{
			get { return _borders[(int)type]; }
		}
	}

	public enum BorderType
	{
		LeftBorder,
		RightBorder,
		TopBorder,
		BottomBorder,
		DiagonalDown,
		DiagonalUp
	}

	/// <summary>
	/// Вид линии (значения совпадают с кодами .xls).
	/// </summary>
	public enum CellBorderType
	{
		None,
		Thin,
		Medium,
		Dashed,
		Dotted,
		Thick,
		Double,
		Hair
	}

	/// <summary>
	/// Узор заливки (значения совпадают с кодами .xls).
	/// </summary>
	public enum BackgroundType
	{
		None,
		Solid
	}

	public enum TextAlignmentType
	{
		General,
		Left,
		Center,
		Right,
		Fill,
		Justify,
		CenterAcross,
		Distributed,
		Top,
		Bottom
	}

	/// <summary>
	/// Подчёркивание (значения совпадают с кодами .xls).
	/// </summary>
	public enum FontUnderlineType
	{
		None,
		Single,
		Double,
		Accounting = 0x21,
		DoubleAccounting = 0x22
	}
}
