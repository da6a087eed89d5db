// Stand-in for Aspose.Cells (cells, rows, columns, ranges): only the members that Reports.Export, the Excel
// provider (ObleDor.Data.Squeezer.Provider.Excel) and the program call, written from those calls, over NPOI's HSSF
// sheet. Reading a cell or a row creates nothing; writing does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Text.RegularExpressions;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;

namespace Aspose.Cells
{
	/// <summary>
	/// Ячейки листа.
	/// </summary>
	public class Cells
	{
		private static Graphics _measure;

		internal readonly Worksheet _worksheet;
		internal readonly HSSFSheet _sheet;
		internal readonly Dictionary<int, Style> _rowStyles = new Dictionary<int, Style>();
		internal readonly Dictionary<int, Style> _columnStyles = new Dictionary<int, Style>();

		internal Cells(Worksheet worksheet)
		{
			_worksheet = worksheet;
			_sheet = worksheet._sheet;
			Rows = new RowCollection(this);
			Columns = new ColumnCollection(this);
		}

		/// <summary>
		/// Each read builds a Cell that only addresses the position, and no row or cell is created
		/// until a value, formula or style is written; the Aspose.Cells indexer instead
		/// instantiates the cell on access.
		/// </summary>
		public Cell this[int row, int column]
		{
			get { return new Cell(_worksheet, row, column); }
		}

		public RowCollection Rows { get; private set; }

		public ColumnCollection Columns { get; private set; }

		private IEnumerable<IRow> FilledRows()
		{
			IEnumerator rows = _sheet.GetRowEnumerator();
			while (rows.MoveNext())
			{
				var row = (IRow)rows.Current;
				if (row.FirstCellNum >= 0)
				{
					yield return row;
				}
			}
		}

		private bool Filled(int row)
		{
			IRow r = _sheet.GetRow(row);
			return r != null && r.FirstCellNum >= 0;
		}

		/// <summary>
		/// Индекс первой строки с ячейками (0 у пустого листа).
		/// </summary>
		public int MinRow
		{
			get
			{
				for (int row = _sheet.FirstRowNum; row <= _sheet.LastRowNum; row++)
				{
					if (Filled(row))
					{
						return row;
					}
				}
				return 0;
			}
		}

		/// <summary>
		/// Индекс последней строки с ячейками (-1 у пустого листа).
		/// </summary>
		public int MaxRow
		{
			get
			{
				for (int row = _sheet.LastRowNum; row >= _sheet.FirstRowNum; row--)
				{
					if (Filled(row))
					{
						return row;
					}
				}
				return -1;
			}
		}

		public int MinColumn
		{
			get
			{
				int min = int.MaxValue;
				foreach (IRow row in FilledRows())
				{
					min = Math.Min(min, row.FirstCellNum);
				}
				return min == int.MaxValue ? 0 : min;
			}
		}

		public int MaxColumn
		{
			get
			{
				int max = -1;
				foreach (IRow row in FilledRows())
				{
					max = Math.Max(max, row.LastCellNum - 1);
				}
				return max;
			}
		}

		public ArrayList MergedCells
		{
			get
			{
				var areas = new ArrayList();
				for (int i = 0; i < _sheet.NumMergedRegions; i++)
				{
					CellRangeAddress region = _sheet.GetMergedRegion(i);
					areas.Add(new CellArea { StartRow = region.FirstRow, EndRow = region.LastRow, StartColumn = region.FirstColumn, EndColumn = region.LastColumn });
				}
				return areas;
			}
		}

		public Range CreateRange(int firstRow, int firstColumn, int totalRows, int totalColumns)
		{
			return new Range(_worksheet, firstRow, firstColumn, totalRows, totalColumns);
		}

		/// <summary>
		/// Объединяет область; область из одной ячейки не объединяется.
		/// </summary>
		public void Merge(int firstRow, int firstColumn, int totalRows, int totalColumns)
		{
			if (totalRows * totalColumns > 1)
			{
				_sheet.AddMergedRegion(new CellRangeAddress(firstRow, firstRow + totalRows - 1, firstColumn, firstColumn + totalColumns - 1));
			}
		}

		public void HideColumn(int column)
		{
			_sheet.SetColumnHidden(column, true);
		}

		/// <summary>
		/// Вставляет пустой столбец: ячейки, ширины, стили столбцов и объединения правее сдвигаются на один.
		/// </summary>
		public void InsertColumn(int column)
		{
			// Each moved formula is rewritten from its R1C1 form, so its relative references shift
			// one column whether or not the cells they point to moved, and formulas in cells that
			// stay put are left unchanged; Aspose.Cells instead adjusts references according to
			// which cells actually moved.
			int last = Math.Max(MaxColumn, column);
			foreach (IRow row in FilledRows())
			{
				for (int c = row.LastCellNum - 1; c >= column; c--)
				{
					ICell cell = row.GetCell(c);
					if (cell != null)
					{
						Range target = CreateRange(row.RowNum, c + 1, 1, 1);
						target.Copy(CreateRange(row.RowNum, c, 1, 1), new PasteOptions());
						row.RemoveCell(cell);
					}
				}
			}
			for (int c = last; c >= column; c--)
			{
				_sheet.SetColumnWidth(c + 1, _sheet.GetColumnWidth(c));
				_sheet.SetColumnHidden(c + 1, _sheet.IsColumnHidden(c));
				Style style;
				if (_columnStyles.TryGetValue(c, out style))
				{
					_columnStyles[c + 1] = style;
					_columnStyles.Remove(c);
				}
			}
			_sheet.SetColumnWidth(column, _sheet.DefaultColumnWidth * 256);
			_sheet.SetColumnHidden(column, false);
			for (int i = 0; i < _sheet.NumMergedRegions; i++)
			{
				CellRangeAddress region = _sheet.GetMergedRegion(i);
				if (region.FirstColumn >= column)
				{
					_sheet.RemoveMergedRegion(i);
					_sheet.AddMergedRegion(new CellRangeAddress(region.FirstRow, region.LastRow, region.FirstColumn + 1, region.LastColumn + 1));
					i--;
				}
			}
		}

		/// <summary>
		/// Ширина столбца в знаках; у скрытого столбца - 0.
		/// </summary>
		public double GetColumnWidth(int column)
		{
			return _sheet.IsColumnHidden(column) ? 0 : _sheet.GetColumnWidth(column) / 256.0;
		}

		public void SetColumnWidth(int column, double width)
		{
			_sheet.SetColumnWidth(column, (int)Math.Round(width * 256));
		}

		/// <summary>
		/// Ширина в дюймах: знак - 7 точек, плюс 5 точек полей, при 96 точках на дюйм.
		/// </summary>
		public void SetColumnWidthInch(int column, double inches)
		{
			SetColumnWidth(column, Math.Max(0, (inches * 96 - 5) / 7));
		}

		/// <summary>
		/// Высота строки в пунктах.
		/// </summary>
		public double GetRowHeight(int row)
		{
			IRow r = _sheet.GetRow(row);
			return r == null ? _sheet.DefaultRowHeightInPoints : r.HeightInPoints;
		}

		public void SetRowHeight(int row, double height)
		{
			(_sheet.GetRow(row) ?? _sheet.CreateRow(row)).HeightInPoints = (float)height;
		}

		internal ICellStyle DefaultCellStyle
		{
			get { return _worksheet._workbook._book.GetCellStyleAt(15); }
		}

		/// <summary>
		/// Записывает выданные стили строк и столбцов в лист .xls.
		/// </summary>
		internal void Flush()
		{
			foreach (KeyValuePair<int, Style> pair in _rowStyles)
			{
				(_sheet.GetRow(pair.Key) ?? _sheet.CreateRow(pair.Key)).RowStyle = _worksheet._workbook.GetCellStyle(pair.Value);
			}
			foreach (KeyValuePair<int, Style> pair in _columnStyles)
			{
				_sheet.SetDefaultColumnStyle(pair.Key, _worksheet._workbook.GetCellStyle(pair.Value));
			}
		}

		/// <summary>
		/// Подбирает высоту строки по тексту ячеек столбцов first..last (объединённые и скрытые ячейки не учитываются).
		/// </summary>
		internal void FitRow(int row, int firstColumn, int lastColumn)
		{
			IRow r = _sheet.GetRow(row);
			if (r == null)
			{
				return;
			}
			double height = _sheet.DefaultRowHeightInPoints;
			_measure = _measure ?? Graphics.FromImage(new Bitmap(1, 1));
			for (int c = Math.Max(0, firstColumn); c <= lastColumn; c++)
			{
				ICell cell = r.GetCell(c);
				int width = _sheet.GetColumnWidth(c) * 7 / 256 + 5;
				string text = this[row, c].StringValue;
				if (cell == null || text.Length == 0 || _sheet.IsColumnHidden(c) || width <= 5 || IsMerged(row, c))
				{
					continue;
				}
				IFont f = cell.CellStyle.GetFont(_worksheet._workbook._book);
				using (var font = new System.Drawing.Font(f.FontName, (float)f.FontHeightInPoints, f.IsBold ? FontStyle.Bold : FontStyle.Regular, GraphicsUnit.Point))
				{
					SizeF size = _measure.MeasureString(text, font, cell.CellStyle.WrapText ? width : int.MaxValue);
					height = Math.Max(height, size.Height * 72 / _measure.DpiY);
				}
			}
			r.HeightInPoints = (float)Math.Min(409, height);
		}

		private bool IsMerged(int row, int column)
		{
			for (int i = 0; i < _sheet.NumMergedRegions; i++)
			{
				if (_sheet.GetMergedRegion(i).IsInRange(row, column))
				{
					return true;
				}
			}
			return false;
		}
	}

	/// <summary>
	/// Ячейка листа; до первой записи ячейка в файле не создаётся.
	/// </summary>
	public class Cell
	{
		internal Cell(Worksheet worksheet, int row, int column)
		{
			Worksheet = worksheet;
			Row = row;
			Column = column;
		}

		public Worksheet Worksheet { get; private set; }

		public int Row { get; private set; }

		public int Column { get; private set; }

		private ICell Find()
		{
			IRow row = Worksheet._sheet.GetRow(Row);
			return row == null ? null : row.GetCell(Column);
		}

		private ICell Make()
		{
			IRow row = Worksheet._sheet.GetRow(Row) ?? Worksheet._sheet.CreateRow(Row);
			return row.GetCell(Column) ?? row.CreateCell(Column);
		}

		/// <summary>
		/// Значение: string, double, bool, DateTime (для формул - вычисленное) или null.
		/// </summary>
		public object Value
		{
			get
			{
				ICell cell = Find();
				if (cell == null)
				{
					return null;
				}
				CellType type = cell.CellType == CellType.Formula ? cell.CachedFormulaResultType : cell.CellType;
				switch (type)
				{
					case CellType.String:
						return cell.StringCellValue;
					case CellType.Numeric:
						return DateUtil.IsCellDateFormatted(cell) ? (object)cell.DateCellValue : cell.NumericCellValue;
					case CellType.Boolean:
						return cell.BooleanCellValue;
					case CellType.Error:
						return StringValue;
					default:
						return null;
				}
			}
			set { PutValue(value); }
		}

		/// <summary>
		/// Значение в виде текста по формату ячейки; у пустой ячейки - пустая строка.
		/// </summary>
		public string StringValue
		{
			get
			{
				ICell cell = Find();
				if (cell == null)
				{
					return string.Empty;
				}
				if (cell.CellType != CellType.Formula)
				{
					return Worksheet._workbook._formatter.FormatCellValue(cell);
				}
				// A formula shows its last computed (cached) result.
				switch (cell.CachedFormulaResultType)
				{
					case CellType.Numeric:
						return Worksheet._workbook._formatter.FormatRawCellContents(cell.NumericCellValue, cell.CellStyle.DataFormat, cell.CellStyle.GetDataFormatString());
					case CellType.String:
						return cell.StringCellValue;
					case CellType.Boolean:
						return cell.BooleanCellValue ? "TRUE" : "FALSE";
					default:
						return string.Empty;
				}
			}
		}

		public bool IsFormula
		{
			get
			{
				ICell cell = Find();
				return cell != null && cell.CellType == CellType.Formula;
			}
		}

		/// <summary>
		/// Формула в виде "=A1+B1".
		/// </summary>
		public string Formula
		{
			get { return IsFormula ? "=" + Find().CellFormula : null; }
			set { Make().SetCellFormula(value.TrimStart('=')); }
		}

		/// <summary>
		/// Формула в стиле R1C1 (ссылки относительно этой ячейки), например "=R[-1]C+RC[-2]".
		/// </summary>
		public string R1C1Formula
		{
			get { return IsFormula ? R1C1.FromA1(Formula, Row, Column) : null; }
			set { Formula = R1C1.ToA1(value, Row, Column); }
		}

		public void PutValue(object value)
		{
			if (value == null)
			{
				ICell found = Find();
				if (found != null)
				{
					found.SetCellType(CellType.Blank);
				}
				return;
			}
			ICell cell = Make();
			if (value is string)
			{
				cell.SetCellValue((string)value);
			}
			else if (value is bool)
			{
				cell.SetCellValue((bool)value);
			}
			else if (value is DateTime)
			{
				cell.SetCellValue((DateTime)value);
			}
			else if (value is IConvertible)
			{
				cell.SetCellValue(Convert.ToDouble(value));
			}
			else
			{
				cell.SetCellValue(value.ToString());
			}
		}

		public Style GetStyle()
		{
			ICell cell = Find();
			return new Style(Worksheet._workbook, cell == null ? Worksheet.Cells.DefaultCellStyle : cell.CellStyle);
		}

		public void SetStyle(Style style)
		{
			Make().CellStyle = Worksheet._workbook.GetCellStyle(style);
		}
	}

	/// <summary>
	/// Строки листа.
	/// </summary>
	public class RowCollection
	{
		private readonly Cells _cells;

		internal RowCollection(Cells cells)
		{
			_cells = cells;
		}

		public Row this[int index]
		{
			get { return new Row(_cells, index); }
		}
	}

	/// <summary>
	/// Строка листа.
	/// </summary>
	public class Row
	{
		private readonly Cells _cells;

		internal Row(Cells cells, int index)
		{
			_cells = cells;
			Index = index;
		}

		public int Index { get; private set; }

		/// <summary>
		/// Высота в пунктах.
		/// </summary>
		public double Height
		{
			get { return _cells.GetRowHeight(Index); }
		}

		/// <summary>
		/// Стиль строки; изменения записываются в лист при сохранении книги.
		/// </summary>
		public Style Style
		{
			get
			{
				Style style;
				if (!_cells._rowStyles.TryGetValue(Index, out style))
				{
					IRow row = _cells._sheet.GetRow(Index);
					style = new Style(_cells._worksheet._workbook, row != null && row.IsFormatted ? row.RowStyle : _cells.DefaultCellStyle);
					_cells._rowStyles.Add(Index, style);
				}
				return style;
			}
		}
	}

	/// <summary>
	/// Столбцы листа.
	/// </summary>
	public class ColumnCollection
	{
		private readonly Cells _cells;

		internal ColumnCollection(Cells cells)
		{
			_cells = cells;
		}

		public Column this[int index]
		{
			get { return new Column(_cells, index); }
		}
	}

	/// <summary>
	/// Столбец листа.
	/// </summary>
	public class Column
	{
		private readonly Cells _cells;
		private readonly int _index;

		internal Column(Cells cells, int index)
		{
			_cells = cells;
			_index = index;
		}

		/// <summary>
		/// Стиль столбца; изменения записываются в лист при сохранении книги.
		/// </summary>
		public Style Style
		{
			get
			{
				Style style;
				if (!_cells._columnStyles.TryGetValue(_index, out style))
				{
					style = new Style(_cells._worksheet._workbook, _cells._sheet.GetColumnStyle(_index) ?? _cells.DefaultCellStyle);
					_cells._columnStyles.Add(_index, style);
				}
				return style;
			}
		}
	}

	/// <summary>
	/// Прямоугольная область ячеек листа.
	/// </summary>
	public class Range
	{
		private readonly int _firstRow;
		private readonly int _firstColumn;
		private readonly int _rowCount;
		private readonly int _columnCount;

		internal Range(Worksheet worksheet, int firstRow, int firstColumn, int rowCount, int columnCount)
		{
			Worksheet = worksheet;
			_firstRow = firstRow;
			_firstColumn = firstColumn;
			_rowCount = rowCount;
			_columnCount = columnCount;
		}

		public Worksheet Worksheet { get; private set; }

		/// <summary>
		/// Копирует значения, формулы (со сдвигом относительных ссылок) и стили области source, в том числе из другой книги.
		/// </summary>
		public void Copy(Range source, PasteOptions options)
		{
			// The options argument is not read, so every copy takes values, formulas and styles,
			// as PasteType.All does in Aspose.Cells.
			for (int i = 0; i < source._rowCount; i++)
			{
				for (int j = 0; j < source._columnCount; j++)
				{
					Cell from = source.Worksheet.Cells[source._firstRow + i, source._firstColumn + j];
					Cell to = Worksheet.Cells[_firstRow + i, _firstColumn + j];
					to.SetStyle(from.GetStyle());
					if (from.IsFormula)
					{
						to.R1C1Formula = from.R1C1Formula;
					}
					else
					{
						to.PutValue(from.Value);
					}
				}
			}
		}
	}

	/// <summary>
	/// Границы области (включительно).
	/// </summary>
	public struct CellArea
	{
		public int StartRow;
		public int StartColumn;
		public int EndRow;
		public int EndColumn;
	}

	/// <summary>
	/// Параметры вставки.
	/// </summary>
	public class PasteOptions
	{
		public PasteType PasteType { get; set; }
	}

	public enum PasteType
	{
		All
	}

	/// <summary>
	/// Перевод ссылок формулы между видами A1 и R1C1 относительно ячейки (текст в кавычках не трогается).
	/// </summary>
	internal static class R1C1
	{
		private static readonly Regex _a1 = new Regex(@"(?<![\w.$])(\$?)([A-Z]{1,3})(\$?)(\d+)(?![\w(])");
		private static readonly Regex _r1c1 = new Regex(@"(?<![\w.])R(\[-?\d+\]|\d*)C(\[-?\d+\]|\d*)(?![\w(])");

		private static string OutsideQuotes(string formula, MatchEvaluator evaluator, Regex regex)
		{
			string[] parts = formula.Split('"');
			for (int i = 0; i < parts.Length; i += 2)
			{
				parts[i] = regex.Replace(parts[i], evaluator);
			}
			return string.Join("\"", parts);
		}

		internal static string FromA1(string formula, int row, int column)
		{
			return OutsideQuotes(formula, m => "R" + Part(m.Groups[3].Value, int.Parse(m.Groups[4].Value) - 1, row)
				+ "C" + Part(m.Groups[1].Value, CellReference.ConvertColStringToIndex(m.Groups[2].Value), column), _a1);
		}

		private static string Part(string absolute, int index, int origin)
		{
			return absolute == "$" ? (index + 1).ToString() : index == origin ? string.Empty : "[" + (index - origin) + "]";
		}

		internal static string ToA1(string formula, int row, int column)
		{
			return OutsideQuotes(formula, m =>
			{
				int c;
				int r;
				string columnDollar = Index(m.Groups[2].Value, column, out c);
				string rowDollar = Index(m.Groups[1].Value, row, out r);
				return columnDollar + CellReference.ConvertNumToColString(c) + rowDollar + (r + 1);
			}, _r1c1);
		}

		private static string Index(string part, int origin, out int index)
		{
			if (part.Length == 0)
			{
				index = origin;
				return string.Empty;
			}
			if (part[0] == '[')
			{
				index = origin + int.Parse(part.Trim('[', ']'));
				return string.Empty;
			}
			index = int.Parse(part) - 1;
			return "$";
		}
	}
}
