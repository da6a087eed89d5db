/*
 * Defines the handlers behind the <, > and <= operators for int, double, matrix and boolean-matrix
 * operands, and the helper that registers such handlers. AddImplementation builds a dispatch key
 * from the operator symbol and both operand types and stores the handler under it in
 * _baseOperatorImplementations. Each handler unboxes its operands, widens ints to double, and
 * calls the matching Matrix<double, DoubleCalculator> comparison with the shared
 * _doubleMatrixArithmeticSetup and _doubleMatrixWeak fields. Handlers that receive a BooleanMatrix
 * compare against its LeftOperand and then combine that result with the boolean matrix itself
 * using &.
 */
#region References

using System;
using Draveno.Cyrovel.Velbevo.DalmeVia.Grammars.Runtime.CalculationEngine;
using Draveno.Cyrovel.Velbevo.DalmeVia.Grammars.Runtime.Types;
using Irony;
using Irony.Interpreter;

#endregion

namespace Draveno.Cyrovel.Velbevo.DalmeVia.Grammars.Runtime
{
    /// <summary>
    /// Обеспечивает поддержку операций для работы с матрицами.
    /// </summary>
    internal partial class Control : LanguageRuntime, IRuntimeData
    {
        /// <summary>
        /// Convenience overload for handlers whose result needs no conversion; it forwards a null
        /// result converter to the full overload.
        /// </summary>
        protected void AddImplementation(string op, Type arg1Type, Type arg2Type, BinaryOperatorMethod baseMethod)
        {
            AddImplementation(op, arg1Type, arg2Type, baseMethod, null);
        }

        /// <summary>
        /// The key combines the operator with both operand types, so every operand-type pair needs
        /// its own registration. The two nulls passed to the OperatorImplementation constructor
        /// mean no argument converters are set, so baseMethod receives the operands exactly as
        /// boxed.
        /// </summary>
        protected void AddImplementation(string op, Type arg1Type, Type arg2Type, BinaryOperatorMethod baseMethod, TypeConverter resultConverter)
        {
            OperatorDispatchKey key = OperatorDispatchKey.CreateFromTypes(op, arg1Type, arg2Type);
            OperatorImplementation impl = new OperatorImplementation(key, arg1Type, baseMethod, null, null, resultConverter);
            // Stores the implementation under the key, so a lookup by operator symbol and operand
            // types can find this handler.
            _baseOperatorImplementations.Add(key, impl);
        }

        #region Автосгенерированные методы

        /// <summary>
        /// Both ints are unboxed and widened to double. The left value is wrapped into a scalar
        /// matrix because the comparison is then made as matrix against double. For example, 2 &lt;
        /// 3 becomes OperatorLt([2.0], 3.0, ...). The (int) unbox succeeds only on a boxed int, so
        /// a boxed double here would throw InvalidCastException.
        /// </summary>
        private object LtIntInt(object x, object y)
        {
            return Matrix<double, DoubleCalculator>.OperatorLt(Matrix<double, DoubleCalculator>.CreateScalarMatrix(new double?((double)(int)x)), (double)(int)y, _doubleMatrixArithmeticSetup, _doubleMatrixWeak);
        }

        /// <summary>
        /// Same path as LtIntInt without the int step; the left double becomes a scalar matrix and
        /// the right double is passed directly.
        /// </summary>
        private object LtDoubleDouble(object x, object y)
        {
            return Matrix<double, DoubleCalculator>.OperatorLt(Matrix<double, DoubleCalculator>.CreateScalarMatrix(new double?((double)x)), (double)y, _doubleMatrixArithmeticSetup, _doubleMatrixWeak);
        }

        /// <summary>
        /// Both operands are already matrices, so they are passed unchanged; any rules on matching
        /// sizes are left to OperatorLt.
        /// </summary>
        private object LtMatrixMatrix(object x, object y)
        {
            return Matrix<double, DoubleCalculator>.OperatorLt((Matrix<double, DoubleCalculator>)x, (Matrix<double, DoubleCalculator>)y, _doubleMatrixArithmeticSetup, _doubleMatrixWeak);
        }

        /// <summary>
        /// A double on the left is passed as is, without wrapping it into a scalar matrix.
        /// </summary>
        private object LtDoubleMatrix(object x, object y)
        {
            return Matrix<double, DoubleCalculator>.OperatorLt((double)x, (Matrix<double, DoubleCalculator>)y, _doubleMatrixArithmeticSetup, _doubleMatrixWeak);
        }

        private object LtMatrixDouble(object x, object y)
        {
            return Matrix<double, DoubleCalculator>.OperatorLt((Matrix<double, DoubleCalculator>)x, (double)y, _doubleMatrixArithmeticSetup, _doubleMatrixWeak);
        }

        /// <summary>
        /// The int is unboxed and then widened, for example 4 becomes 4.0 before it is compared
        /// with each matrix element.
        /// </summary>
        private object LtIntMatrix(object x, object y)
        {
            return Matrix<double, DoubleCalculator>.OperatorLt((double)(int)x, (Matrix<double, DoubleCalculator>)y, _doubleMatrixArithmeticSetup, _doubleMatrixWeak);
        }

        private object LtMatrixInt(object x, object y)
        {
            return Matrix<double, DoubleCalculator>.OperatorLt((Matrix<double, DoubleCalculator>)x, (double)(int)y, _doubleMatrixArithmeticSetup, _doubleMatrixWeak);
        }

        /// <summary>
        /// The matrix is compared with the LeftOperand held by the boolean matrix y. The resulting
        /// boolean matrix is then combined with y itself through &amp;, so the value returned
        /// depends both on this comparison and on y.
        /// </summary>
        private object LtMatrixBooleanMatrix(object x, object y)
        {
            return Matrix<double, DoubleCalculator>.OperatorLt((Matrix<double, DoubleCalculator>)x, ((BooleanMatrix<Matrix<double, DoubleCalculator>, double>)y).LeftOperand, _doubleMatrixArithmeticSetup, _doubleMatrixWeak) & (BooleanMatrix<Matrix<double, DoubleCalculator>, double>)y;
        }

        /// <summary>
        /// The double is wrapped into a scalar matrix before it is compared with y.LeftOperand; the
        /// result is then combined with y through &amp;.
        /// </summary>
        private object LtDoubleBooleanMatrix(object x, object y)
        {
            return Matrix<double, DoubleCalculator>.OperatorLt(Matrix<double, DoubleCalculator>.CreateScalarMatrix(new double?((double)x)), ((BooleanMatrix<Matrix<double, DoubleCalculator>, double>)y).LeftOperand, _doubleMatrixArithmeticSetup, _doubleMatrixWeak) & (BooleanMatrix<Matrix<double, DoubleCalculator>, double>)y;
        }

        private object LtIntBooleanMatrix(object x, object y)
        {
            return Matrix<double, DoubleCalculator>.OperatorLt(Matrix<double, DoubleCalculator>.CreateScalarMatrix(new double?((double)(int)x)), ((BooleanMatrix<Matrix<double, DoubleCalculator>, double>)y).LeftOperand, _doubleMatrixArithmeticSetup, _doubleMatrixWeak) & (BooleanMatrix<Matrix<double, DoubleCalculator>, double>)y;
        }

        /// <summary>
        /// Mirror of LtMatrixBooleanMatrix: x.LeftOperand is compared with the matrix y, and the
        /// result is then combined with x through &amp;.
        /// </summary>
        private object LtBooleanMatrixMatrix(object x, object y)
        {
            return Matrix<double, DoubleCalculator>.OperatorLt(((BooleanMatrix<Matrix<double, DoubleCalculator>, double>)x).LeftOperand, (Matrix<double, DoubleCalculator>)y, _doubleMatrixArithmeticSetup, _doubleMatrixWeak) & (BooleanMatrix<Matrix<double, DoubleCalculator>, double>)x;
        }

        /// <summary>
        /// The right double is wrapped into a scalar matrix, so both sides reach OperatorLt as
        /// matrices. By contrast, LtMatrixDouble passes the double directly.
        /// </summary>
        private object LtBooleanMatrixDouble(object x, object y)
        {
            return Matrix<double, DoubleCalculator>.OperatorLt(((BooleanMatrix<Matrix<double, DoubleCalculator>, double>)x).LeftOperand, Matrix<double, DoubleCalculator>.CreateScalarMatrix(new double?((double)y)), _doubleMatrixArithmeticSetup, _doubleMatrixWeak) & (BooleanMatrix<Matrix<double, DoubleCalculator>, double>)x;
        }

        /// <summary>
        /// Same as LtBooleanMatrixDouble, except that the int is first unboxed and widened to
        /// double before it is wrapped.
        /// </summary>
        private object LtBooleanMatrixInt(object x, object y)
        {
            return Matrix<double, DoubleCalculator>.OperatorLt(((BooleanMatrix<Matrix<double, DoubleCalculator>, double>)x).LeftOperand, Matrix<double, DoubleCalculator>.CreateScalarMatrix(new double?((double)(int)y)), _doubleMatrixArithmeticSetup, _doubleMatrixWeak) & (BooleanMatrix<Matrix<double, DoubleCalculator>, double>)x;
        }

        /// <summary>
        /// Greater-than counterpart of LtIntInt. For example, 5 &gt; 2 becomes OperatorGt([5.0],
        /// 2.0, ...).
        /// </summary>
        private object GtIntInt(object x, object y)
        {
            return Matrix<double, DoubleCalculator>.OperatorGt(Matrix<double, DoubleCalculator>.CreateScalarMatrix(new double?((double)(int)x)), (double)(int)y, _doubleMatrixArithmeticSetup, _doubleMatrixWeak);
        }

        private object GtDoubleDouble(object x, object y)
        {
            return Matrix<double, DoubleCalculator>.OperatorGt(Matrix<double, DoubleCalculator>.CreateScalarMatrix(new double?((double)x)), (double)y, _doubleMatrixArithmeticSetup, _doubleMatrixWeak);
        }

        /// <summary>
        /// Element comparison between two matrices; x stays the left operand, so the operand order
        /// matches the source expression.
        /// </summary>
        private object GtMatrixMatrix(object x, object y)
        {
            return Matrix<double, DoubleCalculator>.OperatorGt((Matrix<double, DoubleCalculator>)x, (Matrix<double, DoubleCalculator>)y, _doubleMatrixArithmeticSetup, _doubleMatrixWeak);
        }

        /// <summary>
        /// The double-first overload of OperatorGt takes the scalar directly, so no scalar matrix
        /// is built.
        /// </summary>
        private object GtDoubleMatrix(object x, object y)
        {
            return Matrix<double, DoubleCalculator>.OperatorGt((double)x, (Matrix<double, DoubleCalculator>)y, _doubleMatrixArithmeticSetup, _doubleMatrixWeak);
        }

        private object GtMatrixDouble(object x, object y)
        {
            return Matrix<double, DoubleCalculator>.OperatorGt((Matrix<double, DoubleCalculator>)x, (double)y, _doubleMatrixArithmeticSetup, _doubleMatrixWeak);
        }

        private object GtIntMatrix(object x, object y)
        {
            return Matrix<double, DoubleCalculator>.OperatorGt((double)(int)x, (Matrix<double, DoubleCalculator>)y, _doubleMatrixArithmeticSetup, _doubleMatrixWeak);
        }

        private object GtMatrixInt(object x, object y)
        {
            return Matrix<double, DoubleCalculator>.OperatorGt((Matrix<double, DoubleCalculator>)x, (double)(int)y, _doubleMatrixArithmeticSetup, _doubleMatrixWeak);
        }

        /// <summary>
        /// Compares the matrix with y.LeftOperand, then applies &amp; with y, as in the Lt version.
        /// </summary>
        private object GtMatrixBooleanMatrix(object x, object y)
        {
            return Matrix<double, DoubleCalculator>.OperatorGt((Matrix<double, DoubleCalculator>)x, ((BooleanMatrix<Matrix<double, DoubleCalculator>, double>)y).LeftOperand, _doubleMatrixArithmeticSetup, _doubleMatrixWeak) & (BooleanMatrix<Matrix<double, DoubleCalculator>, double>)y;
        }

        /// <summary>
        /// The double is wrapped as a scalar matrix, compared with y.LeftOperand, and the result is
        /// combined with y through &amp;.
        /// </summary>
        private object GtDoubleBooleanMatrix(object x, object y)
        {
            return Matrix<double, DoubleCalculator>.OperatorGt(Matrix<double, DoubleCalculator>.CreateScalarMatrix(new double?((double)x)), ((BooleanMatrix<Matrix<double, DoubleCalculator>, double>)y).LeftOperand, _doubleMatrixArithmeticSetup, _doubleMatrixWeak) & (BooleanMatrix<Matrix<double, DoubleCalculator>, double>)y;
        }

        private object GtIntBooleanMatrix(object x, object y)
        {
            return Matrix<double, DoubleCalculator>.OperatorGt(Matrix<double, DoubleCalculator>.CreateScalarMatrix(new double?((double)(int)x)), ((BooleanMatrix<Matrix<double, DoubleCalculator>, double>)y).LeftOperand, _doubleMatrixArithmeticSetup, _doubleMatrixWeak) & (BooleanMatrix<Matrix<double, DoubleCalculator>, double>)y;
        }

        /// <summary>
        /// x.LeftOperand is on the left of the comparison, and x is the operand joined by &amp;.
        /// </summary>
        private object GtBooleanMatrixMatrix(object x, object y)
        {
            return Matrix<double, DoubleCalculator>.OperatorGt(((BooleanMatrix<Matrix<double, DoubleCalculator>, double>)x).LeftOperand, (Matrix<double, DoubleCalculator>)y, _doubleMatrixArithmeticSetup, _doubleMatrixWeak) & (BooleanMatrix<Matrix<double, DoubleCalculator>, double>)x;
        }

        /// <summary>
        /// The right scalar becomes a scalar matrix so that OperatorGt receives two matrices.
        /// </summary>
        private object GtBooleanMatrixDouble(object x, object y)
        {
            return Matrix<double, DoubleCalculator>.OperatorGt(((BooleanMatrix<Matrix<double, DoubleCalculator>, double>)x).LeftOperand, Matrix<double, DoubleCalculator>.CreateScalarMatrix(new double?((double)y)), _doubleMatrixArithmeticSetup, _doubleMatrixWeak) & (BooleanMatrix<Matrix<double, DoubleCalculator>, double>)x;
        }

        /// <summary>
        /// Same as GtBooleanMatrixDouble, with the int unboxed and widened to double first.
        /// </summary>
        private object GtBooleanMatrixInt(object x, object y)
        {
            return Matrix<double, DoubleCalculator>.OperatorGt(((BooleanMatrix<Matrix<double, DoubleCalculator>, double>)x).LeftOperand, Matrix<double, DoubleCalculator>.CreateScalarMatrix(new double?((double)(int)y)), _doubleMatrixArithmeticSetup, _doubleMatrixWeak) & (BooleanMatrix<Matrix<double, DoubleCalculator>, double>)x;
        }

        /// <summary>
        /// Less-or-equal version of LtIntInt. Equal values therefore count as true, so 3 &lt;= 3
        /// becomes OperatorLte([3.0], 3.0, ...).
        /// </summary>
        private object LteIntInt(object x, object y)
        {
            return Matrix<double, DoubleCalculator>.OperatorLte(Matrix<double, DoubleCalculator>.CreateScalarMatrix(new double?((double)(int)x)), (double)(int)y, _doubleMatrixArithmeticSetup, _doubleMatrixWeak);
        }

        private object LteDoubleDouble(object x, object y)
        {
            return Matrix<double, DoubleCalculator>.OperatorLte(Matrix<double, DoubleCalculator>.CreateScalarMatrix(new double?((double)x)), (double)y, _doubleMatrixArithmeticSetup, _doubleMatrixWeak);
        }

        /// <summary>
        /// Element comparison of two matrices through OperatorLte; the operands keep their source
        /// order.
        /// </summary>
        private object LteMatrixMatrix(object x, object y)
        {
            return Matrix<double, DoubleCalculator>.OperatorLte((Matrix<double, DoubleCalculator>)x, (Matrix<double, DoubleCalculator>)y, _doubleMatrixArithmeticSetup, _doubleMatrixWeak);
        }

        /// <summary>
        /// The double goes straight to the scalar-first overload of OperatorLte.
        /// </summary>
        private object LteDoubleMatrix(object x, object y)
        {
            return Matrix<double, DoubleCalculator>.OperatorLte((double)x, (Matrix<double, DoubleCalculator>)y, _doubleMatrixArithmeticSetup, _doubleMatrixWeak);
        }

        /// <summary>
        /// The matrix stays on the left and the double is passed as the right operand.
        /// </summary>
        private object LteMatrixDouble(object x, object y)
        {
            return Matrix<double, DoubleCalculator>.OperatorLte((Matrix<double, DoubleCalculator>)x, (double)y, _doubleMatrixArithmeticSetup, _doubleMatrixWeak);
        }

        /// <summary>
        /// The int is widened to double and passed through the same scalar-first overload as
        /// LteDoubleMatrix.
        /// </summary>
        private object LteIntMatrix(object x, object y)
        {
            return Matrix<double, DoubleCalculator>.OperatorLte((double)(int)x, (Matrix<double, DoubleCalculator>)y, _doubleMatrixArithmeticSetup, _doubleMatrixWeak);
        }

        #endregion
    }
}
