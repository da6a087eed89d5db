/*
 * Provides element-wise arithmetic, NULLIF/ISNULL, summation and comparisons for Matrix<T, C>,
 * whose Matrixes list holds the alternative RawMatrix<T> variants of one value. Every arithmetic,
 * function and comparison overload is a one-line delegation to DoOperation or DoCompare, passing
 * an operation taken from the shared static s_calculator. When one operand is a plain T, it is
 * first wrapped by CreateScalarMatrix and kept on its original side, so the written operand order
 * reaches the operation unchanged. Sum builds a fresh matrix and fills it only through
 * AddIfNotExists, which keeps its variant list free of duplicates.
 */
using System;
using Draveno.Cyrovel.Velbevo.DalmeVia.Grammars.Runtime.CalculationEngine;

namespace Draveno.Cyrovel.Velbevo.DalmeVia.Grammars.Runtime.Types {
    /// <summary>
    /// Арифметика, сравнения и функции над матрицами: поэлементно через DoOperation и DoCompare,
    /// скаляр приводится к матрице 1x1.
    /// </summary>
    public partial class Matrix<T, C> {
        /// <summary>
        /// Добавляет вариант вычисления, если такого же (по форме, кодам и значениям) ещё нет.
        /// </summary>
        public void AddIfNotExists(RawMatrix<T> matrix) {
            // The scan is linear over the variants already stored, so each addition costs one
            // comparison per existing variant.
            foreach (var m in Matrixes) {
                // The reference check short-circuits before IsTheSame runs, and IsTheSame uses the
                // calculator's EQ as its value equality; any match means the variant is dropped
                // silently.
                if (ReferenceEquals(m, matrix) || m.IsTheSame(matrix, s_calculator.EQ)) {
                    return;
                }
            }
            // This is reached only when no stored variant matched, so Matrixes keeps first-come
            // insertion order.
            Matrixes.Add(matrix);
        }

        #region арифметика

        public static Matrix<T, C> operator +(Matrix<T, C> left, Matrix<T, C> right) {
            return DoOperation(left, right, s_calculator.Add);
        }

        /// <summary>
        /// The scalar becomes the left operand, which matters only for operations where order
        /// counts.
        /// </summary>
        public static Matrix<T, C> operator +(T left, Matrix<T, C> right) {
            return DoOperation(CreateScalarMatrix(left), right, s_calculator.Add);
        }

        public static Matrix<T, C> operator +(Matrix<T, C> left, T right) {
            return DoOperation(left, CreateScalarMatrix(right), s_calculator.Add);
        }

        public static Matrix<T, C> operator -(Matrix<T, C> left, Matrix<T, C> right) {
            return DoOperation(left, right, s_calculator.Sub);
        }

        /// <summary>
        /// The scalar stays on the left, so 5 - m passes 5 as the minuend, not m.
        /// </summary>
        public static Matrix<T, C> operator -(T left, Matrix<T, C> right) {
            return DoOperation(CreateScalarMatrix(left), right, s_calculator.Sub);
        }

        /// <summary>
        /// The matrix stays the minuend and the wrapped scalar the subtrahend.
        /// </summary>
        public static Matrix<T, C> operator -(Matrix<T, C> left, T right) {
            return DoOperation(left, CreateScalarMatrix(right), s_calculator.Sub);
        }

        public static Matrix<T, C> operator *(Matrix<T, C> left, Matrix<T, C> right) {
            return DoOperation(left, right, s_calculator.Mul);
        }

        public static Matrix<T, C> operator *(T left, Matrix<T, C> right) {
            return DoOperation(CreateScalarMatrix(left), right, s_calculator.Mul);
        }

        public static Matrix<T, C> operator *(Matrix<T, C> left, T right) {
            return DoOperation(left, CreateScalarMatrix(right), s_calculator.Mul);
        }

        public static Matrix<T, C> operator /(Matrix<T, C> left, Matrix<T, C> right) {
            return DoOperation(left, right, s_calculator.Div);
        }

        /// <summary>
        /// The scalar is the dividend here; the matrix elements are the divisors.
        /// </summary>
        public static Matrix<T, C> operator /(T left, Matrix<T, C> right) {
            return DoOperation(CreateScalarMatrix(left), right, s_calculator.Div);
        }

        /// <summary>
        /// The matrix elements are divided by the scalar, which is wrapped on the right.
        /// </summary>
        public static Matrix<T, C> operator /(Matrix<T, C> left, T right) {
            return DoOperation(left, CreateScalarMatrix(right), s_calculator.Div);
        }

        #endregion

        #region функции

        /// <summary>
        /// The calculator's Nullif is applied through the same element-wise path as the arithmetic
        /// operators.
        /// </summary>
        public static Matrix<T, C> Nullif(Matrix<T, C> left, Matrix<T, C> right) {
            return DoOperation(left, right, s_calculator.Nullif);
        }

        public static Matrix<T, C> Nullif(Matrix<T, C> left, T right) {
            return DoOperation(left, CreateScalarMatrix(right), s_calculator.Nullif);
        }

        /// <summary>
        /// The scalar is wrapped as the left, first argument of Nullif, keeping the SQL-like
        /// argument order.
        /// </summary>
        public static Matrix<T, C> Nullif(T left, Matrix<T, C> right) {
            return DoOperation(CreateScalarMatrix(left), right, s_calculator.Nullif);
        }

        /// <summary>
        /// The calculator's Isnull is applied element-wise; argument order is preserved in the same
        /// way as for Nullif.
        /// </summary>
        public static Matrix<T, C> Isnull(Matrix<T, C> left, Matrix<T, C> right) {
            return DoOperation(left, right, s_calculator.Isnull);
        }

        public static Matrix<T, C> Isnull(Matrix<T, C> left, T right) {
            return DoOperation(left, CreateScalarMatrix(right), s_calculator.Isnull);
        }

        public static Matrix<T, C> Isnull(T left, Matrix<T, C> right) {
            return DoOperation(CreateScalarMatrix(left), right, s_calculator.Isnull);
        }

        /// <summary>
        /// Сумма. Направление свёртки задаёт другой операнд выражения, поэтому результат хранит
        /// все варианты: общая сумма, суммы по строкам, по графам и по спецификам строк.
        /// </summary>
        public static Matrix<T, C> Sum(Matrix<T, C> matrix) {
            // The input matrix is left untouched; all fold results go into this new matrix.
            var result = new Matrix<T, C>();
            // The method group is converted to a ValueOp delegate once and reused for every
            // convolution below.
            RawMatrix<T>.ValueOp add = s_calculator.Add;
            foreach (var m in matrix.Matrixes) {
                // A total sum is added for every input variant, including scalar ones.
                result.AddIfNotExists(m.ToScalar(add));
                // Scalar or row-less variants have nothing to fold by rows or columns, so they
                // contribute only their total.
                if (m.IsScalar() || m.WithoutRows) {
                    continue;
                }
                result.AddIfNotExists(m.RowConvolution(add));
                result.AddIfNotExists(m.ColConvolution(add));
                if (m.BySpecificFilter) {
                    // n runs from 1 to 3 and indexes SpecificFilter[n - 1]; the first row must be
                    // longer than n. For example, with all three flags set and a first row of
                    // length 2, only n = 1 passes, because 2 > 2 is false for n = 2.
                    for (int n = 1; n <= 3; n++) {
                        if (m.SpecificFilter[n - 1] && m.Rows[0].Length > n) {
                            // The first specific uses its own convolution; the second and third
                            // use the general one with n.
                            result.AddIfNotExists(n == 1 ? m.ColSpec1Convolution(add) : m.ColSpecNConvolution(add, n));
                        }
                    }
                }
            }
            // An input with no variants yields an empty result, and duplicate folds appear only
            // once.
            return result;
        }

        #endregion

        #region сравнения

        public static BooleanMatrix<Matrix<T, C>, T> OperatorLt(Matrix<T, C> left, Matrix<T, C> right, IArithmeticSetup arithmeticSetup, bool weak) {
            // arithmeticSetup and weak are passed to DoCompare unchanged; the same holds for every
            // comparison overload below.
            return DoCompare(left, right, s_calculator.LT, arithmeticSetup, weak);
        }

        public static BooleanMatrix<Matrix<T, C>, T> OperatorLt(T left, Matrix<T, C> right, IArithmeticSetup arithmeticSetup, bool weak) {
            // The scalar is wrapped on the left, so the comparison reads as scalar < matrix.
            return DoCompare(CreateScalarMatrix(left), right, s_calculator.LT, arithmeticSetup, weak);
        }

        public static BooleanMatrix<Matrix<T, C>, T> OperatorLt(Matrix<T, C> left, T right, IArithmeticSetup arithmeticSetup, bool weak) {
            return DoCompare(left, CreateScalarMatrix(right), s_calculator.LT, arithmeticSetup, weak);
        }

        public static BooleanMatrix<Matrix<T, C>, T> OperatorGt(Matrix<T, C> left, Matrix<T, C> right, IArithmeticSetup arithmeticSetup, bool weak) {
            return DoCompare(left, right, s_calculator.GT, arithmeticSetup, weak);
        }

        public static BooleanMatrix<Matrix<T, C>, T> OperatorGt(T left, Matrix<T, C> right, IArithmeticSetup arithmeticSetup, bool weak) {
            return DoCompare(CreateScalarMatrix(left), right, s_calculator.GT, arithmeticSetup, weak);
        }

        public static BooleanMatrix<Matrix<T, C>, T> OperatorGt(Matrix<T, C> left, T right, IArithmeticSetup arithmeticSetup, bool weak) {
            return DoCompare(left, CreateScalarMatrix(right), s_calculator.GT, arithmeticSetup, weak);
        }

        public static BooleanMatrix<Matrix<T, C>, T> OperatorLte(Matrix<T, C> left, Matrix<T, C> right, IArithmeticSetup arithmeticSetup, bool weak) {
            return DoCompare(left, right, s_calculator.LTE, arithmeticSetup, weak);
        }

        public static BooleanMatrix<Matrix<T, C>, T> OperatorLte(T left, Matrix<T, C> right, IArithmeticSetup arithmeticSetup, bool weak) {
            return DoCompare(CreateScalarMatrix(left), right, s_calculator.LTE, arithmeticSetup, weak);
        }

        public static BooleanMatrix<Matrix<T, C>, T> OperatorLte(Matrix<T, C> left, T right, IArithmeticSetup arithmeticSetup, bool weak) {
            return DoCompare(left, CreateScalarMatrix(right), s_calculator.LTE, arithmeticSetup, weak);
        }

        public static BooleanMatrix<Matrix<T, C>, T> OperatorGte(Matrix<T, C> left, Matrix<T, C> right, IArithmeticSetup arithmeticSetup, bool weak) {
            return DoCompare(left, right, s_calculator.GTE, arithmeticSetup, weak);
        }

        public static BooleanMatrix<Matrix<T, C>, T> OperatorGte(T left, Matrix<T, C> right, IArithmeticSetup arithmeticSetup, bool weak) {
            return DoCompare(CreateScalarMatrix(left), right, s_calculator.GTE, arithmeticSetup, weak);
        }

        public static BooleanMatrix<Matrix<T, C>, T> OperatorGte(Matrix<T, C> left, T right, IArithmeticSetup arithmeticSetup, bool weak) {
            return DoCompare(left, CreateScalarMatrix(right), s_calculator.GTE, arithmeticSetup, weak);
        }

        public static BooleanMatrix<Matrix<T, C>, T> OperatorEq(Matrix<T, C> left, Matrix<T, C> right, IArithmeticSetup arithmeticSetup, bool weak) {
            return DoCompare(left, right, s_calculator.EQ, arithmeticSetup, weak);
        }

        public static BooleanMatrix<Matrix<T, C>, T> OperatorEq(T left, Matrix<T, C> right, IArithmeticSetup arithmeticSetup, bool weak) {
            return DoCompare(CreateScalarMatrix(left), right, s_calculator.EQ, arithmeticSetup, weak);
        }

        public static BooleanMatrix<Matrix<T, C>, T> OperatorEq(Matrix<T, C> left, T right, IArithmeticSetup arithmeticSetup, bool weak) {
            return DoCompare(left, CreateScalarMatrix(right), s_calculator.EQ, arithmeticSetup, weak);
        }

        public static BooleanMatrix<Matrix<T, C>, T> OperatorNeq(Matrix<T, C> left, Matrix<T, C> right, IArithmeticSetup arithmeticSetup, bool weak) {
            // This overload uses the calculator's NE, not a negation of EQ.
            return DoCompare(left, right, s_calculator.NE, arithmeticSetup, weak);
        }

        public static BooleanMatrix<Matrix<T, C>, T> OperatorNeq(T left, Matrix<T, C> right, IArithmeticSetup arithmeticSetup, bool weak) {
            return DoCompare(CreateScalarMatrix(left), right, s_calculator.NE, arithmeticSetup, weak);
        }

        public static BooleanMatrix<Matrix<T, C>, T> OperatorNeq(Matrix<T, C> left, T right, IArithmeticSetup arithmeticSetup, bool weak) {
            return DoCompare(left, CreateScalarMatrix(right), s_calculator.NE, arithmeticSetup, weak);
        }

        #endregion
    }
}
