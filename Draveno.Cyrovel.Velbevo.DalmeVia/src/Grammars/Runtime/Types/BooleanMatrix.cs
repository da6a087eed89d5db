/*
 * Holds a matrix of nullable booleans produced by comparisons and combines two of them cell by
 * cell with & and |. Every operator overload routes into DoOperation, which takes one of three
 * paths: it merges rows by specific filter, broadcasts a smaller compatible matrix over a larger
 * one, or collapses both sides to their StrongValue into a one-cell result. The Weak flag decides
 * how a whole matrix becomes a bool: any true cell when set, no false cell when not. Each result
 * also carries LeftArg and RightArg copied from one of its operands.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Draveno.Cyrovel.Velbevo.DalmeVia.Grammars.Runtime.Types
{
    /// <summary>
    /// Boolean matrix whose cells are combined element-wise with "and" / "or" operations.
    /// </summary>
    public class BooleanMatrix<T, T1> : RawMatrix<bool>
        where T : class, new()
        where T1 : struct
    {
        /// <summary>
        /// Used only to tell instances apart in ToString.
        /// </summary>
        private readonly Guid _id = Guid.NewGuid();

        /// <summary>When set, the matrix is true if any cell is true; otherwise no cell may be false</summary>
        public bool Weak;

        /// <summary>
        /// Filled with a fresh T on construction, which is why T must have a parameterless
        /// constructor.
        /// </summary>
        public T LeftOperand = new T();

        public RawMatrix<T1> LeftArg;
        
        public RawMatrix<T1> RightArg;

        public BooleanMatrix(int section, IEnumerable<string[]> rows, IEnumerable<string> columns, bool weak)
            : base(section, rows, columns)
        {
            Weak = weak;
        }

        /// <summary>
        /// Only Weak is copied here; LeftArg and RightArg start null and are set by DoOperation
        /// after copying.
        /// </summary>
        public BooleanMatrix(BooleanMatrix<T, T1> other)
            : base(other)
        {
            Weak = other.Weak;
        }

        /// <summary>
        /// Builds a 1x1 matrix in section 0 whose single row key and column are "_"; a null value
        /// is kept as null.
        /// </summary>
        public static BooleanMatrix<T, T1> CreateScalarMatrix(bool? value, bool weak)
        {
            var matrix = new BooleanMatrix<T, T1>(0, new[] { new[] { "_" } }, new[] { "_" }, weak);
            matrix.Values[0][0] = value;
            return matrix;
        }

        #region boolean matrix operations implementation

        /// <summary>
        /// A null cell counts as false, so And(null, true) is false.
        /// </summary>
        private static bool? And(bool? a, bool? b)
        {
            return (a ?? false) && (b ?? false);
        }

        /// <summary>
        /// Nulls also count as false here, so Or(null, null) is false rather than null.
        /// </summary>
        private static bool? Or(bool? a, bool? b)
        {
            return (a ?? false) || (b ?? false);
        }
        
        /// <summary>
        /// The result's Weak flag comes from leftMatrix in the first and third branches, but from
        /// the copied superior matrix in the second.
        /// </summary>
        protected static BooleanMatrix<T, T1> DoOperation(BooleanMatrix<T, T1> leftMatrix, BooleanMatrix<T, T1> rightMatrix, ValueOp op)
        {
            BooleanMatrix<T, T1> result;
            //specific filter
            if (leftMatrix.BySpecificFilter && rightMatrix.BySpecificFilter
                && (leftMatrix.ColCount == rightMatrix.ColCount || leftMatrix.ColCount == 1 || rightMatrix.ColCount == 1))
            {
                bool containsRowNumbers = leftMatrix.MultipleRows && rightMatrix.MultipleRows;
                // Passed to SpecificComparer along with the filter of leftMatrix and whether both
                // sides have multiple rows; the comparer orders and equates the row keys that
                // DistinctMerge combines.
                int length = Math.Max(leftMatrix.SpecificFilterCount, rightMatrix.SpecificFilterCount) + 1;
                var comparer = new SpecificComparer { Length = length, SpecificFilter = leftMatrix.SpecificFilter, WithRowNumbers = containsRowNumbers };
                var newRows = CollectionHelper.DistinctMerge(leftMatrix.Rows, rightMatrix.Rows, comparer);
                //delete the rows if they are associated with whole row ("Г21" instead of "Г21.ЯВО") 
                //it is important to delete them in the first place (problems with specific filters)
                var rowList = new List<string[]>();
                // Keeps rows of up to three elements and any longer row with a non-empty element
                // among positions 1 to 3. A row of four or more elements whose positions 1 to 3
                // are all empty refers to the whole row and is dropped, as in Matrix's DoOperation
                // and DoCompare.
                foreach (var row in newRows)
                    if (row.Length == 1 || (row[1] != String.Empty || row.Length <= 2 || row[2] != String.Empty
                                                || row.Length <= 3 || row[3] != String.Empty))
                        rowList.Add(row);
                // Columns come from whichever side has more than one column, preferring left.
                var newColumns = leftMatrix.ColCount != 1 ? leftMatrix.Columns : rightMatrix.Columns;
                // If filtering dropped every row, the rows of the multi-column side are used
                // instead.
                if (rowList.Count == 0) rowList = leftMatrix.ColCount != 1 ? leftMatrix.Rows : rightMatrix.Rows;
                result = new BooleanMatrix<T, T1>(leftMatrix.Section, rowList, newColumns, leftMatrix.Weak)
                {
                    BySpecificFilter = true,
                    SpecificFilterCount = leftMatrix.SpecificFilterCount,
                    SpecificFilter = leftMatrix.SpecificFilter,
                    MultipleRows = leftMatrix.ColCount != 1 ? leftMatrix.MultipleRows : rightMatrix.MultipleRows
                };
                // The same rule appears in all three branches: the arguments come from leftMatrix
                // when it has at least one false cell, otherwise from rightMatrix.
                if (!leftMatrix.StrongValue)
                {
                    result.LeftArg = leftMatrix.LeftArg;
                    result.RightArg = leftMatrix.RightArg;
                }
                else
                {
                    result.LeftArg = rightMatrix.LeftArg;
                    result.RightArg = rightMatrix.RightArg;
                }
                // Lookups use the filter of the operand with the smaller SpecificFilterCount,
                // preferring left on a tie.
                var componentFilter = leftMatrix.SpecificFilterCount <= rightMatrix.SpecificFilterCount
                                          ? leftMatrix.SpecificFilter
                                          : rightMatrix.SpecificFilter;
                int rcount = rowList.Count;
                int ccount = newColumns.Count;
                // Column k of the other operand advances only when it has several columns; a
                // single-column operand is read at k = 0 for every j. When left has one column,
                // colincrement is 1 and k stays 0.
                int colincrement = leftMatrix.ColCount != 1 ? rightMatrix.ColCount : leftMatrix.ColCount;
                for (int i = 0; i < rcount; i++)
                for (int j = 0, k = 0; j < ccount; j++)
                {
                    // Whichever operand has several columns is read at column j and the other at
                    // k, keeping the original left/right order for op.
                    result[i, j] = leftMatrix.ColCount != 1
                                       ? op(leftMatrix.FindBySpecific(rowList[i], j, componentFilter, containsRowNumbers),
                                            rightMatrix.FindBySpecific(rowList[i], k, componentFilter, containsRowNumbers))
                                       : op(leftMatrix.FindBySpecific(rowList[i], k, componentFilter, containsRowNumbers),
                                            rightMatrix.FindBySpecific(rowList[i], j, componentFilter, containsRowNumbers));
                    if (colincrement > 1) k++;
                }
            }
            //simple compatible matrices without specific filter
            else if (leftMatrix.IsCompatible(rightMatrix))
            {
                //build the operation matrix
                bool rowSuper = leftMatrix.IsSuper(rightMatrix);
                // The result copies the superior matrix's shape, values and Weak flag, and every
                // cell is then overwritten below.
                result = new BooleanMatrix<T, T1>(rowSuper ? leftMatrix : rightMatrix);
                //we need a variable for the inner matrix (the one which is superior)
                int severalCols = rowSuper ? leftMatrix.ColCount : rightMatrix.ColCount;
                int severalRows = rowSuper ? leftMatrix.RowCount : rightMatrix.RowCount;
                //increment for the matrix which is not superior
                int ccshift = rowSuper ? rightMatrix.ColCount : leftMatrix.ColCount;
                int rcshift = rowSuper ? rightMatrix.RowCount : leftMatrix.RowCount;
                //do not forget that boolmatr should know about the number marks
                if (!leftMatrix.StrongValue)
                {
                    result.LeftArg = leftMatrix.LeftArg;
                    result.RightArg = leftMatrix.RightArg;
                }
                else
                {
                    result.LeftArg = rightMatrix.LeftArg;
                    result.RightArg = rightMatrix.RightArg;
                }
                // Broadcasting: row k and column m of the smaller operand advance only when it has
                // more than one row or column. For example, a superior left of 3x2 with a right of
                // 1x2 gives result[j,l] = op(left[j,l], right[0,l]).
                for (int j = 0, k = 0; j < severalRows; j++)
                {
                    for (int l = 0, m = 0; l < severalCols; l++)
                    {
                        result[j, l] = rowSuper ? op(leftMatrix[j, l], rightMatrix[k, m]) : op(leftMatrix[k, m], rightMatrix[j, l]);
                        if (ccshift > 1) m++;
                    }
                    if (rcshift > 1) k++;
                }
            }
            else
            {
                // Incompatible shapes reduce each side to StrongValue, even when Weak is set, so
                // the result is a scalar matrix.
                var lbool = leftMatrix.StrongValue;
                var rbool = rightMatrix.StrongValue;
                result = CreateScalarMatrix(op(lbool, rbool), leftMatrix.Weak);
                if (!leftMatrix.StrongValue)
                {
                    result.LeftArg = leftMatrix.LeftArg;
                    result.RightArg = leftMatrix.RightArg;
                }
                else
                {
                    result.LeftArg = rightMatrix.LeftArg;
                    result.RightArg = rightMatrix.RightArg;
                }
            }
            return result;
        }

        public static BooleanMatrix<T, T1> operator &(BooleanMatrix<T, T1> matrix1, BooleanMatrix<T, T1> matrix2)
        {
            return DoOperation(matrix1, matrix2, And);
        }

        public static BooleanMatrix<T, T1> operator &(BooleanMatrix<T, T1> matrix1, bool value)
        {
            // The bool is wrapped as a scalar matrix with the matrix's own Weak flag, so it takes
            // the scalar path unless the other matrix is compatible with a 1x1 matrix.
            return DoOperation(matrix1, CreateScalarMatrix(value, matrix1.Weak), And);
        }

        public static BooleanMatrix<T, T1> operator &(bool value, BooleanMatrix<T, T1> matrix2)
        {
            return DoOperation(CreateScalarMatrix(value, matrix2.Weak), matrix2, And);
        }

        public static BooleanMatrix<T, T1> operator |(BooleanMatrix<T, T1> matrix1, BooleanMatrix<T, T1> matrix2)
        {
            return DoOperation(matrix1, matrix2, Or);
        }

        public static BooleanMatrix<T, T1> operator |(BooleanMatrix<T, T1> matrix1, bool value)
        {
            return DoOperation(matrix1, CreateScalarMatrix(value, matrix1.Weak), Or);
        }

        public static BooleanMatrix<T, T1> operator |(bool value, BooleanMatrix<T, T1> matrix2)
        {
            return DoOperation(CreateScalarMatrix(value, matrix2.Weak), matrix2, Or);
        }

        #endregion

        #region auxiliary properties for boolean matrices

        /// <summary>
        /// True when no cell is false; null cells count as true, so an all-null or empty matrix is
        /// true.
        /// </summary>
        public bool StrongValue
        {
            get
            {
                int ccount = ColCount;
                int rcount = RowCount;
                for (int i = 0; i < rcount; i++)
                {
                    for (int j = 0; j < ccount; j++)
                        if (!(Values[i][j] ?? true)) return false;
                }
                return true;
            }
        }

        /// <summary>
        /// True when at least one cell is true; null cells do not count, so an all-null matrix is
        /// false.
        /// </summary>
        public bool WeakValue
        {
            get
            {
                int ccount = ColCount;
                int rcount = RowCount;
                for (int i = 0; i < rcount; i++)
                {
                    for (int j = 0; j < ccount; j++)
                        if (Values[i][j] == true)
                            return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Number of cells that hold true
        /// </summary>
        public int Trueness
        {
            get
            {
                int ccount = ColCount;
                int rcount = RowCount;
                int trueness = 0;
                for (int i = 0; i < rcount; i++)
                {
                    for (int j = 0; j < ccount; j++)
                        if (Values[i][j] == true)
                            trueness++;
                }
                return trueness;
            }
        }

        /// <summary>
        /// A matrix with Weak set and cells {false, true} converts to true; the same cells without
        /// Weak convert to false.
        /// </summary>
        public static implicit operator bool(BooleanMatrix<T, T1> matrix)
        {
            return !matrix.Weak ? matrix.StrongValue : matrix.WeakValue;
        }

        #endregion

        public override string ToString()
        {
            var sb = new StringBuilder();
            // Writes "BM{" followed by the id as 32 hex digits with no hyphens, a colon, the Weak
            // flag and "}", then the base text; the doubled braces are literal braces.
            sb.AppendFormat("BM{{{0:N}:{1}}}", _id, Weak);
            sb.Append(base.ToString());
            return sb.ToString();
        }
    }
}
