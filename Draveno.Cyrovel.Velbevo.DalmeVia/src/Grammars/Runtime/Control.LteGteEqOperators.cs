/*
 * Handles the <=, >= and == comparisons for double matrices. Each handler takes two boxed
 * operands, unboxes them to int, double, a double matrix or a BooleanMatrix chain, and forwards
 * them to the matching static operator on Matrix<double, DoubleCalculator>. Every call passes the
 * same two instance fields, _doubleMatrixArithmeticSetup and _doubleMatrixWeak, so both must be
 * set before any comparison runs. Handlers with Chain in the name take a BooleanMatrix on one
 * side. They compare the other side against its LeftOperand and join the new result to that
 * BooleanMatrix with &, so an earlier comparison carries forward.
 */
using Irony.Interpreter;
using Irony.Parsing;
using Draveno.Cyrovel.Velbevo.DalmeVia.Grammars.Runtime.Types;
using Draveno.Cyrovel.Velbevo.DalmeVia.Grammars.Runtime.CalculationEngine;
using Irony;

namespace Draveno.Cyrovel.Velbevo.DalmeVia.Grammars.Runtime {
    /// <summary>
    /// Class Control.
    /// </summary>
    internal partial class Control : LanguageRuntime, IRuntimeData {

        #region DoubleMatrixCodeOperators

        /// <summary>
        /// The casts unbox exactly, so y must be a boxed int. A boxed double here throws
        /// InvalidCastException, which means the caller must pick the Int or Double variant from
        /// the runtime type of each operand.
        /// </summary>
        private object LteMatrixInt(object x, object y)
        {
            return Matrix<double, DoubleCalculator>.OperatorLte((Matrix<double, DoubleCalculator>)x, (int)y, this._doubleMatrixArithmeticSetup, this._doubleMatrixWeak);
        }

        /// <summary>
        /// y is the result of an earlier comparison. The matrix x is compared with y.LeftOperand,
        /// and that fresh result is then combined with y through the BooleanMatrix &amp; operator,
        /// so both comparisons appear in the returned value.
        /// </summary>
        private object LteMatrixChain(object x, object y)
        {
            return Matrix<double, DoubleCalculator>.OperatorLte((Matrix<double, DoubleCalculator>)x, ((BooleanMatrix<Matrix<double, DoubleCalculator>, double>)y).LeftOperand, this._doubleMatrixArithmeticSetup, this._doubleMatrixWeak) & (BooleanMatrix<Matrix<double, DoubleCalculator>, double>)y;
        }

        /// <summary>
        /// LeftOperand is a matrix, so the double x is first wrapped with CreateScalarMatrix to
        /// reach the matrix-to-matrix OperatorLte overload. Only after that is the result combined
        /// with the chain y.
        /// </summary>
        private object LteDoubleChain(object x, object y)
        {
            return Matrix<double, DoubleCalculator>.OperatorLte(Matrix<double, DoubleCalculator>.CreateScalarMatrix((double)x), ((BooleanMatrix<Matrix<double, DoubleCalculator>, double>)y).LeftOperand, this._doubleMatrixArithmeticSetup, this._doubleMatrixWeak) & (BooleanMatrix<Matrix<double, DoubleCalculator>, double>)y;
        }

        /// <summary>
        /// Same as LteDoubleChain, but x must be a boxed int. For example, with x = 1, a 1x1 scalar
        /// matrix of 1 is compared with y.LeftOperand and the result is then joined to y.
        /// </summary>
        private object LteIntChain(object x, object y)
        {
            return Matrix<double, DoubleCalculator>.OperatorLte(Matrix<double, DoubleCalculator>.CreateScalarMatrix((int)x), ((BooleanMatrix<Matrix<double, DoubleCalculator>, double>)y).LeftOperand, this._doubleMatrixArithmeticSetup, this._doubleMatrixWeak) & (BooleanMatrix<Matrix<double, DoubleCalculator>, double>)y;
        }

        /// <summary>
        /// Here the chain is on the left. Its LeftOperand, not the whole BooleanMatrix, becomes the
        /// left side of &lt;= against the matrix y, and the result is then combined with x.
        /// </summary>
        private object LteChainMatrix(object x, object y)
        {
            return Matrix<double, DoubleCalculator>.OperatorLte(((BooleanMatrix<Matrix<double, DoubleCalculator>, double>)x).LeftOperand, (Matrix<double, DoubleCalculator>)y, this._doubleMatrixArithmeticSetup, this._doubleMatrixWeak) & (BooleanMatrix<Matrix<double, DoubleCalculator>, double>)x;
        }

        /// <summary>
        /// The double y is wrapped as a scalar matrix so that both sides of OperatorLte are
        /// matrices. The comparison result is then joined to the chain x with &amp;.
        /// </summary>
        private object LteChainDouble(object x, object y)
        {
            return Matrix<double, DoubleCalculator>.OperatorLte(((BooleanMatrix<Matrix<double, DoubleCalculator>, double>)x).LeftOperand, Matrix<double, DoubleCalculator>.CreateScalarMatrix((double)y), this._doubleMatrixArithmeticSetup, this._doubleMatrixWeak) & (BooleanMatrix<Matrix<double, DoubleCalculator>, double>)x;
        }

        private object LteChainInt(object x, object y)
        {
            return Matrix<double, DoubleCalculator>.OperatorLte(((BooleanMatrix<Matrix<double, DoubleCalculator>, double>)x).LeftOperand, Matrix<double, DoubleCalculator>.CreateScalarMatrix((int)y), this._doubleMatrixArithmeticSetup, this._doubleMatrixWeak) & (BooleanMatrix<Matrix<double, DoubleCalculator>, double>)x;
        }

        /// <summary>
        /// Both sides are scalars. Only x is wrapped with CreateScalarMatrix, so the call goes to
        /// the matrix-versus-int overload of OperatorGte and the result is a matrix-based value,
        /// not a plain bool.
        /// </summary>
        private object GteIntInt(object x, object y)
        {
            return Matrix<double, DoubleCalculator>.OperatorGte(Matrix<double, DoubleCalculator>.CreateScalarMatrix((int)x), (int)y, this._doubleMatrixArithmeticSetup, this._doubleMatrixWeak);
        }

        /// <summary>
        /// Double counterpart of GteIntInt: x is wrapped as a scalar matrix, and y is passed as a
        /// raw double.
        /// </summary>
        private object GteDoubleDouble(object x, object y)
        {
            return Matrix<double, DoubleCalculator>.OperatorGte(Matrix<double, DoubleCalculator>.CreateScalarMatrix((double)x), (double)y, this._doubleMatrixArithmeticSetup, this._doubleMatrixWeak);
        }

        private object GteMatrixMatrix(object x, object y)
        {
            return Matrix<double, DoubleCalculator>.OperatorGte((Matrix<double, DoubleCalculator>)x, (Matrix<double, DoubleCalculator>)y, this._doubleMatrixArithmeticSetup, this._doubleMatrixWeak);
        }

        /// <summary>
        /// A scalar on the left goes straight to an OperatorGte overload that accepts a double
        /// first, so no scalar matrix is built here.
        /// </summary>
        private object GteDoubleMatrix(object x, object y)
        {
            return Matrix<double, DoubleCalculator>.OperatorGte((double)x, (Matrix<double, DoubleCalculator>)y, this._doubleMatrixArithmeticSetup, this._doubleMatrixWeak);
        }

        private object GteMatrixDouble(object x, object y)
        {
            return Matrix<double, DoubleCalculator>.OperatorGte((Matrix<double, DoubleCalculator>)x, (double)y, this._doubleMatrixArithmeticSetup, this._doubleMatrixWeak);
        }

        private object GteIntMatrix(object x, object y)
        {
            return Matrix<double, DoubleCalculator>.OperatorGte((int)x, (Matrix<double, DoubleCalculator>)y, this._doubleMatrixArithmeticSetup, this._doubleMatrixWeak);
        }

        /// <summary>
        /// The matrix goes first and the int second, which keeps the operand order of the source
        /// expression for &gt;=.
        /// </summary>
        private object GteMatrixInt(object x, object y)
        {
            return Matrix<double, DoubleCalculator>.OperatorGte((Matrix<double, DoubleCalculator>)x, (int)y, this._doubleMatrixArithmeticSetup, this._doubleMatrixWeak);
        }

        /// <summary>
        /// Compares the matrix x with the LeftOperand of the chain y using &gt;=. The result is
        /// then combined with y through &amp;, so the earlier outcome stays in the returned value.
        /// </summary>
        private object GteMatrixChain(object x, object y)
        {
            return Matrix<double, DoubleCalculator>.OperatorGte((Matrix<double, DoubleCalculator>)x, ((BooleanMatrix<Matrix<double, DoubleCalculator>, double>)y).LeftOperand, this._doubleMatrixArithmeticSetup, this._doubleMatrixWeak) & (BooleanMatrix<Matrix<double, DoubleCalculator>, double>)y;
        }

        private object GteDoubleChain(object x, object y)
        {
            return Matrix<double, DoubleCalculator>.OperatorGte(Matrix<double, DoubleCalculator>.CreateScalarMatrix((double)x), ((BooleanMatrix<Matrix<double, DoubleCalculator>, double>)y).LeftOperand, this._doubleMatrixArithmeticSetup, this._doubleMatrixWeak) & (BooleanMatrix<Matrix<double, DoubleCalculator>, double>)y;
        }

        private object GteIntChain(object x, object y)
        {
            return Matrix<double, DoubleCalculator>.OperatorGte(Matrix<double, DoubleCalculator>.CreateScalarMatrix((int)x), ((BooleanMatrix<Matrix<double, DoubleCalculator>, double>)y).LeftOperand, this._doubleMatrixArithmeticSetup, this._doubleMatrixWeak) & (BooleanMatrix<Matrix<double, DoubleCalculator>, double>)y;
        }

        /// <summary>
        /// The chain is on the left. Its LeftOperand becomes the left side of &gt;= against matrix
        /// y, and the result is then joined back to x.
        /// </summary>
        private object GteChainMatrix(object x, object y)
        {
            return Matrix<double, DoubleCalculator>.OperatorGte(((BooleanMatrix<Matrix<double, DoubleCalculator>, double>)x).LeftOperand, (Matrix<double, DoubleCalculator>)y, this._doubleMatrixArithmeticSetup, this._doubleMatrixWeak) & (BooleanMatrix<Matrix<double, DoubleCalculator>, double>)x;
        }

        private object GteChainDouble(object x, object y)
        {
            return Matrix<double, DoubleCalculator>.OperatorGte(((BooleanMatrix<Matrix<double, DoubleCalculator>, double>)x).LeftOperand, Matrix<double, DoubleCalculator>.CreateScalarMatrix((double)y), this._doubleMatrixArithmeticSetup, this._doubleMatrixWeak) & (BooleanMatrix<Matrix<double, DoubleCalculator>, double>)x;
        }

        /// <summary>
        /// An int y is wrapped with CreateScalarMatrix before the comparison because the chain side
        /// is always a matrix. An unboxed double here throws instead.
        /// </summary>
        private object GteChainInt(object x, object y)
        {
            return Matrix<double, DoubleCalculator>.OperatorGte(((BooleanMatrix<Matrix<double, DoubleCalculator>, double>)x).LeftOperand, Matrix<double, DoubleCalculator>.CreateScalarMatrix((int)y), this._doubleMatrixArithmeticSetup, this._doubleMatrixWeak) & (BooleanMatrix<Matrix<double, DoubleCalculator>, double>)x;
        }

        /// <summary>
        /// Equality between two ints follows the same scalar pattern as GteIntInt: the left value
        /// becomes a scalar matrix, and the right is passed to the int overload.
        /// </summary>
        private object EqIntInt(object x, object y)
        {
            return Matrix<double, DoubleCalculator>.OperatorEq(Matrix<double, DoubleCalculator>.CreateScalarMatrix((int)x), (int)y, this._doubleMatrixArithmeticSetup, this._doubleMatrixWeak);
        }

        private object EqDoubleDouble(object x, object y)
        {
            return Matrix<double, DoubleCalculator>.OperatorEq(Matrix<double, DoubleCalculator>.CreateScalarMatrix((double)x), (double)y, this._doubleMatrixArithmeticSetup, this._doubleMatrixWeak);
        }

        /// <summary>
        /// Both operands must already be Matrix&lt;double, DoubleCalculator&gt; instances. Any
        /// other boxed type fails the cast before OperatorEq runs.
        /// </summary>
        private object EqMatrixMatrix(object x, object y)
        {
            return Matrix<double, DoubleCalculator>.OperatorEq((Matrix<double, DoubleCalculator>)x, (Matrix<double, DoubleCalculator>)y, this._doubleMatrixArithmeticSetup, this._doubleMatrixWeak);
        }

        private object EqDoubleMatrix(object x, object y)
        {
            return Matrix<double, DoubleCalculator>.OperatorEq((double)x, (Matrix<double, DoubleCalculator>)y, this._doubleMatrixArithmeticSetup, this._doubleMatrixWeak);
        }

        private object EqMatrixDouble(object x, object y)
        {
            return Matrix<double, DoubleCalculator>.OperatorEq((Matrix<double, DoubleCalculator>)x, (double)y, this._doubleMatrixArithmeticSetup, this._doubleMatrixWeak);
        }

        private object EqIntMatrix(object x, object y)
        {
            return Matrix<double, DoubleCalculator>.OperatorEq((int)x, (Matrix<double, DoubleCalculator>)y, this._doubleMatrixArithmeticSetup, this._doubleMatrixWeak);
        }

        private object EqMatrixInt(object x, object y)
        {
            return Matrix<double, DoubleCalculator>.OperatorEq((Matrix<double, DoubleCalculator>)x, (int)y, this._doubleMatrixArithmeticSetup, this._doubleMatrixWeak);
        }

        /// <summary>
        /// Equality against a chain compares x with y.LeftOperand, then merges the result into y
        /// with the BooleanMatrix &amp; operator.
        /// </summary>
        private object EqMatrixChain(object x, object y)
        {
            return Matrix<double, DoubleCalculator>.OperatorEq((Matrix<double, DoubleCalculator>)x, ((BooleanMatrix<Matrix<double, DoubleCalculator>, double>)y).LeftOperand, this._doubleMatrixArithmeticSetup, this._doubleMatrixWeak) & (BooleanMatrix<Matrix<double, DoubleCalculator>, double>)y;
        }

        private object EqDoubleChain(object x, object y)
        {
            return Matrix<double, DoubleCalculator>.OperatorEq(Matrix<double, DoubleCalculator>.CreateScalarMatrix((double)x), ((BooleanMatrix<Matrix<double, DoubleCalculator>, double>)y).LeftOperand, this._doubleMatrixArithmeticSetup, this._doubleMatrixWeak) & (BooleanMatrix<Matrix<double, DoubleCalculator>, double>)y;
        }

        /// <summary>
        /// With x = 3, a scalar matrix of 3 is tested for equality with y.LeftOperand, and the
        /// result is combined with y. x must be a boxed int.
        /// </summary>
        private object EqIntChain(object x, object y)
        {
            return Matrix<double, DoubleCalculator>.OperatorEq(Matrix<double, DoubleCalculator>.CreateScalarMatrix((int)x), ((BooleanMatrix<Matrix<double, DoubleCalculator>, double>)y).LeftOperand, this._doubleMatrixArithmeticSetup, this._doubleMatrixWeak) & (BooleanMatrix<Matrix<double, DoubleCalculator>, double>)y;
        }

        #endregion

    }
}
