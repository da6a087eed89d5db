/*
 * Fills the interpreter's operator table so that binary expressions over bool, int, double,
 * Matrix<Double, DoubleCalculator>, BooleanMatrix and PeriodList operands resolve to a concrete
 * .NET computation. Each AddImplementation call keys a lambda by the operator symbol and the
 * operand types. When an expression is evaluated, the runtime picks the entry matching the runtime
 * types of both operands and hands it the boxed values. Where BoolResultConverter is given, the
 * lambda's result is passed through it. All six comparison operators route through the static
 * Matrix comparison methods, with int and double operands converted to Double and, in some
 * pairings, wrapped by CreateScalarMatrix.
 */
using System;
using Irony.Interpreter;
using Irony.Parsing;

using Draveno.Cyrovel.Velbevo.DalmeVia.Grammars.Runtime.Types;
using Draveno.Cyrovel.Velbevo.DalmeVia.Grammars.Runtime.CalculationEngine;
namespace Draveno.Cyrovel.Velbevo.DalmeVia.Grammars.Runtime
{
    internal partial class Control : LanguageRuntime, IRuntimeData
    {
        #region базовые операторы
        
        /// <summary>
        /// Регистрация операторов и типов данных
        /// </summary>
        public override void InitOperatorImplementations()
        {
            // A fresh OperatorImplementationTable replaces whatever the field held, so every
            // operator must be registered within this method, and this assignment must come before
            // the AddImplementation calls that fill it. The comparison block below has thirteen
            // entries per operator: same-type int, double and Matrix; Matrix with double or int on
            // either side; and BooleanMatrix with Matrix, double or int on either side. Entries
            // with a BooleanMatrix operand compare the other side against its LeftOperand and join
            // that result to the BooleanMatrix with &. No comparison entry pairs two BooleanMatrix
            // values, or int with double.
            _baseOperatorImplementations = new OperatorImplementationTable();
            
            // Both operands reach the lambda already evaluated and boxed, so && here only skips
            // the unboxing of y when x is false. It does not stop the right-hand expression from
            // being evaluated. The one-type overload registers the pair (bool, bool); a bool mixed
            // with a BooleanMatrix is handled by the two mixed entries below.
            AddImplementation("and", typeof(bool), new BinaryOperatorMethod((x, y) => ((bool)x) && ((bool)y)));
            // Two BooleanMatrix operands are combined by the & operator that the BooleanMatrix
            // type defines, and the result is whatever that operator returns rather than a single
            // bool. There is no short-circuit here: the operator always receives both matrices.
            AddImplementation("and", typeof(BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>), new BinaryOperatorMethod((x, y) => ((BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)x) & ((BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)y)));
            // Mixed pairs are keyed by argument order, so (bool, BooleanMatrix) and
            // (BooleanMatrix, bool) need separate entries. Here x is the bool and y the matrix,
            // matching the declared types. Swapping the Type arguments without swapping the casts
            // would make the cast throw InvalidCastException at evaluation time. The expression
            // relies on BooleanMatrix accepting a bool on the left of &.
            AddImplementation("and", typeof(bool), typeof(BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>), new BinaryOperatorMethod((x, y) => (bool)x & ((BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)y)));
            // Mirror of the entry above, with the matrix on the left and the bool on the right: x
            // is cast to BooleanMatrix and y is unboxed as bool. Keeping both orders means a bool
            // and a matrix can be joined with and whichever side each is written on.
            AddImplementation("and", typeof(BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>), typeof(bool), new BinaryOperatorMethod((x, y) => ((BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)x) & (bool)y));
            // Boolean or over two bool values. As with and, || cannot spare the evaluation of the
            // right operand, which was computed before dispatch; it only avoids unboxing y when x
            // is true. Example: true or false unboxes x, sees true, and returns true without
            // reading y.
            AddImplementation("or", typeof(bool), new BinaryOperatorMethod((x, y) => ((bool)x) || ((bool)y)));
            // Two BooleanMatrix operands are joined with the | operator of BooleanMatrix. This is
            // registered separately from the bool case because the table is keyed by operand
            // types, and a bool entry cannot serve matrix operands.
            AddImplementation("or", typeof(BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>), new BinaryOperatorMethod((x, y) => ((BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)x) | ((BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)y)));
            // bool on the left and BooleanMatrix on the right, combined with |. The casts follow
            // the declared argument order, so x is unboxed as bool and y is cast to BooleanMatrix.
            AddImplementation("or", typeof(bool), typeof(BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>), new BinaryOperatorMethod((x, y) => (bool)x | ((BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)y)));
            // Mirror of the previous entry, with the matrix on the left. None of the and/or
            // entries passes a result converter, so their lambda results are returned as produced.
            // The comparison entries that follow all return through BoolResultConverter.
            AddImplementation("or", typeof(BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>), typeof(bool), new BinaryOperatorMethod((x, y) => ((BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)x) | (bool)y));

            // логические операторы сравнения
            //1 Меньше чем, 2 больше чем, 3 меньше или равно, 4 больше или равно, 5 равно, 6 не равно
            
            AddImplementation("<", typeof(int), new BinaryOperatorMethod((x, y) => Matrix<Double, DoubleCalculator>.OperatorLt(Matrix<Double, DoubleCalculator>.CreateScalarMatrix((Double?)(int)x), (Double)(int)y, _doubleMatrixArithmeticSetup, _doubleMatrixWeak)), BoolResultConverter);
            //--
            AddImplementation("<", typeof(double), new BinaryOperatorMethod((x, y) => Matrix<Double, DoubleCalculator>.OperatorLt(Matrix<Double, DoubleCalculator>.CreateScalarMatrix((Double?)x), (Double)y, _doubleMatrixArithmeticSetup, _doubleMatrixWeak)), BoolResultConverter);
            //--
            AddImplementation("<", typeof(Matrix<Double, DoubleCalculator>), new BinaryOperatorMethod((x, y) => Matrix<Double, DoubleCalculator>.OperatorLt((Matrix<Double, DoubleCalculator>)x, (Matrix<Double, DoubleCalculator>)y, _doubleMatrixArithmeticSetup, _doubleMatrixWeak)), BoolResultConverter);
            //--
            AddImplementation("<", typeof(double), typeof(Matrix<Double, DoubleCalculator>), new BinaryOperatorMethod((x, y) => Matrix<Double, DoubleCalculator>.OperatorLt((Double)x, ((Matrix<Double, DoubleCalculator>)y), _doubleMatrixArithmeticSetup, _doubleMatrixWeak)), BoolResultConverter);
            //--
            AddImplementation("<", typeof(Matrix<Double, DoubleCalculator>), typeof(double), new BinaryOperatorMethod((x, y) => Matrix<Double, DoubleCalculator>.OperatorLt((Matrix<Double, DoubleCalculator>)x, (Double)y, _doubleMatrixArithmeticSetup, _doubleMatrixWeak)), BoolResultConverter);
            //--
            AddImplementation("<", typeof(int), typeof(Matrix<Double, DoubleCalculator>), new BinaryOperatorMethod((x, y) => Matrix<Double, DoubleCalculator>.OperatorLt((Double)(int)x, ((Matrix<Double, DoubleCalculator>)y), _doubleMatrixArithmeticSetup, _doubleMatrixWeak)), BoolResultConverter);
            //--
            AddImplementation("<", typeof(Matrix<Double, DoubleCalculator>), typeof(int), new BinaryOperatorMethod((x, y) => Matrix<Double, DoubleCalculator>.OperatorLt((Matrix<Double, DoubleCalculator>)x, (Double)(int)y, _doubleMatrixArithmeticSetup, _doubleMatrixWeak)), BoolResultConverter);
            //--
            AddImplementation("<", typeof(Matrix<Double, DoubleCalculator>), typeof(BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>), new BinaryOperatorMethod((x, y) => Matrix<Double, DoubleCalculator>.OperatorLt((Matrix<Double, DoubleCalculator>)x, ((BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)y).LeftOperand, _doubleMatrixArithmeticSetup, _doubleMatrixWeak) & (BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)y), BoolResultConverter);
            //--
            AddImplementation("<", typeof(double), typeof(BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>), new BinaryOperatorMethod((x, y) => Matrix<Double, DoubleCalculator>.OperatorLt(Matrix<Double, DoubleCalculator>.CreateScalarMatrix((Double?)x), ((BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)y).LeftOperand, _doubleMatrixArithmeticSetup, _doubleMatrixWeak) & (BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)y), BoolResultConverter);
            //--
            AddImplementation("<", typeof(int), typeof(BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>), new BinaryOperatorMethod((x, y) => Matrix<Double, DoubleCalculator>.OperatorLt(Matrix<Double, DoubleCalculator>.CreateScalarMatrix((Double?)(int)x), ((BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)y).LeftOperand, _doubleMatrixArithmeticSetup, _doubleMatrixWeak) & (BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)y), BoolResultConverter);
            //--
            AddImplementation("<", typeof(BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>), typeof(Matrix<Double, DoubleCalculator>), new BinaryOperatorMethod((x, y) => Matrix<Double, DoubleCalculator>.OperatorLt(((BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)x).LeftOperand, (Matrix<Double, DoubleCalculator>)y, _doubleMatrixArithmeticSetup, _doubleMatrixWeak) & (BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)x), BoolResultConverter);
            //--
            AddImplementation("<", typeof(BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>), typeof(double), new BinaryOperatorMethod((x, y) => Matrix<Double, DoubleCalculator>.OperatorLt(((BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)x).LeftOperand, Matrix<Double, DoubleCalculator>.CreateScalarMatrix((Double?)y), _doubleMatrixArithmeticSetup, _doubleMatrixWeak) & (BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)x), BoolResultConverter);
            //--
            AddImplementation("<", typeof(BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>), typeof(int), new BinaryOperatorMethod((x, y) => Matrix<Double, DoubleCalculator>.OperatorLt(((BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)x).LeftOperand, Matrix<Double, DoubleCalculator>.CreateScalarMatrix((Double?)(int)y), _doubleMatrixArithmeticSetup, _doubleMatrixWeak) & (BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)x), BoolResultConverter);
            //--
            AddImplementation(">", typeof(int), new BinaryOperatorMethod((x, y) => Matrix<Double, DoubleCalculator>.OperatorGt(Matrix<Double, DoubleCalculator>.CreateScalarMatrix((Double?)(int)x), (Double)(int)y, _doubleMatrixArithmeticSetup, _doubleMatrixWeak)), BoolResultConverter);
            //--
            AddImplementation(">", typeof(double), new BinaryOperatorMethod((x, y) => Matrix<Double, DoubleCalculator>.OperatorGt(Matrix<Double, DoubleCalculator>.CreateScalarMatrix((Double?)x), (Double)y, _doubleMatrixArithmeticSetup, _doubleMatrixWeak)), BoolResultConverter);
            //--
            AddImplementation(">", typeof(Matrix<Double, DoubleCalculator>), new BinaryOperatorMethod((x, y) => Matrix<Double, DoubleCalculator>.OperatorGt((Matrix<Double, DoubleCalculator>)x, (Matrix<Double, DoubleCalculator>)y, _doubleMatrixArithmeticSetup, _doubleMatrixWeak)), BoolResultConverter);
            //--
            AddImplementation(">", typeof(double), typeof(Matrix<Double, DoubleCalculator>), new BinaryOperatorMethod((x, y) => Matrix<Double, DoubleCalculator>.OperatorGt((Double)x, ((Matrix<Double, DoubleCalculator>)y), _doubleMatrixArithmeticSetup, _doubleMatrixWeak)), BoolResultConverter);
            //--
            AddImplementation(">", typeof(Matrix<Double, DoubleCalculator>), typeof(double), new BinaryOperatorMethod((x, y) => Matrix<Double, DoubleCalculator>.OperatorGt((Matrix<Double, DoubleCalculator>)x, (Double)y, _doubleMatrixArithmeticSetup, _doubleMatrixWeak)), BoolResultConverter);
            //--
            AddImplementation(">", typeof(int), typeof(Matrix<Double, DoubleCalculator>), new BinaryOperatorMethod((x, y) => Matrix<Double, DoubleCalculator>.OperatorGt((Double)(int)x, ((Matrix<Double, DoubleCalculator>)y), _doubleMatrixArithmeticSetup, _doubleMatrixWeak)), BoolResultConverter);
            //--
            AddImplementation(">", typeof(Matrix<Double, DoubleCalculator>), typeof(int), new BinaryOperatorMethod((x, y) => Matrix<Double, DoubleCalculator>.OperatorGt((Matrix<Double, DoubleCalculator>)x, (Double)(int)y, _doubleMatrixArithmeticSetup, _doubleMatrixWeak)), BoolResultConverter);
            //--
            AddImplementation(">", typeof(Matrix<Double, DoubleCalculator>), typeof(BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>), new BinaryOperatorMethod((x, y) => Matrix<Double, DoubleCalculator>.OperatorGt((Matrix<Double, DoubleCalculator>)x, ((BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)y).LeftOperand, _doubleMatrixArithmeticSetup, _doubleMatrixWeak) & (BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)y), BoolResultConverter);
            //--
            AddImplementation(">", typeof(double), typeof(BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>), new BinaryOperatorMethod((x, y) => Matrix<Double, DoubleCalculator>.OperatorGt(Matrix<Double, DoubleCalculator>.CreateScalarMatrix((Double?)x), ((BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)y).LeftOperand, _doubleMatrixArithmeticSetup, _doubleMatrixWeak) & (BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)y), BoolResultConverter);
            //--
            AddImplementation(">", typeof(int), typeof(BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>), new BinaryOperatorMethod((x, y) => Matrix<Double, DoubleCalculator>.OperatorGt(Matrix<Double, DoubleCalculator>.CreateScalarMatrix((Double?)(int)x), ((BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)y).LeftOperand, _doubleMatrixArithmeticSetup, _doubleMatrixWeak) & (BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)y), BoolResultConverter);
            //--
            AddImplementation(">", typeof(BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>), typeof(Matrix<Double, DoubleCalculator>), new BinaryOperatorMethod((x, y) => Matrix<Double, DoubleCalculator>.OperatorGt(((BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)x).LeftOperand, (Matrix<Double, DoubleCalculator>)y, _doubleMatrixArithmeticSetup, _doubleMatrixWeak) & (BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)x), BoolResultConverter);
            //--
            AddImplementation(">", typeof(BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>), typeof(double), new BinaryOperatorMethod((x, y) => Matrix<Double, DoubleCalculator>.OperatorGt(((BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)x).LeftOperand, Matrix<Double, DoubleCalculator>.CreateScalarMatrix((Double?)y), _doubleMatrixArithmeticSetup, _doubleMatrixWeak) & (BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)x), BoolResultConverter);
            //--
            AddImplementation(">", typeof(BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>), typeof(int), new BinaryOperatorMethod((x, y) => Matrix<Double, DoubleCalculator>.OperatorGt(((BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)x).LeftOperand, Matrix<Double, DoubleCalculator>.CreateScalarMatrix((Double?)(int)y), _doubleMatrixArithmeticSetup, _doubleMatrixWeak) & (BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)x), BoolResultConverter);
            //--
            AddImplementation("<=", typeof(int), new BinaryOperatorMethod((x, y) => Matrix<Double, DoubleCalculator>.OperatorLte(Matrix<Double, DoubleCalculator>.CreateScalarMatrix((Double?)(int)x), (Double)(int)y, _doubleMatrixArithmeticSetup, _doubleMatrixWeak)), BoolResultConverter);
            //--
            AddImplementation("<=", typeof(double), new BinaryOperatorMethod((x, y) => Matrix<Double, DoubleCalculator>.OperatorLte(Matrix<Double, DoubleCalculator>.CreateScalarMatrix((Double?)x), (Double)y, _doubleMatrixArithmeticSetup, _doubleMatrixWeak)), BoolResultConverter);
            //--
            AddImplementation("<=", typeof(Matrix<Double, DoubleCalculator>), new BinaryOperatorMethod((x, y) => Matrix<Double, DoubleCalculator>.OperatorLte((Matrix<Double, DoubleCalculator>)x, (Matrix<Double, DoubleCalculator>)y, _doubleMatrixArithmeticSetup, _doubleMatrixWeak)), BoolResultConverter);
            //--
            AddImplementation("<=", typeof(double), typeof(Matrix<Double, DoubleCalculator>), new BinaryOperatorMethod((x, y) => Matrix<Double, DoubleCalculator>.OperatorLte((Double)x, ((Matrix<Double, DoubleCalculator>)y), _doubleMatrixArithmeticSetup, _doubleMatrixWeak)), BoolResultConverter);
            //--
            AddImplementation("<=", typeof(Matrix<Double, DoubleCalculator>), typeof(double), new BinaryOperatorMethod((x, y) => Matrix<Double, DoubleCalculator>.OperatorLte((Matrix<Double, DoubleCalculator>)x, (Double)y, _doubleMatrixArithmeticSetup, _doubleMatrixWeak)), BoolResultConverter);
            //--
            AddImplementation("<=", typeof(int), typeof(Matrix<Double, DoubleCalculator>), new BinaryOperatorMethod((x, y) => Matrix<Double, DoubleCalculator>.OperatorLte((Double)(int)x, ((Matrix<Double, DoubleCalculator>)y), _doubleMatrixArithmeticSetup, _doubleMatrixWeak)), BoolResultConverter);
            //--
            AddImplementation("<=", typeof(Matrix<Double, DoubleCalculator>), typeof(int), new BinaryOperatorMethod((x, y) => Matrix<Double, DoubleCalculator>.OperatorLte((Matrix<Double, DoubleCalculator>)x, (Double)(int)y, _doubleMatrixArithmeticSetup, _doubleMatrixWeak)), BoolResultConverter);
            //--
            AddImplementation("<=", typeof(Matrix<Double, DoubleCalculator>), typeof(BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>), new BinaryOperatorMethod((x, y) => Matrix<Double, DoubleCalculator>.OperatorLte((Matrix<Double, DoubleCalculator>)x, ((BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)y).LeftOperand, _doubleMatrixArithmeticSetup, _doubleMatrixWeak) & (BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)y), BoolResultConverter);
            //--
            AddImplementation("<=", typeof(double), typeof(BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>), new BinaryOperatorMethod((x, y) => Matrix<Double, DoubleCalculator>.OperatorLte(Matrix<Double, DoubleCalculator>.CreateScalarMatrix((Double?)x), ((BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)y).LeftOperand, _doubleMatrixArithmeticSetup, _doubleMatrixWeak) & (BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)y), BoolResultConverter);
            //--
            AddImplementation("<=", typeof(int), typeof(BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>), new BinaryOperatorMethod((x, y) => Matrix<Double, DoubleCalculator>.OperatorLte(Matrix<Double, DoubleCalculator>.CreateScalarMatrix((Double?)(int)x), ((BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)y).LeftOperand, _doubleMatrixArithmeticSetup, _doubleMatrixWeak) & (BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)y), BoolResultConverter);
            //--
            AddImplementation("<=", typeof(BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>), typeof(Matrix<Double, DoubleCalculator>), new BinaryOperatorMethod((x, y) => Matrix<Double, DoubleCalculator>.OperatorLte(((BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)x).LeftOperand, (Matrix<Double, DoubleCalculator>)y, _doubleMatrixArithmeticSetup, _doubleMatrixWeak) & (BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)x), BoolResultConverter);
            //--
            AddImplementation("<=", typeof(BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>), typeof(double), new BinaryOperatorMethod((x, y) => Matrix<Double, DoubleCalculator>.OperatorLte(((BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)x).LeftOperand, Matrix<Double, DoubleCalculator>.CreateScalarMatrix((Double?)y), _doubleMatrixArithmeticSetup, _doubleMatrixWeak) & (BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)x), BoolResultConverter);
            //--
            AddImplementation("<=", typeof(BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>), typeof(int), new BinaryOperatorMethod((x, y) => Matrix<Double, DoubleCalculator>.OperatorLte(((BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)x).LeftOperand, Matrix<Double, DoubleCalculator>.CreateScalarMatrix((Double?)(int)y), _doubleMatrixArithmeticSetup, _doubleMatrixWeak) & (BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)x), BoolResultConverter);
            //--
            AddImplementation(">=", typeof(int), new BinaryOperatorMethod((x, y) => Matrix<Double, DoubleCalculator>.OperatorGte(Matrix<Double, DoubleCalculator>.CreateScalarMatrix((Double?)(int)x), (Double)(int)y, _doubleMatrixArithmeticSetup, _doubleMatrixWeak)), BoolResultConverter);
            //--
            AddImplementation(">=", typeof(double), new BinaryOperatorMethod((x, y) => Matrix<Double, DoubleCalculator>.OperatorGte(Matrix<Double, DoubleCalculator>.CreateScalarMatrix((Double?)x), (Double)y, _doubleMatrixArithmeticSetup, _doubleMatrixWeak)), BoolResultConverter);
            //--
            AddImplementation(">=", typeof(Matrix<Double, DoubleCalculator>), new BinaryOperatorMethod((x, y) => Matrix<Double, DoubleCalculator>.OperatorGte((Matrix<Double, DoubleCalculator>)x, (Matrix<Double, DoubleCalculator>)y, _doubleMatrixArithmeticSetup, _doubleMatrixWeak)), BoolResultConverter);
            //--
            AddImplementation(">=", typeof(double), typeof(Matrix<Double, DoubleCalculator>), new BinaryOperatorMethod((x, y) => Matrix<Double, DoubleCalculator>.OperatorGte((Double)x, ((Matrix<Double, DoubleCalculator>)y), _doubleMatrixArithmeticSetup, _doubleMatrixWeak)), BoolResultConverter);
            //--
            AddImplementation(">=", typeof(Matrix<Double, DoubleCalculator>), typeof(double), new BinaryOperatorMethod((x, y) => Matrix<Double, DoubleCalculator>.OperatorGte((Matrix<Double, DoubleCalculator>)x, (Double)y, _doubleMatrixArithmeticSetup, _doubleMatrixWeak)), BoolResultConverter);
            //--
            AddImplementation(">=", typeof(int), typeof(Matrix<Double, DoubleCalculator>), new BinaryOperatorMethod((x, y) => Matrix<Double, DoubleCalculator>.OperatorGte((Double)(int)x, ((Matrix<Double, DoubleCalculator>)y), _doubleMatrixArithmeticSetup, _doubleMatrixWeak)), BoolResultConverter);
            //--
            AddImplementation(">=", typeof(Matrix<Double, DoubleCalculator>), typeof(int), new BinaryOperatorMethod((x, y) => Matrix<Double, DoubleCalculator>.OperatorGte((Matrix<Double, DoubleCalculator>)x, (Double)(int)y, _doubleMatrixArithmeticSetup, _doubleMatrixWeak)), BoolResultConverter);
            //--
            AddImplementation(">=", typeof(Matrix<Double, DoubleCalculator>), typeof(BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>), new BinaryOperatorMethod((x, y) => Matrix<Double, DoubleCalculator>.OperatorGte((Matrix<Double, DoubleCalculator>)x, ((BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)y).LeftOperand, _doubleMatrixArithmeticSetup, _doubleMatrixWeak) & (BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)y), BoolResultConverter);
            //--
            AddImplementation(">=", typeof(double), typeof(BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>), new BinaryOperatorMethod((x, y) => Matrix<Double, DoubleCalculator>.OperatorGte(Matrix<Double, DoubleCalculator>.CreateScalarMatrix((Double?)x), ((BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)y).LeftOperand, _doubleMatrixArithmeticSetup, _doubleMatrixWeak) & (BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)y), BoolResultConverter);
            //--
            AddImplementation(">=", typeof(int), typeof(BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>), new BinaryOperatorMethod((x, y) => Matrix<Double, DoubleCalculator>.OperatorGte(Matrix<Double, DoubleCalculator>.CreateScalarMatrix((Double?)(int)x), ((BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)y).LeftOperand, _doubleMatrixArithmeticSetup, _doubleMatrixWeak) & (BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)y), BoolResultConverter);
            //--
            AddImplementation(">=", typeof(BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>), typeof(Matrix<Double, DoubleCalculator>), new BinaryOperatorMethod((x, y) => Matrix<Double, DoubleCalculator>.OperatorGte(((BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)x).LeftOperand, (Matrix<Double, DoubleCalculator>)y, _doubleMatrixArithmeticSetup, _doubleMatrixWeak) & (BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)x), BoolResultConverter);
            //--
            AddImplementation(">=", typeof(BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>), typeof(double), new BinaryOperatorMethod((x, y) => Matrix<Double, DoubleCalculator>.OperatorGte(((BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)x).LeftOperand, Matrix<Double, DoubleCalculator>.CreateScalarMatrix((Double?)y), _doubleMatrixArithmeticSetup, _doubleMatrixWeak) & (BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)x), BoolResultConverter);
            //--
            AddImplementation(">=", typeof(BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>), typeof(int), new BinaryOperatorMethod((x, y) => Matrix<Double, DoubleCalculator>.OperatorGte(((BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)x).LeftOperand, Matrix<Double, DoubleCalculator>.CreateScalarMatrix((Double?)(int)y), _doubleMatrixArithmeticSetup, _doubleMatrixWeak) & (BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)x), BoolResultConverter);
            //--
            AddImplementation("=", typeof(int), new BinaryOperatorMethod((x, y) => Matrix<Double, DoubleCalculator>.OperatorEq(Matrix<Double, DoubleCalculator>.CreateScalarMatrix((Double?)(int)x), (Double)(int)y, _doubleMatrixArithmeticSetup, _doubleMatrixWeak)), BoolResultConverter);
            //--
            AddImplementation("=", typeof(double), new BinaryOperatorMethod((x, y) => Matrix<Double, DoubleCalculator>.OperatorEq(Matrix<Double, DoubleCalculator>.CreateScalarMatrix((Double?)x), (Double)y, _doubleMatrixArithmeticSetup, _doubleMatrixWeak)), BoolResultConverter);
            //--
            AddImplementation("=", typeof(Matrix<Double, DoubleCalculator>), new BinaryOperatorMethod((x, y) => Matrix<Double, DoubleCalculator>.OperatorEq((Matrix<Double, DoubleCalculator>)x, (Matrix<Double, DoubleCalculator>)y, _doubleMatrixArithmeticSetup, _doubleMatrixWeak)), BoolResultConverter);
            //--
            AddImplementation("=", typeof(double), typeof(Matrix<Double, DoubleCalculator>), new BinaryOperatorMethod((x, y) => Matrix<Double, DoubleCalculator>.OperatorEq((Double)x, ((Matrix<Double, DoubleCalculator>)y), _doubleMatrixArithmeticSetup, _doubleMatrixWeak)), BoolResultConverter);
            //--
            AddImplementation("=", typeof(Matrix<Double, DoubleCalculator>), typeof(double), new BinaryOperatorMethod((x, y) => Matrix<Double, DoubleCalculator>.OperatorEq((Matrix<Double, DoubleCalculator>)x, (Double)y, _doubleMatrixArithmeticSetup, _doubleMatrixWeak)), BoolResultConverter);
            //--
            AddImplementation("=", typeof(int), typeof(Matrix<Double, DoubleCalculator>), new BinaryOperatorMethod((x, y) => Matrix<Double, DoubleCalculator>.OperatorEq((Double)(int)x, ((Matrix<Double, DoubleCalculator>)y), _doubleMatrixArithmeticSetup, _doubleMatrixWeak)), BoolResultConverter);
            //--
            AddImplementation("=", typeof(Matrix<Double, DoubleCalculator>), typeof(int), new BinaryOperatorMethod((x, y) => Matrix<Double, DoubleCalculator>.OperatorEq((Matrix<Double, DoubleCalculator>)x, (Double)(int)y, _doubleMatrixArithmeticSetup, _doubleMatrixWeak)), BoolResultConverter);
            //--
            AddImplementation("=", typeof(Matrix<Double, DoubleCalculator>), typeof(BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>), new BinaryOperatorMethod((x, y) => Matrix<Double, DoubleCalculator>.OperatorEq((Matrix<Double, DoubleCalculator>)x, ((BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)y).LeftOperand, _doubleMatrixArithmeticSetup, _doubleMatrixWeak) & (BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)y), BoolResultConverter);
            //--
            AddImplementation("=", typeof(double), typeof(BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>), new BinaryOperatorMethod((x, y) => Matrix<Double, DoubleCalculator>.OperatorEq(Matrix<Double, DoubleCalculator>.CreateScalarMatrix((Double?)x), ((BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)y).LeftOperand, _doubleMatrixArithmeticSetup, _doubleMatrixWeak) & (BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)y), BoolResultConverter);
            //--
            AddImplementation("=", typeof(int), typeof(BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>), new BinaryOperatorMethod((x, y) => Matrix<Double, DoubleCalculator>.OperatorEq(Matrix<Double, DoubleCalculator>.CreateScalarMatrix((Double?)(int)x), ((BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)y).LeftOperand, _doubleMatrixArithmeticSetup, _doubleMatrixWeak) & (BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)y), BoolResultConverter);
            //--
            AddImplementation("=", typeof(BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>), typeof(Matrix<Double, DoubleCalculator>), new BinaryOperatorMethod((x, y) => Matrix<Double, DoubleCalculator>.OperatorEq(((BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)x).LeftOperand, (Matrix<Double, DoubleCalculator>)y, _doubleMatrixArithmeticSetup, _doubleMatrixWeak) & (BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)x), BoolResultConverter);
            //--
            AddImplementation("=", typeof(BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>), typeof(double), new BinaryOperatorMethod((x, y) => Matrix<Double, DoubleCalculator>.OperatorEq(((BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)x).LeftOperand, Matrix<Double, DoubleCalculator>.CreateScalarMatrix((Double?)y), _doubleMatrixArithmeticSetup, _doubleMatrixWeak) & (BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)x), BoolResultConverter);
            //--
            AddImplementation("=", typeof(BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>), typeof(int), new BinaryOperatorMethod((x, y) => Matrix<Double, DoubleCalculator>.OperatorEq(((BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)x).LeftOperand, Matrix<Double, DoubleCalculator>.CreateScalarMatrix((Double?)(int)y), _doubleMatrixArithmeticSetup, _doubleMatrixWeak) & (BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)x), BoolResultConverter);
            //--
            AddImplementation("<>", typeof(int), new BinaryOperatorMethod((x, y) => Matrix<Double, DoubleCalculator>.OperatorNeq(Matrix<Double, DoubleCalculator>.CreateScalarMatrix((Double?)(int)x), (Double)(int)y, _doubleMatrixArithmeticSetup, _doubleMatrixWeak)), BoolResultConverter);
            //--
            AddImplementation("<>", typeof(double), new BinaryOperatorMethod((x, y) => Matrix<Double, DoubleCalculator>.OperatorNeq(Matrix<Double, DoubleCalculator>.CreateScalarMatrix((Double?)x), (Double)y, _doubleMatrixArithmeticSetup, _doubleMatrixWeak)), BoolResultConverter);
            //--
            AddImplementation("<>", typeof(Matrix<Double, DoubleCalculator>), new BinaryOperatorMethod((x, y) => Matrix<Double, DoubleCalculator>.OperatorNeq((Matrix<Double, DoubleCalculator>)x, (Matrix<Double, DoubleCalculator>)y, _doubleMatrixArithmeticSetup, _doubleMatrixWeak)), BoolResultConverter);
            //--
            AddImplementation("<>", typeof(double), typeof(Matrix<Double, DoubleCalculator>), new BinaryOperatorMethod((x, y) => Matrix<Double, DoubleCalculator>.OperatorNeq((Double)x, ((Matrix<Double, DoubleCalculator>)y), _doubleMatrixArithmeticSetup, _doubleMatrixWeak)), BoolResultConverter);
            //--
            AddImplementation("<>", typeof(Matrix<Double, DoubleCalculator>), typeof(double), new BinaryOperatorMethod((x, y) => Matrix<Double, DoubleCalculator>.OperatorNeq((Matrix<Double, DoubleCalculator>)x, (Double)y, _doubleMatrixArithmeticSetup, _doubleMatrixWeak)), BoolResultConverter);
            //--
            AddImplementation("<>", typeof(int), typeof(Matrix<Double, DoubleCalculator>), new BinaryOperatorMethod((x, y) => Matrix<Double, DoubleCalculator>.OperatorNeq((Double)(int)x, ((Matrix<Double, DoubleCalculator>)y), _doubleMatrixArithmeticSetup, _doubleMatrixWeak)), BoolResultConverter);
            //--
            AddImplementation("<>", typeof(Matrix<Double, DoubleCalculator>), typeof(int), new BinaryOperatorMethod((x, y) => Matrix<Double, DoubleCalculator>.OperatorNeq((Matrix<Double, DoubleCalculator>)x, (Double)(int)y, _doubleMatrixArithmeticSetup, _doubleMatrixWeak)), BoolResultConverter);
            //--
            AddImplementation("<>", typeof(Matrix<Double, DoubleCalculator>), typeof(BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>), new BinaryOperatorMethod((x, y) => Matrix<Double, DoubleCalculator>.OperatorNeq((Matrix<Double, DoubleCalculator>)x, ((BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)y).LeftOperand, _doubleMatrixArithmeticSetup, _doubleMatrixWeak) & (BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)y), BoolResultConverter);
            //--
            AddImplementation("<>", typeof(double), typeof(BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>), new BinaryOperatorMethod((x, y) => Matrix<Double, DoubleCalculator>.OperatorNeq(Matrix<Double, DoubleCalculator>.CreateScalarMatrix((Double?)x), ((BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)y).LeftOperand, _doubleMatrixArithmeticSetup, _doubleMatrixWeak) & (BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)y), BoolResultConverter);
            //--
            AddImplementation("<>", typeof(int), typeof(BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>), new BinaryOperatorMethod((x, y) => Matrix<Double, DoubleCalculator>.OperatorNeq(Matrix<Double, DoubleCalculator>.CreateScalarMatrix((Double?)(int)x), ((BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)y).LeftOperand, _doubleMatrixArithmeticSetup, _doubleMatrixWeak) & (BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)y), BoolResultConverter);
            //--
            AddImplementation("<>", typeof(BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>), typeof(Matrix<Double, DoubleCalculator>), new BinaryOperatorMethod((x, y) => Matrix<Double, DoubleCalculator>.OperatorNeq(((BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)x).LeftOperand, (Matrix<Double, DoubleCalculator>)y, _doubleMatrixArithmeticSetup, _doubleMatrixWeak) & (BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)x), BoolResultConverter);
            //--
            AddImplementation("<>", typeof(BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>), typeof(double), new BinaryOperatorMethod((x, y) => Matrix<Double, DoubleCalculator>.OperatorNeq(((BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)x).LeftOperand, Matrix<Double, DoubleCalculator>.CreateScalarMatrix((Double?)y), _doubleMatrixArithmeticSetup, _doubleMatrixWeak) & (BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)x), BoolResultConverter);
            //--
            AddImplementation("<>", typeof(BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>), typeof(int), new BinaryOperatorMethod((x, y) => Matrix<Double, DoubleCalculator>.OperatorNeq(((BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)x).LeftOperand, Matrix<Double, DoubleCalculator>.CreateScalarMatrix((Double?)(int)y), _doubleMatrixArithmeticSetup, _doubleMatrixWeak) & (BooleanMatrix<Matrix<Double, DoubleCalculator>, Double>)x), BoolResultConverter);

            // операторы с матричным типом данных
            AddImplementation("+", typeof(int), new BinaryOperatorMethod((x, y) => checked((int)x + (int)y)));
            // Adds two doubles under ordinary IEEE rules, with no exception on overflow. For
            // example, 1e308 + 1e308 gives positive infinity, and a NaN operand gives NaN. The int
            // entry just above uses checked arithmetic instead, so the two numeric types behave
            // differently at their limits.
            AddImplementation("+", typeof(double), new BinaryOperatorMethod((x, y) => (Double)(Double)x + (Double)y));
            // Sum of two matrices through the + operator defined on Matrix<Double,
            // DoubleCalculator>. This lambda only casts and forwards, so any rule about matching
            // shapes belongs to that operator. Both operands must be matrices at run time, or the
            // casts throw.
            AddImplementation("+", typeof(Matrix<Double, DoubleCalculator>), new BinaryOperatorMethod((x, y) => (Matrix<Double, DoubleCalculator>)x + (Matrix<Double, DoubleCalculator>)y));
            // A double on the left plus a matrix on the right uses the Matrix + overload that
            // takes a Double first. The same (Double, Matrix) pattern is repeated for -, * and /,
            // where keeping the operand order matters because those operators do not commute.
            AddImplementation("+", typeof(double), typeof(Matrix<Double, DoubleCalculator>), new BinaryOperatorMethod((x, y) => (Double)x + (Matrix<Double, DoubleCalculator>)y));
            // Matrix plus double, the reverse order of the entry above. Here x is cast to the
            // matrix type and y is unboxed as Double. The lambda's casts must line up with the two
            // Type arguments, or evaluation throws InvalidCastException.
            AddImplementation("+", typeof(Matrix<Double, DoubleCalculator>), typeof(double), new BinaryOperatorMethod((x, y) => (Matrix<Double, DoubleCalculator>)x + (Double)y));
            // An int left operand is unboxed as int first and only then converted to Double,
            // because unboxing a boxed int straight to Double throws InvalidCastException.
            // Example: x holding a boxed 3 becomes (int)3, then 3.0, and is passed to the same
            // Matrix + Double overload used for double operands.
            AddImplementation("+", typeof(int), typeof(Matrix<Double, DoubleCalculator>), new BinaryOperatorMethod((x, y) => (Double)(int)x + (Matrix<Double, DoubleCalculator>)y));
            // Matrix plus int, the mirror of the entry above. The same two-step unbox-then-convert
            // is applied to y, so the int reaches Matrix through the Double overload.
            AddImplementation("+", typeof(Matrix<Double, DoubleCalculator>), typeof(int), new BinaryOperatorMethod((x, y) => (Matrix<Double, DoubleCalculator>)x + (Double)(int)y));

            // Integer subtraction in a checked context, so a result outside the int range raises
            // OverflowException instead of wrapping. Example: int.MinValue - 1 throws, whereas the
            // same values as doubles would give a finite result through the entry below.
            AddImplementation("-", typeof(int), new BinaryOperatorMethod((x, y) => checked((int)x - (int)y)));
            // Double subtraction with no checking. Results beyond the finite range become
            // infinities, and infinity minus infinity yields NaN rather than an exception.
            AddImplementation("-", typeof(double), new BinaryOperatorMethod((x, y) => (Double)x - (Double)y));
            // Difference of two matrices through the Matrix - operator. Subtraction does not
            // commute, so the order recorded in the table (x first, y second) is exactly the order
            // passed to the operator.
            AddImplementation("-", typeof(Matrix<Double, DoubleCalculator>), new BinaryOperatorMethod((x, y) => (Matrix<Double, DoubleCalculator>)x - (Matrix<Double, DoubleCalculator>)y));
            // Double minus matrix, with the double as the left operand of the Matrix - overload.
            // This is registered apart from matrix minus double because the two orders give
            // different results, for example 10 - M versus M - 10.
            AddImplementation("-", typeof(double), typeof(Matrix<Double, DoubleCalculator>), new BinaryOperatorMethod((x, y) => (Double)x - (Matrix<Double, DoubleCalculator>)y));
            // Matrix minus double: x is cast to the matrix and y is unboxed as Double. Together
            // with the entry above, this covers a scalar on either side of a matrix subtraction.
            AddImplementation("-", typeof(Matrix<Double, DoubleCalculator>), typeof(double), new BinaryOperatorMethod((x, y) => (Matrix<Double, DoubleCalculator>)x - (Double)y));
            // int minus matrix. x goes through the two-step (Double)(int) cast, which is needed
            // because a boxed int cannot be unboxed directly as Double. The result then comes from
            // the Double-first - overload of Matrix.
            AddImplementation("-", typeof(int), typeof(Matrix<Double, DoubleCalculator>), new BinaryOperatorMethod((x, y) => (Double)(int)x - (Matrix<Double, DoubleCalculator>)y));
            // Matrix minus int, with the int on the right converted the same way. Once an int
            // operand is converted to Double for a matrix operation, the checked int rules of the
            // int-only entries no longer apply to it.
            AddImplementation("-", typeof(Matrix<Double, DoubleCalculator>), typeof(int), new BinaryOperatorMethod((x, y) => (Matrix<Double, DoubleCalculator>)x - (Double)(int)y));

            // Checked integer multiplication. For example, 50000 * 50000 exceeds int.MaxValue
            // (2147483647), so it throws OverflowException instead of wrapping to a negative
            // number.
            AddImplementation("*", typeof(int), new BinaryOperatorMethod((x, y) =>  checked((int)x * (int)y)));
            // Double multiplication without overflow checks. For example, 1e200 * 1e200 gives
            // positive infinity, and zero times infinity gives NaN.
            AddImplementation("*", typeof(double), new BinaryOperatorMethod((x, y) => (Double)x * (Double)y));
            // Product of two matrices as defined by the Matrix * operator. This lambda only casts
            // and forwards, so whatever that operator does with the two shapes is what the
            // language gets.
            AddImplementation("*", typeof(Matrix<Double, DoubleCalculator>), new BinaryOperatorMethod((x, y) => (Matrix<Double, DoubleCalculator>)x * (Matrix<Double, DoubleCalculator>)y));
            // Double times matrix, through the Double-first * overload of Matrix.
            AddImplementation("*", typeof(double), typeof(Matrix<Double, DoubleCalculator>), new BinaryOperatorMethod((x, y) =>  (Double)x * (Matrix<Double, DoubleCalculator>)y));
            // Matrix times double. It is registered separately from the entry above because table
            // entries are looked up by ordered type pairs.
            AddImplementation("*", typeof(Matrix<Double, DoubleCalculator>), typeof(double), new BinaryOperatorMethod((x, y) => (Matrix<Double, DoubleCalculator>)x * (Double)y));
            // int times matrix. The int is unboxed as int, widened to Double, and then multiplied
            // through the same overload as a double operand. Every int value is exactly
            // representable as a double, so this widening loses no precision.
            AddImplementation("*", typeof(int), typeof(Matrix<Double, DoubleCalculator>), new BinaryOperatorMethod((x, y) =>  (Double)(int)x * (Matrix<Double, DoubleCalculator>)y));
            // Matrix times int, mirroring the entry above with the conversion applied to y.
            AddImplementation("*", typeof(Matrix<Double, DoubleCalculator>), typeof(int), new BinaryOperatorMethod((x, y) => (Matrix<Double, DoubleCalculator>)x * (Double)(int)y));

            // Integer division keeps both operands as int, so the quotient is truncated toward
            // zero: 7 / 2 gives 3 and -7 / 2 gives -3. A zero divisor throws
            // DivideByZeroException. Unlike the int +, - and * entries, this lambda is not wrapped
            // in checked.
            AddImplementation("/", typeof(int), new BinaryOperatorMethod((x, y) =>  ((int)x / (int)y)));
            // Double division follows IEEE rules, so a zero divisor does not throw: 1.0 / 0.0
            // gives positive infinity and 0.0 / 0.0 gives NaN. This method registers no pairing of
            // double with int for division or any other operator.
            AddImplementation("/", typeof(double), new BinaryOperatorMethod((x, y) => (Double)x / (Double)y));
            // Matrix divided by matrix, through the Matrix / operator. The lambda adds no rule of
            // its own about shapes or zero elements.
            AddImplementation("/", typeof(Matrix<Double, DoubleCalculator>), new BinaryOperatorMethod((x, y) => (Matrix<Double, DoubleCalculator>)x / (Matrix<Double, DoubleCalculator>)y));
            // Double divided by matrix, with the double as the dividend. As with subtraction,
            // order matters, so 1 / M and M / 1 are separate entries.
            AddImplementation("/", typeof(double), typeof(Matrix<Double, DoubleCalculator>), new BinaryOperatorMethod((x, y) => (Double)x / (Matrix<Double, DoubleCalculator>)y));
            // Matrix divided by double, forwarding to the Matrix / overload with a Double divisor.
            // The lambda does not test the divisor for zero before forwarding.
            AddImplementation("/", typeof(Matrix<Double, DoubleCalculator>), typeof(double), new BinaryOperatorMethod((x, y) => (Matrix<Double, DoubleCalculator>)x / (Double)y));
            // int divided by matrix. The int is unboxed and then widened to Double, so no integer
            // division happens in this lambda; the Matrix overload receives a Double dividend.
            AddImplementation("/", typeof(int), typeof(Matrix<Double, DoubleCalculator>), new BinaryOperatorMethod((x, y) => (Double)(int)x / (Matrix<Double, DoubleCalculator>)y));
            // Matrix divided by int, with the int converted to Double the same way. For example, M
            // / 2 passes 2.0 to the overload, so the integer truncation of the int-only entry,
            // such as 7 / 2 giving 3, does not apply here.
            AddImplementation("/", typeof(Matrix<Double, DoubleCalculator>), typeof(int), new BinaryOperatorMethod((x, y) => (Matrix<Double, DoubleCalculator>)x / (Double)(int)y));

            // Membership test: the int on the left is unboxed and passed to PeriodList.Contains,
            // and the result goes through BoolResultConverter like the comparisons do. This is the
            // only "in" registration in the method, so only an int left operand with a PeriodList
            // right operand matches; a double on the left finds no entry from this table.
            AddImplementation("in", typeof(int), typeof(PeriodList), new BinaryOperatorMethod((x, y) => ((PeriodList)y).Contains((Int32)x)), BoolResultConverter);
        }
       
        #endregion
    }
}
