/*
 * Evaluates a built-in function call such as abs, round or a cell reference written as "{" or
 * "{{". Init stores the arguments node and builds a table from the function name to a handler
 * method. Evaluate runs the arguments first, which push their values onto context.Data in source
 * order. The chosen handler then pops them in reverse and returns one result, which Evaluate
 * pushes back. Values are int or double scalars or Matrix<double, DoubleCalculator>, and cell
 * values are read through the external runtime.
 */
namespace Draveno.Cyrovel.Velbevo.DalmeVia.Grammars.Ast.Control
{
    using System;
    using System.Collections.Generic;
    using Draveno.Cyrovel.Velbevo.DalmeVia.Grammars.Runtime;
    using Draveno.Cyrovel.Velbevo.DalmeVia.Grammars.Runtime.CalculationEngine;
    using Draveno.Cyrovel.Velbevo.DalmeVia.Grammars.Runtime.Types;
    using Irony.Ast;
    using Irony.Interpreter;
    using Irony.Parsing;

    /// <summary>
    /// Узел дерева разбора, представляющий встроенную функцию.
    /// </summary>
    public class BuiltingFunctionNode : BaseFunctionNode
    {
        /// <summary>
        /// Множество значений всех измерений.
        /// </summary>
        private static readonly ValueList AllValues = new ValueList { "*" };

        /// <summary>
        /// Список аргументов.
        /// </summary>
        private AstNode Arguments;

        /// <summary>
        /// Таблица встроенных функций.
        /// </summary>
        private Dictionary<string, BuiltingFunction> _functionTable;

        /// <summary>
        /// Делегат встроенной функции.
        /// </summary>
        /// <param name="context">Контекст исполнения.</param>
        /// <returns>Результат.</returns>
        private delegate object BuiltingFunction(EvaluationContext context);

        /// <summary>
        /// Инициализация.
        /// </summary>
        /// <param name="context"> Контекст. </param>
        /// <param name="treeNode"> Узел дерева разбора. </param>
        public override void Init(ParsingContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);
            // The second child of the parse node holds the argument list; it becomes ChildNodes[0]
            // of this node, which GetCellValues relies on.
            this.Arguments = this.AddChild("Args", treeNode.ChildNodes[1]);
            // Both cell-reference spellings share one handler, which tells them apart by name
            // length; abs and floor likewise share FuncOneParam.
            this._functionTable = new Dictionary<string, BuiltingFunction>
                                      {
                                          { "{", this.GetCellValues },
                                          { "{{", this.GetCellValues },
                                          { "abs", this.FuncOneParam },
                                          { "floor", this.FuncOneParam },
                                          { "nullif", this.Nullif },
                                          { "isnull", this.Isnull },
                                          { "coalesce", this.Coalesce },
                                          { "round", this.Round }
                                      };
        }

        /// <summary>
        /// Выполнить узел.
        /// </summary>
        /// <param name="context">Контекст вычисления.</param>
        /// <param name="mode">Режим вычислений.</param>
        public override void Evaluate(EvaluationContext context, AstMode mode)
        {
            // Arguments must run before the handler, since every handler only pops values that
            // this call leaves on the stack.
            this.Arguments.Evaluate(context, AstMode.Read);

            // Name was lowercased in the base Init, so keys here must be lowercase.
            if (this._functionTable.ContainsKey(this.Name))
            {
                context.Data.Push(this._functionTable[this.Name](context));
            }
            else
            {
                throw new NotSupportedException("Функция " + this.Name + " не поддерживается");
            }
        }

        /// <summary>
        /// Округление.
        /// </summary>
        /// <param name="context">Контекст.</param>
        /// <returns>Результат.</returns>
        private object Round(EvaluationContext context)
        {
            int funcParam = 0;
            // The optional third argument was pushed last, so it is on top and must be popped
            // before the precision.
            if (this.Arguments.ChildNodes.Count == 3)
            {
                if (context.Data.Top is int)
                {
                    funcParam = (int)context.Data.Pop();
                }
                else
                {
                    throw new NotSupportedException("Третьим параметром функции round может быть только целое число");
                }
            }

            // Example: round(2.5, 0) gives 3 and round(-2.5, 0) gives -3 by symmetric rounding;
            // with a nonzero third argument, round(2.7, 0) truncates to 2.
            int precision = 0;
            if (context.Data.Top is int)
            {
                precision = (int)context.Data.Pop();
            }
            else
            {
                throw new NotSupportedException("Вторым параметром функции round может быть только целое число");
            }

            object op1 = context.Data.Pop();
            // A matrix is rounded element by element with the same precision and mode.
            if (op1 is Matrix<double, DoubleCalculator>)
            {
                return Matrix<double, DoubleCalculator>.Round((Matrix<double, DoubleCalculator>)op1, precision, funcParam);
            }

            // A scalar must be double or int; an int is widened, so the result is always a double.
            return Utils.Round(op1 is double ? (double)op1 : (int)op1, precision, funcParam);
        }

        /// <summary>
        /// Функция нуллиф.
        /// </summary>
        /// <param name="context">Контекст.</param>
        /// <returns>Результат.</returns>
        private object Nullif(EvaluationContext context)
        {
            // The second operand is on top of the stack, so it is popped first.
            object op2 = context.Data.Pop();
            object op1 = context.Data.Pop();

            if (op1 is ValueType && op2 is ValueType)
            {
                // Equal scalars give an empty scalar matrix rather than a plain null. Boxed Equals
                // compares type too, so an int 1 and a double 1.0 count as different.
                return !op1.Equals(op2) ? op1 : Matrix<double, DoubleCalculator>.CreateScalarMatrix(null);
            }
            else if (op1 is Matrix<double, DoubleCalculator> && op2 is Matrix<double, DoubleCalculator>)
            {
                return Matrix<double, DoubleCalculator>.Nullif((Matrix<double, DoubleCalculator>)op1, (Matrix<double, DoubleCalculator>)op2);
            }
            else if (op2 is ValueType)
            {
                // Mixed cases pass the scalar as a double alongside the matrix, in its original
                // argument position.
                return Matrix<double, DoubleCalculator>.Nullif((Matrix<double, DoubleCalculator>)op1, op2 is double ? (double)op2 : (int)op2);
            }
            else
            {
                return Matrix<double, DoubleCalculator>.Nullif(op1 is double ? (double)op1 : (int)op1, (Matrix<double, DoubleCalculator>)op2);
            }
        }

        /// <summary>
        /// Функция изнулл.
        /// </summary>
        /// <param name="context">Контекст.</param>
        /// <returns>Результат.</returns>
        private object Isnull(EvaluationContext context)
        {
            object op2 = context.Data.Pop();
            object op1 = context.Data.Pop();

            return this.Isnull(op1, op2);
        }

        /// <summary>
        /// Функция иснулл.
        /// </summary>
        /// <param name="arg1">Аргумент 1.</param>
        /// <param name="arg2">Аргумент 2.</param>
        /// <returns>Результат.</returns>
        private object Isnull(object arg1, object arg2)
        {
            // A boxed scalar is never empty, so with two scalars the first always wins.
            if (arg1 is ValueType && arg2 is ValueType)
            {
                return arg1;
            }
            else if (arg1 is Matrix<double, DoubleCalculator> && arg2 is Matrix<double, DoubleCalculator>)
            {
                return Matrix<double, DoubleCalculator>.Isnull((Matrix<double, DoubleCalculator>)arg1, (Matrix<double, DoubleCalculator>)arg2);
            }
            else if (arg2 is ValueType)
            {
                return Matrix<double, DoubleCalculator>.Isnull((Matrix<double, DoubleCalculator>)arg1, arg2 is double ? (double)arg2 : (int)arg2);
            }
            else
            {
                return Matrix<double, DoubleCalculator>.Isnull(arg1 is double ? (double)arg1 : (int)arg1, (Matrix<double, DoubleCalculator>)arg2);
            }
        }

        /// <summary>
        /// Функция коалесce.
        /// </summary>
        /// <param name="context">Контекст.</param>
        /// <returns>Результат.</returns>
        private object Coalesce(EvaluationContext context)
        {
            // Data holds the arguments with the last on top. Moving them into this stack reverses
            // them, so the first argument ends on top.
            Stack<object> coalesce = new Stack<object>();
            for (int i = this.Arguments.ChildNodes.Count - 1; i >= 0; --i)
            {
                coalesce.Push(context.Data.Pop());
            }

            // Folds left to right. For coalesce(a, b, c), Isnull(a, b) is pushed back and then
            // combined with c, so the first non-empty value is kept at each position.
            while (coalesce.Count > 1)
            {
                coalesce.Push(this.Isnull(coalesce.Pop(), coalesce.Pop()));
            }

            return coalesce.Peek();
        }

        /// <summary>
        /// Функция cо одним параметром.
        /// </summary>
        /// <param name="context">Контекст.</param>
        /// <returns>Результат.</returns>
        private object FuncOneParam(EvaluationContext context)
        {
            // The delegate is picked by name: abs maps to Abs and any other name to Floor.
            Matrix<double, DoubleCalculator>.UnaryFunction func = this.Name == "abs" ? new Matrix<double, DoubleCalculator>.UnaryFunction(Matrix<double, DoubleCalculator>.Abs) : new Matrix<double, DoubleCalculator>.UnaryFunction(Matrix<double, DoubleCalculator>.Floor);
            object arg1 = context.Data.Pop();
            if (arg1 is Matrix<double, DoubleCalculator>)
            {
                return func((Matrix<double, DoubleCalculator>)arg1);
            }
            else if (arg1 is double)
            {
                return this.Name == "abs" ? Math.Abs((double)arg1) : Math.Floor((double)arg1);
            }
            else
            {
                // An int is already whole, so floor returns it unchanged.
                return this.Name == "abs" ? Math.Abs((int)arg1) : arg1;
            }
        }

        /// <summary>
        /// Функция GetCellValues.
        /// </summary>
        /// <param name="context">Контекст.</param>
        /// <returns>Результат.</returns>
        private object GetCellValues(EvaluationContext context)
        {
            IRuntimeData exec = context.Runtime as IRuntimeData;
            // The arguments node itself must be a CoordinateNode; any other kind leads to the
            // exception at the end.
            CoordinateNode coordinates = this.ChildNodes[0] as CoordinateNode;
            if (coordinates != null)
            {
                List<ValueList> measures = new List<ValueList>();
                // Only specifics that are present were evaluated and pushed, so null entries are
                // skipped without popping.
                foreach (AstNode node in coordinates.Specifics)
                {
                    if (node != null)
                    {
                        object value = context.Data.Pop();
                        // Values come off in reverse, and inserting at index 0 restores source
                        // order. Anything that is not a ValueList becomes the "*" list meaning all
                        // values.
                        measures.Insert(0, value is ValueList ? (ValueList)value : AllValues);
                    }
                }

                // Below the measures lie, from top down, the column, the row and the table number.
                // The column and row fall back to all values just as the measures do.
                object tmp = context.Data.Pop();
                ValueList pcolumn = tmp is ValueList ? (ValueList)tmp : AllValues;
                tmp = context.Data.Pop();
                ValueList prow = tmp is ValueList ? (ValueList)tmp : AllValues;
                int table = (int)context.Data.Pop();

                if (context.Runtime.Language.Grammar is Grammars.Control && exec.ExternalRuntime != null)
                {
                    RawMatrix<double> mtx;
                    // A one-character name ("{") reads current values with the cross-period flag.
                    // The two-character form ("{{") reads previous values.
                    if (this.Name.Length == 1)
                    {
                        mtx = exec.ExternalRuntime.GetCurrentValues(table, prow, pcolumn, measures, exec.ConditionalRows, exec.IsCrossPeriod);
                    }
                    else
                    {
                        mtx = exec.ExternalRuntime.GetPreviousValues(table, prow, pcolumn, measures, exec.ConditionalRows);
                    }

                    // When a gather source is set it receives every matrix read, flagged true for
                    // current values and false for previous.
                    if (exec.GatherSource != null)
                    {
                        exec.GatherSource.PutValues(table, mtx, this.Name.Length == 1);
                    }

                    // The raw matrix is wrapped as the single member of a new Matrix so that the
                    // matrix operations above can use it.
                    return new Matrix<double, DoubleCalculator> { Matrixes = { mtx } };
                }
                else
                {
                    throw new InvalidOperationException("Не установлен внешний интерфейс для получения значений");
                }
            }
            else
            {
                throw new InvalidOperationException("В функцию получения значения ячейки передан некорретный параметр");
            }
        }
    }
}
