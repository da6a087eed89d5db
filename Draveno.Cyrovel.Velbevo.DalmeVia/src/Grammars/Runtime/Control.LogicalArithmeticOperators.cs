/*
 * Implements the interpreter's binary operators. Each method takes two boxed operands, unboxes
 * them to the types it expects and returns the result boxed as Object. It covers logical and/or on
 * Booleans and Boolean matrices, arithmetic on Int32, Double and double matrices, inequality and
 * equality that fold in a Boolean matrix, and membership in a PeriodList. Unboxing needs the exact
 * runtime type, so a mismatched operand throws InvalidCastException. The comparison methods are
 * instance methods because they pass the shared fields _doubleMatrixArithmeticSetup and
 * _doubleMatrixWeak to every matrix comparison.
 */
namespace Draveno.Cyrovel.Velbevo.DalmeVia.Grammars.Runtime {
    using System;
    using System.Linq;
    using Irony.Parsing;
    using Irony.Interpreter;
    using Draveno.Cyrovel.Velbevo.DalmeVia.Grammars.Runtime.Types;
    using Draveno.Cyrovel.Velbevo.DalmeVia.Grammars.Ast;
    using Draveno.Cyrovel.Velbevo.DalmeVia.Grammars.Runtime.CalculationEngine;
    
    
    internal partial class Control : Irony.Interpreter.LanguageRuntime, IRuntimeData {
        
        /// <summary>
        /// Both operands are already evaluated before this call, so the short-circuit of &amp;&amp;
        /// changes nothing and this is a plain logical and of two Booleans.
        /// </summary>
        private static Object AndBoolean(Object x, Object y) {
            return ((Boolean)(x)) && ((Boolean)(y));
        }
        
        /// <summary>
        /// The result, and any shape requirement between the two Boolean matrices, comes from the
        /// &amp; operator defined on BooleanMatrix.
        /// </summary>
        private static Object AndBooleanMatrix(Object x, Object y) {
            return ((BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)(x)) & ((BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)(y));
        }
        
        /// <summary>
        /// The mixed forms keep the caller's operand order, so the &amp; overload that takes a
        /// Boolean on the left is the one chosen here.
        /// </summary>
        private static Object AndBooleanWithBooleanMatrix(Object x, Object y) {
            return ((Boolean)(x)) & ((BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)(y));
        }
        
        private static Object AndBooleanMatrixWithBoolean(Object x, Object y) {
            return ((BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)(x)) & ((Boolean)(y));
        }
        
        /// <summary>
        /// As with AndBoolean, || gains nothing from short-circuiting, because both values arrive
        /// already computed.
        /// </summary>
        private static Object OrBoolean(Object x, Object y) {
            return ((Boolean)(x)) || ((Boolean)(y));
        }
        
        private static Object OrBooleanMatrix(Object x, Object y) {
            return ((BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)(x)) | ((BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)(y));
        }
        
        private static Object OrBooleanWithBooleanMatrix(Object x, Object y) {
            return ((Boolean)(x)) | ((BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)(y));
        }
        
        private static Object OrBooleanMatrixWithBoolean(Object x, Object y) {
            return ((BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)(x)) | ((Boolean)(y));
        }
        
        /// <summary>
        /// The checked context makes overflow throw OverflowException instead of wrapping; for
        /// example, Int32.MaxValue + 1 throws rather than giving Int32.MinValue.
        /// </summary>
        private static Object AddInt32(Object x, Object y) {
            return checked(((Int32)(x)) + ((Int32)(y)));
        }
        
        /// <summary>
        /// Double addition never throws; a sum beyond Double.MaxValue becomes PositiveInfinity.
        /// </summary>
        private static Object AddDouble(Object x, Object y) {
            return ((Double)(x)) + ((Double)(y));
        }
        
        private static Object AddMatrix(Object x, Object y) {
            return ((Matrix<Double, DoubleCalculator>)(x)) + ((Matrix<Double, DoubleCalculator>)(y));
        }
        
        private static Object AddDoubleMatrix(Object x, Object y) {
            return ((Double)(x)) + ((Matrix<Double, DoubleCalculator>)(y));
        }
        
        private static Object AddMatrixDouble(Object x, Object y) {
            return ((Matrix<Double, DoubleCalculator>)(x)) + ((Double)(y));
        }
        
        /// <summary>
        /// The integer is unboxed as Int32 first and only then widened to Double. Casting the boxed
        /// object straight to Double would throw, because a boxed Int32 unboxes only as Int32.
        /// </summary>
        private static Object AddInt32Matrix(Object x, Object y) {
            return ((Double)(((Int32)(x)))) + ((Matrix<Double, DoubleCalculator>)(y));
        }
        
        /// <summary>
        /// Mirror of AddInt32Matrix with the matrix on the left. The int is widened so the Matrix
        /// plus Double overload is used.
        /// </summary>
        private static Object AddMatrixInt32(Object x, Object y) {
            return ((Matrix<Double, DoubleCalculator>)(x)) + ((Double)(((Int32)(y))));
        }
        
        /// <summary>
        /// Checked, like AddInt32: Int32.MinValue - 1 throws OverflowException.
        /// </summary>
        private static Object SubtractInt32(Object x, Object y) {
            return checked(((Int32)(x)) - ((Int32)(y)));
        }
        
        private static Object SubtractDouble(Object x, Object y) {
            return ((Double)(x)) - ((Double)(y));
        }
        
        private static Object SubtractMatrix(Object x, Object y) {
            return ((Matrix<Double, DoubleCalculator>)(x)) - ((Matrix<Double, DoubleCalculator>)(y));
        }
        
        private static Object SubtractDoubleMatrix(Object x, Object y) {
            return ((Double)(x)) - ((Matrix<Double, DoubleCalculator>)(y));
        }
        
        private static Object SubtractMatrixDouble(Object x, Object y) {
            return ((Matrix<Double, DoubleCalculator>)(x)) - ((Double)(y));
        }
        
        private static Object SubtractInt32Matrix(Object x, Object y) {
            return ((Double)(((Int32)(x)))) - ((Matrix<Double, DoubleCalculator>)(y));
        }
        
        private static Object SubtractMatrixInt32(Object x, Object y) {
            return ((Matrix<Double, DoubleCalculator>)(x)) - ((Double)(((Int32)(y))));
        }
        
        /// <summary>
        /// Checked multiplication: 65536 * 65536 exceeds Int32.MaxValue and throws
        /// OverflowException instead of yielding 0.
        /// </summary>
        private static Object MultiplyInt32(Object x, Object y) {
            return checked(((Int32)(x)) * ((Int32)(y)));
        }
        
        private static Object MultiplyDouble(Object x, Object y) {
            return ((Double)(x)) * ((Double)(y));
        }
        
        private static Object MultiplyMatrix(Object x, Object y) {
            return ((Matrix<Double, DoubleCalculator>)(x)) * ((Matrix<Double, DoubleCalculator>)(y));
        }
        
        private static Object MultiplyDoubleMatrix(Object x, Object y) {
            return ((Double)(x)) * ((Matrix<Double, DoubleCalculator>)(y));
        }
        
        private static Object MultiplyMatrixDouble(Object x, Object y) {
            return ((Matrix<Double, DoubleCalculator>)(x)) * ((Double)(y));
        }
        
        private static Object MultiplyInt32Matrix(Object x, Object y) {
            return ((Double)(((Int32)(x)))) * ((Matrix<Double, DoubleCalculator>)(y));
        }
        
        private static Object MultiplyMatrixInt32(Object x, Object y) {
            return ((Matrix<Double, DoubleCalculator>)(x)) * ((Double)(((Int32)(y))));
        }
        
        /// <summary>
        /// Integer division truncates toward zero, so 7 / 2 gives 3 and -7 / 2 gives -3. A zero
        /// divisor throws DivideByZeroException. The result stays Int32 and does not become Double.
        /// </summary>
        private static Object DivideInt32(Object x, Object y) {
            return ((Int32)(x)) / ((Int32)(y));
        }
        
        /// <summary>
        /// Floating division does not throw on zero: 1.0 / 0.0 gives PositiveInfinity and 0.0 / 0.0
        /// gives NaN.
        /// </summary>
        private static Object DivideDouble(Object x, Object y) {
            return ((Double)(x)) / ((Double)(y));
        }
        
        private static Object DivideMatrix(Object x, Object y) {
            return ((Matrix<Double, DoubleCalculator>)(x)) / ((Matrix<Double, DoubleCalculator>)(y));
        }
        
        private static Object DivideDoubleMatrix(Object x, Object y) {
            return ((Double)(x)) / ((Matrix<Double, DoubleCalculator>)(y));
        }
        
        private static Object DivideMatrixDouble(Object x, Object y) {
            return ((Matrix<Double, DoubleCalculator>)(x)) / ((Double)(y));
        }
        
        /// <summary>
        /// The Int32 is widened to Double before dividing, so this path divides as floating point
        /// and never uses integer truncation.
        /// </summary>
        private static Object DivideInt32Matrix(Object x, Object y) {
            return ((Double)(((Int32)(x)))) / ((Matrix<Double, DoubleCalculator>)(y));
        }
        
        private static Object DivideMatrixInt32(Object x, Object y) {
            return ((Matrix<Double, DoubleCalculator>)(x)) / ((Double)(((Int32)(y))));
        }
        
        /// <summary>
        /// The comparison is made against x's LeftOperand, not against x itself. Its outcome is
        /// then combined with x through BooleanMatrix's &amp; operator, so the result holds only
        /// where both the earlier Boolean matrix and this new equality hold.
        /// </summary>
        private Object EqBooleanMatrixMatrix(Object x, Object y) {
            return Runtime.Types.Matrix<Double, DoubleCalculator>.OperatorEq(((BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)(x)).LeftOperand, ((Matrix<Double, DoubleCalculator>)(y)), _doubleMatrixArithmeticSetup, _doubleMatrixWeak) & ((BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)(x));
        }
        
        /// <summary>
        /// The Double is wrapped by CreateScalarMatrix, after a cast to Double? to match that
        /// method's parameter, so that OperatorEq compares two matrices.
        /// </summary>
        private Object EqBooleanMatrixDouble(Object x, Object y) {
            return Runtime.Types.Matrix<Double, DoubleCalculator>.OperatorEq(((BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)(x)).LeftOperand, Runtime.Types.Matrix<Double, DoubleCalculator>.CreateScalarMatrix(((Double?)(((Double)(y))))), _doubleMatrixArithmeticSetup, _doubleMatrixWeak) & ((BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)(x));
        }
        
        /// <summary>
        /// Same as EqBooleanMatrixDouble, except the Int32 is unboxed and widened to Double before
        /// it is wrapped as a scalar matrix.
        /// </summary>
        private Object EqBooleanMatrixInt32(Object x, Object y) {
            return Runtime.Types.Matrix<Double, DoubleCalculator>.OperatorEq(((BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)(x)).LeftOperand, Runtime.Types.Matrix<Double, DoubleCalculator>.CreateScalarMatrix(((Double?)(((Double)(((Int32)(y))))))), _doubleMatrixArithmeticSetup, _doubleMatrixWeak) & ((BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)(x));
        }
        
        /// <summary>
        /// Even two integers are compared through the matrix machinery. x becomes a scalar matrix
        /// and y is passed as a Double, so the result is whatever OperatorNeq returns rather than a
        /// bare Boolean.
        /// </summary>
        private Object NeqInt32Int32(Object x, Object y) {
            return Runtime.Types.Matrix<Double, DoubleCalculator>.OperatorNeq(Runtime.Types.Matrix<Double, DoubleCalculator>.CreateScalarMatrix(((Double?)(((Double)(((Int32)(x))))))), ((Double)(((Int32)(y)))), _doubleMatrixArithmeticSetup, _doubleMatrixWeak);
        }
        
        /// <summary>
        /// Same route as NeqInt32Int32. The left Double is wrapped as a scalar matrix and the right
        /// one goes to the OperatorNeq overload that accepts a Double.
        /// </summary>
        private Object NeqDoubleDouble(Object x, Object y) {
            return Runtime.Types.Matrix<Double, DoubleCalculator>.OperatorNeq(Runtime.Types.Matrix<Double, DoubleCalculator>.CreateScalarMatrix(((Double?)(((Double)(x))))), ((Double)(y)), _doubleMatrixArithmeticSetup, _doubleMatrixWeak);
        }
        
        private Object NeqMatrixMatrix(Object x, Object y) {
            return Runtime.Types.Matrix<Double, DoubleCalculator>.OperatorNeq(((Matrix<Double, DoubleCalculator>)(x)), ((Matrix<Double, DoubleCalculator>)(y)), _doubleMatrixArithmeticSetup, _doubleMatrixWeak);
        }
        
        /// <summary>
        /// OperatorNeq has overloads that take a Double on either side, so no scalar wrapping is
        /// needed here. The BooleanMatrix variants below do wrap their scalar operand, because they
        /// compare against a LeftOperand matrix.
        /// </summary>
        private Object NeqDoubleMatrix(Object x, Object y) {
            return Runtime.Types.Matrix<Double, DoubleCalculator>.OperatorNeq(((Double)(x)), ((Matrix<Double, DoubleCalculator>)(y)), _doubleMatrixArithmeticSetup, _doubleMatrixWeak);
        }
        
        private Object NeqMatrixDouble(Object x, Object y) {
            return Runtime.Types.Matrix<Double, DoubleCalculator>.OperatorNeq(((Matrix<Double, DoubleCalculator>)(x)), ((Double)(y)), _doubleMatrixArithmeticSetup, _doubleMatrixWeak);
        }
        
        /// <summary>
        /// The Int32 is widened to Double so the Double-and-Matrix overload of OperatorNeq applies.
        /// </summary>
        private Object NeqInt32Matrix(Object x, Object y) {
            return Runtime.Types.Matrix<Double, DoubleCalculator>.OperatorNeq(((Double)(((Int32)(x)))), ((Matrix<Double, DoubleCalculator>)(y)), _doubleMatrixArithmeticSetup, _doubleMatrixWeak);
        }
        
        private Object NeqMatrixInt32(Object x, Object y) {
            return Runtime.Types.Matrix<Double, DoubleCalculator>.OperatorNeq(((Matrix<Double, DoubleCalculator>)(x)), ((Double)(((Int32)(y)))), _doubleMatrixArithmeticSetup, _doubleMatrixWeak);
        }
        
        /// <summary>
        /// With the Boolean matrix on the right, the comparison uses y's LeftOperand. The outcome
        /// is combined with y by &amp; and keeps x on the left of the comparison.
        /// </summary>
        private Object NeqMatrixBooleanMatrix(Object x, Object y) {
            return Runtime.Types.Matrix<Double, DoubleCalculator>.OperatorNeq(((Matrix<Double, DoubleCalculator>)(x)), ((BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)(y)).LeftOperand, _doubleMatrixArithmeticSetup, _doubleMatrixWeak) & ((BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)(y));
        }
        
        /// <summary>
        /// x is wrapped as a scalar matrix, so both sides of OperatorNeq are matrices before the
        /// result is combined with y.
        /// </summary>
        private Object NeqDoubleBooleanMatrix(Object x, Object y) {
            return Runtime.Types.Matrix<Double, DoubleCalculator>.OperatorNeq(Runtime.Types.Matrix<Double, DoubleCalculator>.CreateScalarMatrix(((Double?)(((Double)(x))))), ((BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)(y)).LeftOperand, _doubleMatrixArithmeticSetup, _doubleMatrixWeak) & ((BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)(y));
        }
        
        /// <summary>
        /// Same as NeqDoubleBooleanMatrix, except the Int32 is widened to Double before it is
        /// wrapped.
        /// </summary>
        private Object NeqInt32BooleanMatrix(Object x, Object y) {
            return Runtime.Types.Matrix<Double, DoubleCalculator>.OperatorNeq(Runtime.Types.Matrix<Double, DoubleCalculator>.CreateScalarMatrix(((Double?)(((Double)(((Int32)(x))))))), ((BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)(y)).LeftOperand, _doubleMatrixArithmeticSetup, _doubleMatrixWeak) & ((BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)(y));
        }
        
        /// <summary>
        /// Mirror of NeqMatrixBooleanMatrix: the comparison uses x's LeftOperand, and the result is
        /// combined with x.
        /// </summary>
        private Object NeqBooleanMatrixMatrix(Object x, Object y) {
            return Runtime.Types.Matrix<Double, DoubleCalculator>.OperatorNeq(((BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)(x)).LeftOperand, ((Matrix<Double, DoubleCalculator>)(y)), _doubleMatrixArithmeticSetup, _doubleMatrixWeak) & ((BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)(x));
        }
        
        /// <summary>
        /// The Double on the right is wrapped as a scalar matrix so it is compared, as a matrix,
        /// against x's LeftOperand.
        /// </summary>
        private Object NeqBooleanMatrixDouble(Object x, Object y) {
            return Runtime.Types.Matrix<Double, DoubleCalculator>.OperatorNeq(((BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)(x)).LeftOperand, Runtime.Types.Matrix<Double, DoubleCalculator>.CreateScalarMatrix(((Double?)(((Double)(y))))), _doubleMatrixArithmeticSetup, _doubleMatrixWeak) & ((BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)(x));
        }
        
        /// <summary>
        /// The Int32 is unboxed, widened and wrapped as a scalar matrix before being compared with
        /// x's LeftOperand.
        /// </summary>
        private Object NeqBooleanMatrixInt32(Object x, Object y) {
            return Runtime.Types.Matrix<Double, DoubleCalculator>.OperatorNeq(((BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)(x)).LeftOperand, Runtime.Types.Matrix<Double, DoubleCalculator>.CreateScalarMatrix(((Double?)(((Double)(((Int32)(y))))))), _doubleMatrixArithmeticSetup, _doubleMatrixWeak) & ((BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)(x));
        }
        
        /// <summary>
        /// The operands play reversed roles: x is the Int32 being looked for and y is the
        /// PeriodList searched, so Contains is called on the right operand. Its Boolean result is
        /// returned boxed.
        /// </summary>
        private static Object PeriodListContains(Object x, Object y) {
            return ((PeriodList)(y)).Contains(((Int32)(x)));
        }
    }
}
