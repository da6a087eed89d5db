/*
 * Shared rendering helpers. A paper-size table gives the printable paper height used for page
 * counting. A field-by-field style copy carries fill, borders, number format, protection,
 * alignment and font from template cells, rows and columns onto the generated sheet. CopyStyle
 * writes into the destination style it is given and returns that same object, so callers can pass
 * the result straight to SetStyle.
 */
using System.Collections;
using Aspose.Cells;

namespace ObleDor.Data.Squeezer.Provider.Excel {
	internal abstract class Global {
		//******
		//Fields
		//******
		#region Fields

		private static SortedList _paperSizes = CreatePaperSizes();

		#endregion

		//*******
		//Methods
		//*******
		#region Methods

		private static SortedList CreatePaperSizes() {
			// Only A4 and A3 are listed, in millimetres; every other paper size has no entry.
			SortedList paperSizes = new SortedList();
			paperSizes.Add(PaperSizeType.PaperA4, new Size(297, 210, false));
			paperSizes.Add(PaperSizeType.PaperA3, new Size(420, 297, false));
			return paperSizes;
		}

		internal static double GetPaperHeight(Worksheet worksheet) {
			// The SortedList indexer returns null for a missing key, so an unlisted paper size
			// yields a height of 0.
			Size size = (Size)_paperSizes[worksheet.PageSetup.PaperSize];
			if (size == null) {
				return 0;
			}
			// Portrait uses the long side and any other orientation uses the short side; A4
			// portrait gives 297 and A4 landscape gives 210.
			double height = worksheet.PageSetup.Orientation == PageOrientationType.Portrait ? size._height : size._width;
			if (size._isInch) {
				height = height * 2.54;
			}
			return height;
		}

		private static void SetFont(Font dst, Font src) {
			dst.Color = src.Color;
			dst.IsBold = src.IsBold;
			dst.IsItalic = src.IsItalic;
			dst.IsStrikeout = src.IsStrikeout;
			dst.IsSubscript = src.IsSubscript;
			dst.IsSuperscript = src.IsSuperscript;
			dst.Name = src.Name;
			dst.Size = src.Size;
			dst.Underline = src.Underline;
		}

		/// <summary>
		/// A border's colour is copied only when the border is drawn; a border of type None keeps
		/// the destination's colour.
		/// </summary>
		private static void CopyBorder(Border dst, Border src) {
			dst.LineStyle = src.LineStyle;
			if (src.LineStyle != CellBorderType.None) {
				dst.Color = src.Color;
			}
		}

		/// <summary>
		/// Only the listed properties are copied; any other property keeps the destination style's
		/// value.
		/// </summary>
		internal static Style CopyStyle(Style dst, Style src) {
			dst.Name = src.Name;
			dst.BackgroundColor = src.BackgroundColor;
			dst.ForegroundColor = src.ForegroundColor;
			dst.Pattern = src.Pattern;
			CopyBorder(dst.Borders[BorderType.LeftBorder], src.Borders[BorderType.LeftBorder]);
			CopyBorder(dst.Borders[BorderType.RightBorder], src.Borders[BorderType.RightBorder]);
			CopyBorder(dst.Borders[BorderType.TopBorder], src.Borders[BorderType.TopBorder]);
			CopyBorder(dst.Borders[BorderType.BottomBorder], src.Borders[BorderType.BottomBorder]);
			CopyBorder(dst.Borders[BorderType.DiagonalUp], src.Borders[BorderType.DiagonalUp]);
			CopyBorder(dst.Borders[BorderType.DiagonalDown], src.Borders[BorderType.DiagonalDown]);
			dst.Custom = src.Custom;
			dst.IsFormulaHidden = src.IsFormulaHidden;
			dst.IsLocked = src.IsLocked;
			dst.IsTextWrapped = src.IsTextWrapped;
			dst.IndentLevel = src.IndentLevel;
			dst.Number = src.Number;
			dst.RotationAngle = src.RotationAngle;
			dst.ShrinkToFit = src.ShrinkToFit;
			SetFont(dst.Font, src.Font);
			dst.HorizontalAlignment = src.HorizontalAlignment;
			dst.VerticalAlignment = src.VerticalAlignment;
			return dst;
		}

		#endregion

		//*******
		//Classes
		//*******
		#region Classes

		internal class Size {
			internal double _height;
			internal double _width;
			internal bool _isInch;

			/// <summary>
			/// The larger dimension is always stored as _height whatever the argument order, so
			/// Size(210, 297, false) and Size(297, 210, false) are equal.
			/// </summary>
			internal Size(double height, double width, bool isInch) {
				if (height > width) {
					this._height = height;
					this._width = width;
				} else {
					this._height = width;
					this._width = height;
				}
				this._isInch = isInch;
			}
		}

		#endregion
	}
}
