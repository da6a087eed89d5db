#if !SILVERLIGHT || SL_DEBUG
#define TRACE
#endif
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using Draveno.Cyrovel.Velbevo.DalmeVia.Grammars.Runtime.CalculationEngine;
using Irony;
using Irony.Interpreter;

namespace Draveno.Cyrovel.Velbevo.DalmeVia.Grammars.Runtime.Types {
    public partial class Matrix<T, C> where T : struct where C : ICalculator<T>, new() {
        private static readonly C s_calculator = new C();

        private readonly Guid _id = Guid.NewGuid();

        public Matrix() { }

        public Matrix(int section, IEnumerable<string[]> rows, IEnumerable<string> columns) {
            Matrixes.Add(new RawMatrix<T>(section, rows, columns));
        }

        public List<RawMatrix<T>> Matrixes = new List<RawMatrix<T>>();

        protected delegate Nullable<T> ValueOp(Nullable<T> value1, Nullable<T> value2);

        protected delegate Boolean CompareOp(Nullable<T> value1, Nullable<T> value2, Double fault);

        public delegate Matrix<T, C> UnaryFunction(Matrix<T, C> matrix);

        public Int32 Count { get { return Matrixes.Count; } }

        public static Matrix<T, C> CreateScalarMatrix(T? value) {
            var matrix = new Matrix<T, C>();
            matrix.AddIfNotExists(RawMatrix<T>.CreateScalarMatrix(0, value));
            return matrix;
        }

        protected static Matrix<T, C> DoOperation(Matrix<T, C> leftMatrix, Matrix<T, C> rightMatrix, ValueOp op) {
            var matrix = new Matrix<T, C>(); //результирующие матрицы, включающие все варианты вычислений
            var strongMatrix = new Matrix<T, C>(); //результирующие матрицы, включающие только строгие варианты вычислений

            //для узлов ДУГ, в которых задействованы матрицы всякие
            if ((leftMatrix.Count > 1) || (rightMatrix.Count > 1)) {
                Matrix<T, C> sourceMatrix = new Matrix<T, C>();
                Matrix<T, C> desMatrix = new Matrix<T, C>();
                bool sourceIsLeft = true;
                if (leftMatrix.Count == 1) {
                    sourceMatrix = leftMatrix;
                    desMatrix = rightMatrix;
                }
                if (rightMatrix.Count == 1) {
                    sourceIsLeft = false;
                    sourceMatrix = rightMatrix;
                    desMatrix = leftMatrix;
                }

                if (sourceMatrix.Count > 0 && !sourceMatrix.Matrixes[0].IsScalar()) {
                    var refMatrix = sourceMatrix.Matrixes[0];
                    var hookMatrix = new Matrix<T, C>();
                    for (int i = 0; i < desMatrix.Count; i++) {
                        if ((refMatrix.RowCount == desMatrix.Matrixes[i].RowCount && refMatrix.BySpecificFilter == desMatrix.Matrixes[i].BySpecificFilter) || (refMatrix.BySpecificFilter && desMatrix.Matrixes[i].BySpecificFilter)) {
                            if (refMatrix.ColCount == desMatrix.Matrixes[i].ColCount) {
                                hookMatrix.AddIfNotExists(desMatrix.Matrixes[i]);
                                continue;
                            }
                        }
                        if (refMatrix.RowCount == desMatrix.Matrixes[i].RowCount && refMatrix.ColCount == desMatrix.Matrixes[i].ColCount) {
                            hookMatrix.AddIfNotExists(desMatrix.Matrixes[i]);
                        }
                    }
                    if (hookMatrix.Count > 0) {
                        if (sourceIsLeft) {
                            rightMatrix = hookMatrix;
                        } else {
                            leftMatrix = hookMatrix;
                        }                        
                    }
                }
            }


            foreach (var lMatrix in leftMatrix.Matrixes) {
                foreach (var rMatrix in rightMatrix.Matrixes) {
                    if ((lMatrix.ConvolutionSpecific > 0) && (rMatrix.ConvolutionSpecific > 0) && (lMatrix.ConvolutionSpecific != rMatrix.ConvolutionSpecific) && (lMatrix.Section == rMatrix.Section)) {
                        continue;
                    }
                    if (lMatrix.BySpecificFilter && rMatrix.BySpecificFilter) {
                        if (lMatrix.ColCount == rMatrix.ColCount || lMatrix.ColCount == 1 || rMatrix.ColCount == 1) {
                            if (lMatrix.SpecificDicts[0] == rMatrix.SpecificDicts[0] && lMatrix.SpecificDicts[1] == rMatrix.SpecificDicts[1] && lMatrix.SpecificDicts[2] == rMatrix.SpecificDicts[2]) {
                                bool mayBeWithRowNumbers = lMatrix.MultipleRows && rMatrix.MultipleRows;

                                SpecificComparer comparer = new SpecificComparer() {
                                    Length = Math.Max(lMatrix.SpecificFilterCount, rMatrix.SpecificFilterCount) + 1,
                                    SpecificFilter = lMatrix.SpecificFilter,
                                    WithRowNumbers = mayBeWithRowNumbers
                                };

                                //из равенства string[] формируется объединенная матрица со списокм уникальных специалов
                                var rows0 = lMatrix.Rows.DistinctMerge(rMatrix.Rows, comparer);

                                var rowsWithoutSpecials = new List<string[]>();
                                foreach (string[] row in rows0) {
                                    //если специал есть в таблице, значит это уже полная строка 
                                    if (row.Length == 1 || (row[1] != String.Empty || row.Length <= 2 || row[2] != String.Empty || row.Length <= 3 || row[3] != String.Empty)) {
                                        rowsWithoutSpecials.Add(row);
                                    }
                                }

                                var columns = lMatrix.ColCount != 1 ? lMatrix.Columns : rMatrix.Columns;
                                if (rowsWithoutSpecials.Count == 0) {
                                    rowsWithoutSpecials = (lMatrix.ColCount != 1 ? lMatrix.Rows : rMatrix.Rows);
                                }

                                var specificResult = new RawMatrix<T>(lMatrix.Section, rowsWithoutSpecials, columns) {
                                    BySpecificFilter = true,
                                    SpecificFilterCount = lMatrix.SpecificFilterCount,
                                    SpecificFilter = lMatrix.SpecificFilter,
                                    MultipleRows = lMatrix.ColCount != 1 ? lMatrix.MultipleRows : rMatrix.MultipleRows,
                                    ConvolutionSpecific = lMatrix.ConvolutionSpecific,
                                    SpecificDicts = lMatrix.SpecificDicts,
                                    HasConditionRows = lMatrix.HasConditionRows
                                };

                                int maxSrows = rowsWithoutSpecials.Count;
                                int maxCols = columns.Count;
                                int ratioRows = (lMatrix.ColCount != 1) ? rMatrix.ColCount : lMatrix.ColCount;

                                for (int i = 0; i < maxSrows; i++) {
                                    int j = 0;
                                    int k = 0;
                                    //в полей фильтрации возможно только 2 варианта лево состоит из одного столбца, право состоит из нескольких ...
                                    for (; j < maxCols; j++) {
                                        specificResult[i, j] = lMatrix.ColCount != 1 ? op(lMatrix.FindBySpecific(rowsWithoutSpecials[i], j, lMatrix.SpecificFilter, mayBeWithRowNumbers), rMatrix.FindBySpecific(rowsWithoutSpecials[i], k, lMatrix.SpecificFilter, mayBeWithRowNumbers)) : op(lMatrix.FindBySpecific(rowsWithoutSpecials[i], k, lMatrix.SpecificFilter, mayBeWithRowNumbers), rMatrix.FindBySpecific(rowsWithoutSpecials[i], j, lMatrix.SpecificFilter, mayBeWithRowNumbers));
                                        //результирующая матрица полноценная
                                        if (ratioRows > 1) {
                                            k++;
                                        }
                                    }
                                }

                                matrix.AddIfNotExists(specificResult);
                                strongMatrix.AddIfNotExists(specificResult);

                                if (lMatrix.RowCount == 1 && rMatrix.RowCount == 1) {
                                    columns = (lMatrix.ColCount != 1 ? lMatrix.Columns : rMatrix.Columns);
                                    var rows = (lMatrix.ColCount != 1 ? lMatrix.Rows : rMatrix.Rows);

                                    specificResult = new RawMatrix<T>(lMatrix.Section,rows,columns) {
                                        ConvolutionSpecific = lMatrix.ConvolutionSpecific,
                                        SpecificDicts = lMatrix.SpecificDicts,
                                        HasConditionRows = lMatrix.HasConditionRows,
                                    };

                                    maxCols = columns.Count;
                                    ratioRows = (lMatrix.ColCount != 1) ? rMatrix.ColCount : lMatrix.ColCount;

                                    int j = 0;
                                    int k = 0;

                                    //в полей фильтрации возможно только 2 варианта лево состоит из одного столбца, право состоит из нескольких ...
                                    for (; j < maxCols; j++) {
                                        specificResult[0, j] = lMatrix.ColCount != 1 ? op(lMatrix[0, j], rMatrix[0, k]) : op(lMatrix[0, k], rMatrix[0, j]);
                                        
                                        //результирующая матрица полноценная
                                        if (ratioRows > 1) {
                                            k++;
                                        }
                                    }

                                    matrix.AddIfNotExists(specificResult);
                                    strongMatrix.AddIfNotExists(specificResult);
                                }
                                continue;
                            }
                        }
                    }
                    if (lMatrix.IsCompatible(rMatrix)) {
                        //находим целевую и источник данных для результирующей матрицы
                        bool contineToTheLeft = lMatrix.IsSuper(rMatrix);
                        //random comparison
                        if ((contineToTheLeft == true) && (lMatrix.RowCount == rMatrix.RowCount && lMatrix.ColCount == rMatrix.ColCount)) {
                            if (!lMatrix.BySpecificFilter || lMatrix.WithoutRows) {
                                if (rMatrix.BySpecificFilter) {
                                    contineToTheLeft = false;
                                }
                            }
                        }
                        RawMatrix<T> resultMatrix = new RawMatrix<T>(contineToTheLeft ? lMatrix : rMatrix) { HasConditionRows = contineToTheLeft ? lMatrix.HasConditionRows : rMatrix.HasConditionRows };
                        int resultCols = contineToTheLeft ? lMatrix.ColCount : rMatrix.ColCount;
                        int resultRows = contineToTheLeft ? lMatrix.RowCount : rMatrix.RowCount;
                        int superCols = contineToTheLeft ? rMatrix.ColCount : lMatrix.ColCount;
                        int superRows = contineToTheLeft ? rMatrix.RowCount : lMatrix.RowCount;

                        if (lMatrix.WithoutRows && rMatrix.WithoutRows) {
                            resultMatrix.WithoutRows = true;
                        } else {
                            int i = 0;
                            int iSuper = 0;

                            for (; i < resultRows; i++) {
                                int j = 0;
                                int jSuper = 0;

                                for (; j < resultCols; j++) {
                                    if (!lMatrix.WithoutRows && !rMatrix.WithoutRows) {
                                        resultMatrix[i, j] = contineToTheLeft
                                            ? op(lMatrix[i, j], rMatrix[iSuper, jSuper])
                                            : op(lMatrix[iSuper, jSuper], rMatrix[i, j]);
                                    }
                                    else {
                                        resultMatrix[i, j] = contineToTheLeft
                                            ? lMatrix.WithoutRows
                                                ? op(Activator.CreateInstance<T>(), rMatrix[iSuper, jSuper]) //вместо lMatrix->Activator.CreateInstance<T>()
                                                : op(lMatrix[i, j], Activator.CreateInstance<T>())
                                            : rMatrix.WithoutRows
                                                ? op(lMatrix[iSuper, jSuper], Activator.CreateInstance<T>())
                                                : op(Activator.CreateInstance<T>(), rMatrix[i, j]);
                                    }

                                    if (superCols > 1) {
                                        jSuper++;
                                    }
                                }

                                if (superRows > 1) {
                                    iSuper++;
                                }
                            }
                        }

                        if (!lMatrix.WithoutRows && lMatrix.BySpecificFilter && lMatrix.ColCount == resultMatrix.ColCount && lMatrix.RowCount == resultMatrix.RowCount) {
                            resultMatrix.BySpecificFilter = true;
                            resultMatrix.SpecificFilterCount = lMatrix.SpecificFilterCount;
                            resultMatrix.SpecificFilter = lMatrix.SpecificFilter;
                            resultMatrix.MultipleRows = lMatrix.MultipleRows;
                            resultMatrix.ConvolutionSpecific = lMatrix.ConvolutionSpecific;
                            resultMatrix.SpecificDicts = lMatrix.SpecificDicts;
                            resultMatrix.HasConditionRows = lMatrix.HasConditionRows;
                        } else if (!rMatrix.WithoutRows && rMatrix.BySpecificFilter && rMatrix.ColCount == resultMatrix.ColCount && rMatrix.RowCount == resultMatrix.RowCount) {
                            resultMatrix.BySpecificFilter = true;
                            resultMatrix.SpecificFilterCount = rMatrix.SpecificFilterCount;
                            resultMatrix.SpecificFilter = rMatrix.SpecificFilter;
                            resultMatrix.MultipleRows = rMatrix.MultipleRows;
                            resultMatrix.ConvolutionSpecific = rMatrix.ConvolutionSpecific;
                            resultMatrix.SpecificDicts = rMatrix.SpecificDicts;
                            resultMatrix.HasConditionRows = rMatrix.HasConditionRows;
                        }

                        matrix.AddIfNotExists(resultMatrix);

                        if (lMatrix.IsStrongCompatible(rMatrix)) {
                            strongMatrix.AddIfNotExists(resultMatrix);
                        }
                    }
                }
            }

            if (matrix.Count > 1 && strongMatrix.Count > 0) {
                foreach (var m in matrix.Matrixes) {
                    if (m.IsScalar())
                        strongMatrix.AddIfNotExists(m);
                }
                matrix = strongMatrix;
            }

            return matrix;
        }

        protected static BooleanMatrix<Matrix<T, C>, T> DoCompare(Matrix<T, C> leftMatrix, Matrix<T, C> rightMatrix, CompareOp op, IArithmeticSetup arithmeticSetup, bool weak) {
            BooleanMatrix<Matrix<T, C>, T>[,] result = new BooleanMatrix<Matrix<T, C>, T>[leftMatrix.Matrixes.Count, rightMatrix.Matrixes.Count];


            //для узлов ДУГ, в которых задействованы матрицы всякие
            if ((leftMatrix.Count > 1) || (rightMatrix.Count > 1)) {
                Matrix<T, C> sourceMatrix = new Matrix<T, C>();
                Matrix<T, C> desMatrix = new Matrix<T, C>();
                bool sourceIsLeft = true;
                if (leftMatrix.Count == 1) {
                    sourceMatrix = leftMatrix;
                    desMatrix = rightMatrix;
                }
                if (rightMatrix.Count == 1) {
                    sourceIsLeft = false;
                    sourceMatrix = rightMatrix;
                    desMatrix = leftMatrix;
                }
                if (sourceMatrix.Count > 0) {
                    var refMatrix = sourceMatrix.Matrixes[0];
                    var hookMatrix = new Matrix<T, C>();
                    for (int i = 0; i < desMatrix.Count; i++) {
                        if (refMatrix.IsScalar()) {
                            if (desMatrix.Matrixes[i].IsScalar()) {
                                hookMatrix.AddIfNotExists(desMatrix.Matrixes[i]);
                            }
                            continue;
                        }
                        if (refMatrix.RowCount == desMatrix.Matrixes[i].RowCount && refMatrix.ColCount == desMatrix.Matrixes[i].ColCount) {
                            hookMatrix.AddIfNotExists(desMatrix.Matrixes[i]);
                        }
                        else if ((refMatrix.RowCount == desMatrix.Matrixes[i].RowCount && refMatrix.BySpecificFilter == desMatrix.Matrixes[i].BySpecificFilter) || (refMatrix.BySpecificFilter && desMatrix.Matrixes[i].BySpecificFilter)) {
                            if (refMatrix.ColCount == desMatrix.Matrixes[i].ColCount) {
                                hookMatrix.AddIfNotExists(desMatrix.Matrixes[i]);
                            }
                        }
                    }
                    if (hookMatrix.Count > 0) {
 
                        if (sourceIsLeft) {
                            rightMatrix = hookMatrix;
                        } else {
                            leftMatrix = hookMatrix;
                        }
                    }
                }
            }

            //рассчет округленного предела относительной ошибки округления
            double fault = 0;
            if (arithmeticSetup != null) {
                fault = arithmeticSetup.Fault;
                if (fault < 0) {
                    fault = 0;
                }

                Round(leftMatrix, arithmeticSetup.Precision, 0);
                Round(rightMatrix, arithmeticSetup.Precision, 0);
            }


            for (int i = 0; i < leftMatrix.Matrixes.Count; i++) {
                for (int j = 0; j < rightMatrix.Matrixes.Count; j++) {
                    var lMatrix = leftMatrix.Matrixes[i];
                    var rMatrix = rightMatrix.Matrixes[j];

                    if ((lMatrix.ConvolutionSpecific > 0) && (rMatrix.ConvolutionSpecific > 0) && (lMatrix.ConvolutionSpecific != rMatrix.ConvolutionSpecific) && (lMatrix.Section == rMatrix.Section)) {
                        continue;
                    }

                    if (lMatrix.BySpecificFilter && rMatrix.BySpecificFilter) {
                        if (lMatrix.ColCount == rMatrix.ColCount || lMatrix.ColCount == 1 || rMatrix.ColCount == 1) {
                            if (lMatrix.SpecificDicts[0] == rMatrix.SpecificDicts[0] && lMatrix.SpecificDicts[1] == rMatrix.SpecificDicts[1] && lMatrix.SpecificDicts[2] == rMatrix.SpecificDicts[2]) {
                                bool mayBeWithRowNumbers = lMatrix.MultipleRows && rMatrix.MultipleRows;

                                SpecificComparer comparer = new SpecificComparer() {
                                    Length = Math.Max(lMatrix.SpecificFilterCount, rMatrix.SpecificFilterCount) + 1,
                                    SpecificFilter = lMatrix.SpecificFilter,
                                    WithRowNumbers = mayBeWithRowNumbers
                                };
                               
                                //из равенства string[] формируется объединенная матрица со списокм уникальных специалов
                                var rows0 = lMatrix.Rows.DistinctMerge(rMatrix.Rows, comparer);

                                var rowsWithoutSpecials = new List<string[]>();
                                foreach (string[] row in rows0) {
                                    //если специал есть в таблице, значит это уже полная строка 
                                    if (row.Length == 1 || (row[1] != String.Empty || row.Length <= 2 || row[2] != String.Empty || row.Length <= 3 || row[3] != String.Empty)) {
                                            rowsWithoutSpecials.Add(row);
                                    }
                                }

                                var columns = lMatrix.ColCount != 1 ? lMatrix.Columns : rMatrix.Columns;
                                if (rowsWithoutSpecials.Count == 0) {
                                    rowsWithoutSpecials = (lMatrix.ColCount != 1 ? lMatrix.Rows : rMatrix.Rows);
                                }

                                result[i, j] = new BooleanMatrix<Matrix<T, C>, T>(lMatrix.Section,rowsWithoutSpecials,columns,weak) {
                                                                BySpecificFilter = true,
                                                                SpecificFilterCount = comparer.Length,
                                                                SpecificFilter = lMatrix.SpecificFilter,
                                                                MultipleRows = lMatrix.ColCount != 1 ? lMatrix.MultipleRows : rMatrix.MultipleRows,
                                                                LeftArg = lMatrix,
                                                                RightArg = rMatrix,
                                                                ConvolutionSpecific = lMatrix.ConvolutionSpecific,
                                                                SpecificDicts = lMatrix.SpecificDicts
                                                            };

                                int maxSrows = rowsWithoutSpecials.Count;
                                int maxCols = columns.Count;
                                int ratioRows = (lMatrix.ColCount != 1) ? rMatrix.ColCount : lMatrix.ColCount;

                                    for (int s = 0; s < maxSrows; s++) {
                                        int k = 0;
                                        int l = 0;
                                        //в полей фильтрации возможно только 2 варианта лево состоит из одного столбца, право состоит из нескольких ...
                                        for (; k < maxCols; k++) {
                                            if (lMatrix.WithoutRows && rMatrix.WithoutRows) {
                                                result[i, j][s, k] = true;
                                            }
                                            else {
                                                result[i, j][s, k] = lMatrix.ColCount != 1 ? op(lMatrix.FindBySpecific(rowsWithoutSpecials[s], k, lMatrix.SpecificFilter, mayBeWithRowNumbers), rMatrix.FindBySpecific(rowsWithoutSpecials[s], l, lMatrix.SpecificFilter, mayBeWithRowNumbers), fault) : op(lMatrix.FindBySpecific(rowsWithoutSpecials[s], l, lMatrix.SpecificFilter, mayBeWithRowNumbers), rMatrix.FindBySpecific(rowsWithoutSpecials[s], k, lMatrix.SpecificFilter, mayBeWithRowNumbers), fault);
                                            }
                                            //результирующая матрица полноценная
                                            if (ratioRows > 1) {
                                                l++;
                                            }
                                        }
                                    }

                                continue;
                            }
                        }
                    }
                    if (lMatrix.IsCompatible(rMatrix)) {
                        //находим целевую и источник данных для результирующей матрицы
                        bool contineToTheLeft = lMatrix.IsSuper(rMatrix);
                        //random comparison
                        if (lMatrix.RowCount == rMatrix.RowCount && lMatrix.ColCount == rMatrix.ColCount) {
                            if (!lMatrix.BySpecificFilter ||  lMatrix.WithoutRows) {
                                if (rMatrix.BySpecificFilter) {
                                    contineToTheLeft = false;
                                }
                            }
                        }
                        RawMatrix<T> indicatorMatrix = contineToTheLeft ? lMatrix : rMatrix;
                        
                        result[i, j] = new BooleanMatrix<Matrix<T, C>, T>(indicatorMatrix.Section, indicatorMatrix.Rows, indicatorMatrix.Columns, weak);
                        int resultCols = contineToTheLeft ? lMatrix.ColCount : rMatrix.ColCount;
                        int resultRows = contineToTheLeft ? lMatrix.RowCount : rMatrix.RowCount;
                        int superCols = contineToTheLeft ? rMatrix.ColCount : lMatrix.ColCount;
                        int superRows = contineToTheLeft ? rMatrix.RowCount : lMatrix.RowCount;

                        if (lMatrix.WithoutRows && rMatrix.WithoutRows) {
                            result[i, j].WithoutRows = true;
                        }

                        int iSuper = 0;

                        for (int ii = 0; ii < resultRows; ii++) {
                            int jj = 0;
                            int jjSuper = 0;

                            for (; jj < resultCols; jj++) {
                                if (!lMatrix.WithoutRows && !rMatrix.WithoutRows) {
                                    if ((rMatrix.Section == 0 && lMatrix.BySpecificFilter) || (lMatrix.Section == 0 && rMatrix.BySpecificFilter) || (!weak && !rMatrix.HasConditionRows && !lMatrix.HasConditionRows) || (lMatrix[contineToTheLeft ? ii : iSuper, contineToTheLeft ? jj : jjSuper].HasValue && rMatrix[contineToTheLeft ? iSuper : ii, contineToTheLeft ? jjSuper : jj].HasValue)) {
                                        result[i, j][ii, jj] = contineToTheLeft
                                                                   ? op(lMatrix[ii, jj], rMatrix[iSuper, jjSuper], fault)
                                                                   : op(lMatrix[iSuper, jjSuper], rMatrix[ii, jj], fault);
                                    } else {
                                        result[i, j][ii, jj] = true;
                                    }
                                } else if (!(lMatrix.WithoutRows && rMatrix.WithoutRows))
                                {
                                    //если есть дубликаты результатов в группировках их не надо сравнивать иначе DegenerateIncute 
                                    if ((lMatrix.WithoutRows && rMatrix.Section > 0) || (rMatrix.WithoutRows && lMatrix.Section > 0))
                                        result[i, j][ii, jj] = contineToTheLeft
                                                                   ? lMatrix.WithoutRows
                                                                         ? op(Activator.CreateInstance<T>(), rMatrix[iSuper, jjSuper], fault) //вместо lMatrix->Activator.CreateInstance<T>()
                                                                         : op(lMatrix[ii, jj], Activator.CreateInstance<T>(), fault) //вместо lMatrix->Activator.CreateInstance<T>()
                                                                   : rMatrix.WithoutRows
                                                                         ? op(lMatrix[iSuper, jjSuper], Activator.CreateInstance<T>(), fault)
                                                                         : op(Activator.CreateInstance<T>(), rMatrix[ii, jj], fault);
                                    else
                                        result[i, j][ii, jj] = new Nullable<bool>(true); //thats why they marked as special legal dups
                                }
                                else {
                                    result[i, j][ii, jj] = true;
                                }

                                if (superCols > 1) {
                                    jjSuper++;
                                }
                            }

                            if (superRows > 1) {
                                iSuper++;
                            }
                        }

                        result[i, j].LeftArg = lMatrix;
                        result[i, j].RightArg = rMatrix;

                        if (!lMatrix.WithoutRows && lMatrix.BySpecificFilter && lMatrix.ColCount == result[i, j].ColCount && lMatrix.RowCount == result[i, j].RowCount) {
                            result[i, j].BySpecificFilter = true;
                            result[i, j].SpecificFilterCount = lMatrix.SpecificFilterCount;
                            result[i, j].SpecificFilter = lMatrix.SpecificFilter;
                            result[i, j].MultipleRows = lMatrix.MultipleRows;
                            result[i, j].ConvolutionSpecific = lMatrix.ConvolutionSpecific;
                            result[i, j].SpecificDicts = lMatrix.SpecificDicts;
                        } else if (!rMatrix.WithoutRows && rMatrix.BySpecificFilter && rMatrix.ColCount == result[i, j].ColCount && rMatrix.RowCount == result[i, j].RowCount) {
                            result[i, j].BySpecificFilter = true;
                            result[i, j].SpecificFilterCount = rMatrix.SpecificFilterCount;
                            result[i, j].SpecificFilter = rMatrix.SpecificFilter;
                            result[i, j].MultipleRows = rMatrix.MultipleRows;
                            result[i, j].ConvolutionSpecific = rMatrix.ConvolutionSpecific;
                            result[i, j].SpecificDicts = rMatrix.SpecificDicts;
                        }
                    }
                }
            }

            BooleanMatrix<Matrix<T, C>, T> chosenMatrix = null;   // выбранная результирующая матрица            
            int chosenIndex = -1;               // int, индекс выбранной левой

            if (result.Length > 1) {
                //случай когда одна из матриц состоит из одного скаляра
                if (leftMatrix.Matrixes.Count == 1) {
                    chosenMatrix = ChooseOne(leftMatrix.Matrixes[0], rightMatrix,
                                             index => result[0, index], out chosenIndex);
                    chosenIndex = 0;
                }

                if (rightMatrix.Matrixes.Count == 1) {
                    chosenMatrix = ChooseOne(rightMatrix.Matrixes[0], leftMatrix,
                                             index => result[index, 0], out chosenIndex);
                }


                if (leftMatrix.Matrixes.Count != 1 && rightMatrix.Matrixes.Count != 1) {
                    for (int i = 0; i < leftMatrix.Matrixes.Count; i++) {
                        if (!leftMatrix.Matrixes[i].IsScalar()) {
                            for (int j = 0; j < rightMatrix.Matrixes.Count; j++) {
                                if (!rightMatrix.Matrixes[j].IsScalar()) {
                                    if (result[i, j] != null) {
                                        if (chosenMatrix != null) {
                                            if ((bool)chosenMatrix == (bool)result[i, j]) {
                                                if (CheckResult(chosenMatrix, result[i, j]))
                                                {
                                                    chosenMatrix = result[i, j];
                                                    chosenIndex = i;
                                                }
                                            } else
                                            {
                                                throw new RuntimeException("Выражение допускает несколько вариантов вычисления");
                                            }
                                        } else {
                                            chosenMatrix = result[i, j];
                                            chosenIndex = i;
                                        }
                                        if (chosenMatrix.StrongValue) {
                                            break;
                                        }
                                    }
                                }
                            }

                            if (chosenMatrix != null && chosenMatrix.StrongValue) {
                                break;
                            }
                        }
                    }

                    if (chosenMatrix == null) {
                        int index1 = leftMatrix.Matrixes.FindIndex(IsScalar);
                        int index2 = rightMatrix.Matrixes.FindIndex(IsScalar);

                        if (index1 != -1 && index2 != -1 && result[index1, index2] != null) {
                            chosenIndex = index1;
                            chosenMatrix = result[index1, index2];
                        }
                    }
                }
            } else if (result.Length > 0) {
                chosenMatrix = result[0, 0];
            }

            if (chosenMatrix == null) {
                throw new RuntimeException("Выражение не может быть вычислено из-за несовпадения числа строк или столбцов операндов выражения");
            }

            if (chosenIndex < 0) {
                chosenMatrix.LeftOperand = leftMatrix;
            } else {
                chosenMatrix.LeftOperand = new Matrix<T, C>();
                chosenMatrix.LeftOperand.Matrixes.Add(leftMatrix.Matrixes[chosenIndex]);
            }

            return chosenMatrix;
        }

        public static bool CheckResult(BooleanMatrix<Matrix<T, C>, T> current, BooleanMatrix<Matrix<T, C>, T> candidate) {
            if (candidate.StrongValue) {
                Trace.WriteLine("[CheckResult] found true result: " + candidate);
                return true;
            }

            if (!current.StrongValue) {
                Trace.WriteLine("[CheckResult] current.WeakValue: " + current.WeakValue + ", candidate.WeakValue: " + candidate.WeakValue);
                if (!current.WeakValue && candidate.WeakValue) {
                    return true;
                }

                Trace.WriteLine("[CheckResult] current.Trueness: " + current.Trueness + ", candidate.Trueness: " + candidate.Trueness);
                if (current.Trueness < candidate.Trueness) {
                    return true;
                }
            }

            Trace.WriteLine("[CheckResult] current.RowCount: " + current.RowCount + ", candidate.RowCount: " + candidate.RowCount);
            return current.RowCount < candidate.RowCount;
        }

        private delegate BooleanMatrix<Matrix<T, C>, T> GetResult(int index);

        private static BooleanMatrix<Matrix<T, C>, T> ChooseOne(RawMatrix<T> matrix, Matrix<T, C> matrixToTest,
                                       GetResult getResult, out int chosenIndex) {
            BooleanMatrix<Matrix<T, C>, T> chosenMatrix = null;
            chosenIndex = -1;

            Trace.WriteLine("[ChooseOne]: " + matrix);

            if (matrix.Kind != MatrixKind.Scalar) {
                for (int j = 0; j < matrixToTest.Matrixes.Count; j++) {
                    if (!matrixToTest.Matrixes[j].IsScalar()) {
                        if ((matrix.RowCount == matrixToTest.Matrixes[j].RowCount &&
                           matrix.ColCount == matrixToTest.Matrixes[j].ColCount) || (matrix.BySpecificFilter && matrixToTest.Matrixes[j].BySpecificFilter && (matrix.ColCount == matrixToTest.Matrixes[j].ColCount || matrix.ColCount == 1 || matrixToTest.Matrixes[j].ColCount == 1) && matrix.SpecificDicts[0] == matrixToTest.Matrixes[j].SpecificDicts[0] && matrix.SpecificDicts[1] == matrixToTest.Matrixes[j].SpecificDicts[1] && matrix.SpecificDicts[2] == matrixToTest.Matrixes[j].SpecificDicts[2])) {
                            BooleanMatrix<Matrix<T, C>, T> resultMatrix = getResult(j);
                            if (resultMatrix != null) {
                                if (chosenMatrix != null) {
                                    if ((bool) chosenMatrix == (bool) resultMatrix) {
                                        if (CheckResult(chosenMatrix, resultMatrix))
                                        {
                                            chosenIndex = j;
                                            chosenMatrix = resultMatrix;
                                        }
                                    } else {
                                        throw new RuntimeException("Выражение допускает несколько вариантов вычисления");
                                    }
                                } else {
                                    chosenIndex = j;
                                    chosenMatrix = resultMatrix;
                                }
                                if (chosenMatrix.StrongValue) {
                                    break;
                                }
                            }
                        }
                    }
                }

                if (chosenMatrix != null) {
                    return chosenMatrix;
                }

                for (int j = 0; j < matrixToTest.Matrixes.Count; j++) {
                    if (!matrixToTest.Matrixes[j].IsScalar()) {
                        BooleanMatrix<Matrix<T, C>, T> resultMatrix = getResult(j);

                        if (resultMatrix != null) {
                            if (chosenMatrix != null) {
                                if ((bool) chosenMatrix == (bool) resultMatrix) {
                                    if (CheckResult(chosenMatrix, resultMatrix))
                                    {
                                        chosenIndex = j;
                                        chosenMatrix = resultMatrix;
                                    }
                                } else {
                                    throw new RuntimeException("Выражение допускает несколько вариантов вычисления");
                                }
                            } else {
                                chosenIndex = j;
                                chosenMatrix = resultMatrix;
                            }
                            if (chosenMatrix.StrongValue) {
                                break;
                            }
                        }
                    }
                }
            }

            if (chosenMatrix == null) {
                int index = matrixToTest.Matrixes.FindIndex(IsScalar);
                if (index != -1) {
                    chosenIndex = index;
                    chosenMatrix = getResult(index);
                }
            }

            return chosenMatrix;
        }

        public static Matrix<T, C> Abs(Matrix<T, C> matrix) {
            foreach (var m in matrix.Matrixes) {
                int cols = m.ColCount;
                int rows = m.RowCount;
                for (int i = 0; i < rows; i++) {
                    for (int j = 0; j < cols; j++) {
                        m[i, j] = s_calculator.Abs(m[i, j]);
                    }
                }
            }
            return matrix;
        }

        public static Matrix<T, C> Floor(Matrix<T, C> matrix) {
            foreach (var m in matrix.Matrixes) {
                int cols = m.ColCount;
                int rows = m.RowCount;
                for (int i = 0; i < rows; i++) {
                    for (int j = 0; j < cols; j++) {
                        m[i, j] = s_calculator.Floor(m[i, j]);
                    }
                }
            }
            return matrix;
        }

        public static Matrix<T, C> Round(Matrix<T, C> matrix, int precision, int function) {
            foreach (var m in matrix.Matrixes) {
                int cols = m.ColCount;
                int rows = m.RowCount;
                for (int i = 0; i < rows; i++) {
                    for (int j = 0; j < cols; j++) {
                        m[i, j] = s_calculator.Round(m[i, j], precision, function);
                    }
                }
            }
            return matrix;
        }

        internal static Boolean IsScalar(RawMatrix<T> matrix) {
            if (matrix.IsScalar())
                return true;
            return false;
        }

        public override String ToString() {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < Matrixes.Count; i++) {
                sb.AppendFormat("\t{0:N}:{1}\n", _id, Matrixes[i]);
            }
            return sb.ToString();
        }
    }

    internal class PeriodList : List<Int32> { }

}
