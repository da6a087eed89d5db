/*
 * Holds a grid of nullable values in which each row is labelled by a key (a string array of one or
 * more parts) and each column by a name, and builds new matrices from it. Shape checks (Kind,
 * IsCompatible, IsSuper) and label checks (IsStrongCompatible, IsTheSame) compare two matrices.
 * The convolution methods fold cells with a caller-supplied ValueOp into a scalar, a single
 * column, a single row or grouped rows. Filter settings (SpecificFilter, SpecificFilterCount,
 * SpecificDicts, ConvolutionSpecific) are passed from the source to the result. Both ColSpec
 * methods also set ConvolutionSpecific on the source itself before building anything. In
 * FindBySpecific, as in SpecificComparer, a key part j above 0 is compared only when filter flag
 * j-1 is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Draveno.Cyrovel.Velbevo.DalmeVia.Grammars.Runtime.Types {
	/// <summary>
	/// Класс матрицы - хранит Values, Rows и Columns
	/// </summary>
	public class RawMatrix<T> where T : struct
	{
		/// <summary>
		/// Cells are stored row by row as Values[row][column], one inner array per row key, each
		/// sized to the column count when built; every cell starts null.
		/// </summary>
		protected T?[][] Values;
		/// <summary>
		/// Random per-instance id, used only by ToString to tell instances apart in dumps.
		/// </summary>
		private readonly Guid _id = Guid.NewGuid();
		public List<string[]> Rows;
		public List<string> Columns;
		public bool[] SpecificFilter = new bool[3];
		public string[] SpecificDicts = new[] { string.Empty, string.Empty, string.Empty };
		public int Section;
		public bool BySpecificFilter;
		public int SpecificFilterCount;
		public bool MultipleRows;
		public bool WithoutRows;
		public int ConvolutionSpecific;
		public bool HasConditionRows;

		/// <summary>
		/// Single shared instance with section 0, no rows and no columns; its WithoutRows flag
		/// makes ToScalar give a zero scalar and ColConvolution return the matrix itself.
		/// </summary>
		public static readonly RawMatrix<T> Empty = new RawMatrix<T>(0, new string[0][], new string[0]) { WithoutRows = true };

		/// <summary>
		/// Reuses the other matrix's section and its Rows and Columns list objects themselves, so
		/// later edits to those lists show in both; cells start null and the flag fields keep their
		/// defaults.
		/// </summary>
		public RawMatrix(RawMatrix<T> other)
		{
			Init(other.Section, other.Rows, other.Columns);
		}

		public RawMatrix(int section, IEnumerable<string[]> rows, IEnumerable<string> columns)
		{
			// The sequences are copied into new lists, but the string arrays of the row keys are
			// the same objects.
			Init(section, new List<string[]>(rows), new List<string>(columns));
		}
			
		private void Init(int section, List<string[]> rows, List<string> columns)
		{
			Section = section;
			Rows = rows;
			Columns = columns;
			Values = new T?[Rows.Count][];

			var n = Columns.Count;
			for (var i = 0; i < Values.Length; i++) {
				Values[i] = new T?[n];
			}
		}

		public T? this[int row, int column]
		{
			get
			{
				return Values[row][column];
			}
			set
			{
				Values[row][column] = value;
			}
		}

		/// <summary>
		/// Returns the cell in the given column of the first row whose key matches, or null when
		/// none does; multi-part keys only match multi-part rows, and single-part keys only match
		/// single-part rows.
		/// </summary>
		public T? FindBySpecific(string[] row, int column, bool[] specificFilter, bool withRowNumber)
		{
			for (var i = 0; i < RowCount; i++)
			{
				// b sums the absolute ordinal differences of the filtered parts, so it is zero
				// only when every compared part is equal; without Math.Abs a negative and a
				// positive difference could cancel out. Example: filter {false,true,false} with
				// key {"7","a","b"} compares only part 2, and parts past the shorter key are
				// skipped.
				var b = 0;
				var n = Math.Min(Rows[i].Length, row.Length);
				if (row.Length > 1)
				{
					// Part 0 is compared only when withRowNumber is set.
					if (Rows[i].Length == 1 || (withRowNumber && row[0] != Rows[i][0]))
					{
						continue;
					}
					for (var j = 1; j < n; j++)
					{
						if (specificFilter[j - 1])
						{
							b += Math.Abs(string.CompareOrdinal(Rows[i][j], row[j]));
						}
					}
				}
				else
				{
					if (Rows[i].Length > 1)
					{
						continue;
					}
					b = string.CompareOrdinal(Rows[i][0], row[0]);
				}
				if (b == 0)
				{
					return this[i, column];
				}
			}
			return null;
		}

		public int RowCount
		{
			get { return Rows.Count; }
		}

		public int ColCount
		{
			get { return Columns.Count; }
		}

		public bool IsScalar()
		{
			return ColCount == 1 && RowCount == 1;
		}

		public bool IsVector()
		{
			// Square shapes are excluded, so 1x1 is a scalar and 0x0 is not a vector; 1x3 and 4x1
			// are vectors, and 2x2 and 0x0 fall to Matrix in Kind.
			return (ColCount == 1 || RowCount == 1) && !(ColCount == RowCount);
		}

		public MatrixKind Kind
		{
			get
			{
				if (IsScalar())
				{
					return MatrixKind.Scalar;
				}
				return IsVector() ? MatrixKind.Vector : MatrixKind.Matrix;
			}
		}

		public bool IsCompatible(RawMatrix<T> other)
		{
			// True when the shapes match, when one side has one row and the column counts match,
			// when one side has one column and the row counts match, or when either side is 1x1.
			// Example: 1x4 with 3x4 passes, 2x3 with 3x2 fails.
			return 
				RowCount == other.RowCount && ColCount == other.ColCount || 
				(RowCount == 1 || other.RowCount == 1) && ColCount == other.ColCount || 
				(ColCount == 1 || other.ColCount == 1) && RowCount == other.RowCount || 
				IsScalar() || other.IsScalar();
		}

		public bool IsStrongCompatible(RawMatrix<T> other)
		{
			// Matching row keys or matching column names is enough. Under the length restriction,
			// a list with exactly one entry in this matrix never counts as a match.
			if (RowsCompare(Rows, other.Rows, false))
			{
				return true;
			}
			return ListCompare(Columns, other.Columns, false);
		}

		public delegate Boolean CompareOp(T? value1, T? value2, double fault);

		public delegate T? ValueOp(T? value1, T? value2);

		public bool IsTheSame(RawMatrix<T> other, CompareOp op)
		{
			if (RowCount != other.RowCount || ColCount != other.ColCount)
			{
				return false;
			}
			if (!ListCompare(Columns, other.Columns, true))
			{
				return false;
			}
			if (!RowsCompare(Rows, other.Rows, true))
			{
				return false;
			}
			for (var i = 0; i < RowCount; i++)
			{
				for (var j = 0; j < ColCount; j++)
				{
					// Cells that are null on both sides count as equal without calling op. If only
					// one side is null, op still receives it, with a fault of 0.
					if (this[i, j] == null && other[i, j] == null)
					{
						continue;
					}
					if (!op(this[i, j], other[i, j], 0))
					{
						return false;
					}
				}
			}
			return true;
		}

		private static bool ListCompare(List<string> list1, List<string> list2, bool noLengthRestriction)
		{
			// Needs equal counts. Unless noLengthRestriction is set, a single-entry list1 fails,
			// while two empty lists compare equal.
			if ((noLengthRestriction || list1.Count != 1) && list1.Count == list2.Count)
			{
				int n = list1.Count;
				for (var i = 0; i < n; i++)
				{
					if (list1[i] != list2[i])
					{
						return false;
					}
				}
				return true;
			}
			return false;
		}

		private static bool RowsCompare(List<string[]> list1, List<string[]> list2,
			bool noLengthRestriction)
		{
			if ((noLengthRestriction || list1.Count != 1) && list1.Count == list2.Count)
			{
				int n = list1.Count;
				for (var i = 0; i < n; i++)
				{
					// Keys of different lengths are compared only over their shared leading parts,
					// so {"1"} matches {"1","x"}.
					int jn = Math.Min(list1[i].Length, list2[i].Length);
					for (var j = 0; j < jn; j++)
					{
						if (list1[i][j] != list2[i][j])
						{
							return false;
						}
					}
				}
				return true;
			}
			return false;
		}

		public bool IsSuper(RawMatrix<T> other)
		{
			// Throws unless IsCompatible holds.
			if (IsCompatible(other))
			{
				// A matrix of different shape that is smaller than other in either dimension is
				// not super. Example: 1x4 against 3x4 gives false, 3x4 against 1x4 gives true.
				if ((RowCount != other.RowCount || ColCount != other.ColCount) && (RowCount < other.RowCount || ColCount < other.ColCount))
				{
					return false;
				}
				// A matrix in section 0 is never super to one in a non-zero section.
				if (Section == 0 && other.Section != 0)
				{
					return false;
				}
				return true;
			}
			throw new InvalidOperationException("Неправильное использование метода IsSuper");
		}

		public static RawMatrix<T> CreateScalarMatrix(int section, T? value)
		{
			// The object initializer writes cell [0,0] through the indexer after the constructor
			// has sized the 1x1 grid; both labels are "_".
			return new RawMatrix<T>(section, new[] { new[] { "_" } }, new[] { "_" }) { [0, 0] = value };
		}

		public RawMatrix<T> ToScalar(ValueOp op)
		{
			// A matrix without rows reduces to default(T), which is zero for numeric types, and
			// the result keeps the WithoutRows flag.
			if (WithoutRows)
			{
				var m = CreateScalarMatrix(Section, new T?(new T()));
				m.WithoutRows = true;
				return m;
			}
			// The fold starts from default(T) and runs row by row; op may receive null cells as
			// its second operand.
			var sum = new T?(new T());
			var columnsCount = ColCount;
			var rowsCount = RowCount;
			for (var i = 0; i < rowsCount; i++)
			{
				for (var j = 0; j < columnsCount; j++)
				{
					sum = op(sum, Values[i][j]);
				}
			}

			return CreateScalarMatrix(Section, sum);
		}

		public RawMatrix<T> RowConvolution(ValueOp op)
		{
			// Keeps the row keys and folds each row into one column "_". The filter array and the
			// dictionary array are shared with this matrix, not copied.
			var res = new RawMatrix<T>(Section, Rows, new[] { "_" })
			{
				SpecificFilter = SpecificFilter,
				ConvolutionSpecific = ConvolutionSpecific,
				SpecificDicts = SpecificDicts,
				HasConditionRows = HasConditionRows
			};
			var columnsCount = ColCount;
			var rowsCount = RowCount;
			for (var i = 0; i < rowsCount; i++)
			{
				var sum = new T?(new T());
				for (var j = 0; j < columnsCount; j++)
				{
					sum = op(sum, Values[i][j]);
				}
				res[i, 0] = sum;
			}

			return res;
		}

		public RawMatrix<T> ColConvolution(ValueOp op)
		{
			// A matrix without rows is returned itself, not a copy.
			if (WithoutRows)
			{
				return this;
			}
			// The result has one row key "_" and the same column names; each cell folds its column
			// from top to bottom, starting from default(T).
			var res = new RawMatrix<T>(Section, new[] { new[] { "_" } }, Columns);
			var columnsCount = ColCount;
			var rowsCount = RowCount;
			for (var i = 0; i < columnsCount; i++)
			{
				var sum = new T?(new T());
				for (var j = 0; j < rowsCount; j++)
				{
					sum = op(sum, Values[j][i]);
				}
				res[0, i] = sum;
			}

			return res;
		}

		public RawMatrix<T> ColSpec1Convolution(ValueOp op)
		{
			// This is set on the source matrix, before any branch returns.
			ConvolutionSpecific = 1;
			// Only the first row is checked, so single-part keys are assumed for the whole matrix;
			// a matrix with no rows skips this check.
			if (Rows.Count > 0 && Rows[0].Length <= 1)
			{
				return ColConvolution(op);
			}
			// Input without rows: any SpecificFilterCount above 1 becomes 1, otherwise it becomes
			// 0 and BySpecificFilter is cleared; this matrix is changed in place and returned.
			if (WithoutRows)
			{
				if (SpecificFilterCount > 1)
				{
					SpecificFilterCount = 1;
				}
				else
				{
					SpecificFilterCount = 0;
					BySpecificFilter = false;
				}
				
				return this;
			}
			var columnsCount = ColCount;
			var rowsCount = RowCount;
			var prevRow1 = string.Empty;
			var prevRow2 = string.Empty;
			var newRows = new List<string[]>();
			// Groups runs of consecutive rows that share parts 0 and 1, so a pair that comes back
			// after a different pair starts a new group. Example: (1,a),(1,a),(1,b),(1,a) give the
			// groups (1,a),(1,b),(1,a).
			for (var i = 0; i < rowsCount; i++)
			{
				// A row with one key part gets an empty second key, here and further down.
				if (Rows[i][0] != prevRow1 || (Rows[i].Length > 1 ? Rows[i][1] : string.Empty) != prevRow2)
				{
					prevRow1 = Rows[i][0];
					prevRow2 = Rows[i].Length > 1 ? Rows[i][1] : string.Empty;
					newRows.Add(new[] { prevRow1, prevRow2 });
				}
			}
			
			// With one filter and no MultipleRows, all columns are also folded into a single
			// column "_"; otherwise the columns are kept.
			var oneColumnOut = !MultipleRows && (SpecificFilterCount == 1);
			var res = new RawMatrix<T>(Section, newRows,
				oneColumnOut ? new List<string>(new[] { "_" }) : Columns)
			{
				BySpecificFilter = true,
				SpecificFilterCount = 1,
				SpecificFilter = SpecificFilter,
				ConvolutionSpecific = 1,
				SpecificDicts = new[] { SpecificDicts[0], string.Empty, string.Empty },
				HasConditionRows = HasConditionRows
			};
			var resIdx = 0;
			// Each column pass repeats the same run detection, so resIdx walks the groups in the
			// order newRows was built.
			for (var i = 0; i < columnsCount; i++)
			{
				var sum = new T?(new T());
				prevRow1 = string.Empty;
				prevRow2 = string.Empty;
				resIdx = 0;
				for (var j = 0; j < rowsCount; j++)
				{
					if (Rows[j][0] != prevRow1 || (Rows[j].Length > 1 ? Rows[j][1] : string.Empty) != prevRow2)
					{
						// An empty prevRow1 means no group has been read yet, so there is nothing
						// to write.
						if (prevRow1 != string.Empty)
						{
							if (oneColumnOut)
							{
								// In one-column mode the result cell adds up across columns; it
								// starts null, so for each group op's first left operand is null.
								res[resIdx, 0] = op(res[resIdx, 0], sum);
								resIdx++;
							}
							else
							{
								res[resIdx++, i] = sum;
							}

							sum = new T?(new T());
						}
						prevRow1 = Rows[j][0];
						prevRow2 = Rows[j].Length > 1 ? Rows[j][1] : string.Empty;
					}
					sum = op(sum, Values[j][i]);
				}
				// The last group is written after the loop, because no key change follows it.
				// Example with a summing op: values 1,2,3,4 under (1,a),(1,a),(1,b),(2,a) give
				// 3,3,4.
				if (oneColumnOut)
				{
					res[resIdx, 0] = op(res[resIdx, 0], sum);
				}
				else
				{
					res[resIdx, i] = sum;
				}
			}

			return res;
		}

		public RawMatrix<T> ColSpecNConvolution(ValueOp op, int n)
		{
			ConvolutionSpecific = n;
			if (Rows.Count > 0 && Rows[0].Length <= 1)
			{
				return ColConvolution(op);
			}
			if (WithoutRows)
			{
				if (SpecificFilterCount > 1)
				{
					SpecificFilterCount = 1;
				}
				else
				{
					SpecificFilterCount = 0;
					BySpecificFilter = false;
				}

				return this;
			}
			var columnsCount = ColCount;
			var rowsCount = RowCount;
			// Unlike ColSpec1Convolution, this groups by parts 0 and n over all rows in any order,
			// with one dictionary entry per pair joined by ";". Example: n=2 and keys
			// (1,x,p),(1,y,p),(1,x,q) give the groups (1,p),(1,q).
			var newRows = new Dictionary<string, string[]>();
			for (var i = 0; i < rowsCount; i++)
			{
				var text1 = Rows[i][0];
				// A row shorter than n+1 parts gets an empty second key here and further down.
				var text2 = Rows[i].Length > n ? Rows[i][n] : string.Empty;
				var key = text1 + ";" + text2;
				if (!newRows.ContainsKey(key))
				{
					newRows.Add(key, new[] { text1, text2 });
				}
			}
			var sortedList = new List<string[]>();
			foreach (var item in newRows)
			{
				sortedList.Add(item.Value);
			}
			// Sorts by part 1 only, which holds the n-th part of the row key: with Length 2 and no
			// row numbers the comparer starts at index 1, so part 0 is never compared.
			var sortFilter = new [] {true, false, false};
			var comparer = new SpecificComparer
			{
				Length = 2,
				SpecificFilter = sortFilter
			};
			sortedList.Sort(comparer);

			var oneColumnOut = !MultipleRows && (SpecificFilterCount == 1);
			// SpecificDicts[n-1] requires n to be from 1 up to the length of SpecificDicts, which
			// is 3 by default; the result takes sortFilter as its filter.
			var res = new RawMatrix<T>(Section, sortedList, oneColumnOut ? new List<string>(new[] { "_" }) : Columns)
			{
				BySpecificFilter = true,
				SpecificFilterCount = 1,
				SpecificFilter = sortFilter,
				ConvolutionSpecific = n,
				SpecificDicts = new[] { SpecificDicts[n-1], string.Empty, string.Empty },
				HasConditionRows = HasConditionRows
			};
			for (var i = 0; i < columnsCount; i++)
			{
				for (var j = 0; j < rowsCount; j++)
				{
					var rowText2 = Rows[j].Length > n ? Rows[j][n] : string.Empty;
					// A linear search finds the group of row j, so each column pass costs rows
					// times groups; a row with no group throws, naming its key parts.
					var idx = sortedList.FindIndex(x => string.CompareOrdinal(x[0], Rows[j][0]) == 0 && string.CompareOrdinal(x[1], rowText2) == 0);
					if (idx == -1)
					{
						var message = string.Format("ColSpecNConvolution: Не удалось найти строку {0}, {1}", Rows[j][0], rowText2);
						throw new Exception(message);
					}
					// Result cells start null and are folded with op, so op's first left operand
					// for each cell is null; in one-column mode every column feeds column 0.
					res[idx, oneColumnOut ? 0 : i] = op(res[idx, oneColumnOut ? 0 : i], Values[j][i]);
				}
			}

			return res;
		}

		public override string ToString()
		{
			var res = new StringBuilder();
			var columnsCount = ColCount;
			var rowsCount = RowCount;
			// The header holds the id in 32-digit form, the filter count and flags, WithoutRows,
			// HasConditionRows and the dictionaries joined by "/"; each row then prints its key
			// joined by commas and its column=>value pairs, where null cells print empty.
			res.AppendFormat("[{0:N}:{1}, {2}, {3};{4};{5}, {6}, {7}, {8}, {9}]\n", _id, BySpecificFilter, SpecificFilterCount, SpecificFilter[0], SpecificFilter[1], SpecificFilter[2], ConvolutionSpecific, WithoutRows, HasConditionRows, string.Join("/", SpecificDicts));
			res.Append("\t[\n");
			for (var i = 0; i < rowsCount; i++)
			{
				res.AppendFormat("\t\t{0}: | ", string.Join(",", Rows[i]));
				for (var j = 0; j < columnsCount; j++)
				{
					res.AppendFormat("{0}=>{1} ", Columns[j], Values[i][j]);
				}
				res.AppendFormat("|\n");
			}
			res.Append("\t]\n");
			return res.ToString();
		}
	}
}
