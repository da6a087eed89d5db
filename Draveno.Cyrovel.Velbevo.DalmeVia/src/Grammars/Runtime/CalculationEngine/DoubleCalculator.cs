namespace Draveno.Cyrovel.Velbevo.DalmeVia.Grammars.Runtime.CalculationEngine
{
    using System;

    /// <summary>
    /// Калькулятор для значений типа double.
    /// </summary>
    public struct DoubleCalculator : ICalculator<double>
    {
        /// <summary>
        /// Пустое значение.
        /// </summary>
        private static readonly double? NullValue = null;

        /// <summary>
        /// Сложить.
        /// </summary>
        /// <param name="a"> Первый операнд. </param>
        /// <param name="b"> Второй операнд. </param>
        /// <returns> Сумма. </returns>
        public double? Add(double? a, double? b)
        {
            // Only two empty operands give empty; otherwise an empty operand counts as 0, so 5 +
            // empty is 5.
            if (a == null && b == null)
            {
                return NullValue;
            }

            return a.GetValueOrDefault() + b.GetValueOrDefault();
        }

        /// <summary>
        /// Вычесть.
        /// </summary>
        /// <param name="a"> Первый операнд. </param>
        /// <param name="b"> Второй операнд. </param>
        /// <returns> Разность. </returns>
        public double? Sub(double? a, double? b)
        {
            if (a == null && b == null)
            {
                return NullValue;
            }

            return a.GetValueOrDefault() - b.GetValueOrDefault();
        }

        /// <summary>
        /// Умножить.
        /// </summary>
        /// <param name="a"> Первый операнд. </param>
        /// <param name="b"> Второй операнд. </param>
        /// <returns> Произведение. </returns>
        public double? Mul(double? a, double? b)
        {
            // Unlike add and subtract, one empty operand makes the whole product empty.
            if (a == null || b == null)
            {
                return NullValue;
            }

            return a.GetValueOrDefault() * b.GetValueOrDefault();
        }

        /// <summary>
        /// Разделить.
        /// </summary>
        /// <param name="a"> Первый операнд. </param>
        /// <param name="b"> Второй операнд. </param>
        /// <returns> Частное. </returns>
        public double? Div(double? a, double? b)
        {
            if (a == null && b == null)
            {
                return NullValue;
            }

            // Dividing by zero or an empty value gives infinity or NaN, and either is returned as
            // empty: 5 / 0 and 0 / 0 both become empty.
            double r = a.GetValueOrDefault() / b.GetValueOrDefault();
            if (double.IsNaN(r) || double.IsInfinity(r))
            {
                return NullValue;
            }

            return r;
        }

        /// <summary>
        /// Логический оператор "меньше".
        /// </summary>
        /// <param name="a"> Первый операнд. </param>
        /// <param name="b"> Второй операнд. </param>
        /// <param name="fault"> Вероятная погрешность сравнения. </param>
        /// <returns> Истина, если первый операнд меньше второго. </returns>
        public bool LT(double? a, double? b, double fault)
        {
            // Two empty values are equal, so strict comparisons give false; otherwise an empty
            // value counts as 0.
            if (a == null && b == null)
            {
                return false;
            }

            return Less(a.GetValueOrDefault(), b.GetValueOrDefault(), fault, false);
        }

        /// <summary>
        /// Логический оператор "больше".
        /// </summary>
        /// <param name="a"> Первый операнд. </param>
        /// <param name="b"> Второй операнд. </param>
        /// <param name="fault"> Вероятная погрешность сравнения. </param>
        /// <returns> Истина, если первый операнд больше второго. </returns>
        public bool GT(double? a, double? b, double fault)
        {
            if (a == null && b == null)
            {
                return false;
            }

            return Greater(a.GetValueOrDefault(), b.GetValueOrDefault(), fault, false);
        }

        /// <summary>
        /// Логический оператор "меньше или равно".
        /// </summary>
        /// <param name="a"> Первый операнд. </param>
        /// <param name="b"> Второй операнд. </param>
        /// <param name="fault"> Вероятная погрешность сравнения. </param>
        /// <returns> Истина, если первый операнд меньше или равен второму. </returns>
        public bool LTE(double? a, double? b, double fault)
        {
            // Two empty values count as equal, so the non-strict comparisons give true.
            if (a == null && b == null)
            {
                return true;
            }

            return Less(a.GetValueOrDefault(), b.GetValueOrDefault(), fault, true);
        }

        /// <summary>
        /// Логический оператор "больше или равно".
        /// </summary>
        /// <param name="a"> Первый операнд. </param>
        /// <param name="b"> Второй операнд. </param>
        /// <param name="fault"> Вероятная погрешность сравнения. </param>
        /// <returns> Истина, если первый операнд больше или равен второму. </returns>
        public bool GTE(double? a, double? b, double fault)
        {
            if (a == null && b == null)
            {
                return true;
            }

            return Greater(a.GetValueOrDefault(), b.GetValueOrDefault(), fault, true);
        }

        /// <summary>
        /// Логический оператор "равно".
        /// </summary>
        /// <param name="a"> Первый операнд. </param>
        /// <param name="b"> Второй операнд. </param>
        /// <param name="fault"> Вероятная погрешность сравнения. </param>
        /// <returns> Истина, если операнды равны. </returns>
        public bool EQ(double? a, double? b, double fault)
        {
            if (a == null && b == null)
            {
                return true;
            }

            // Equality holds within the tolerance, bound included: with fault 0.01, 1.00 equals
            // 1.01.
            return Math.Abs(a.GetValueOrDefault() - b.GetValueOrDefault()) <= fault;
        }

        /// <summary>
        /// Логический оператор "не равно".
        /// </summary>
        /// <param name="a"> Первый операнд. </param>
        /// <param name="b"> Второй операнд. </param>
        /// <param name="fault"> Вероятная погрешность сравнения. </param>
        /// <returns> Истина, если операнды не равны. </returns>
        public bool NE(double? a, double? b, double fault)
        {
            // Two empty operands give true here, and EQ also gives true for them.
            if (a == null && b == null)
            {
                return true;
            }

            // When both sides are 0 or empty the result is never true, so empty versus 0 is not
            // unequal.
            return (a.GetValueOrDefault() != 0 || b.GetValueOrDefault() != 0) && Math.Abs(a.GetValueOrDefault() - b.GetValueOrDefault()) > fault;
        }

        /// <summary>
        /// Abs.
        /// </summary>
        /// <param name="a"> операнд. </param>
        /// <returns> Результат. </returns>
        public double? Abs(double? a)
        {
            if (a == null)
            {
                return a;
            }

            return Math.Abs(a.Value);
        }

        /// <summary>
        /// Floor.
        /// </summary>
        /// <param name="a"> операнд. </param>
        /// <returns> Результат. </returns>
        public double? Floor(double? a)
        {
            if (a == null)
            {
                return a;
            }

            return Math.Floor(a.Value);
        }

        /// <summary>
        /// Округление.
        /// </summary>
        /// <param name="a"> Аргумент. </param>
        /// <param name="precision"> Точность. </param>
        /// <param name="function"> Функция. </param>
        /// <returns> Результат. </returns>
        public double? Round(double? a, int precision, int function)
        {
            if (a == null)
            {
                return a;
            }

            return Utils.Round(a.Value, precision, function);
        }

        /// <summary>
        /// Функция нуллиф.
        /// </summary>
        /// <param name="a">Операнд 1.</param>
        /// <param name="b">Операнд 2.</param>
        /// <returns>Результат.</returns>
        public double? Nullif(double? a, double? b)
        {
            // Empty counts as 0 when comparing, so nullif(empty, 0) is empty and nullif(0, empty)
            // is empty too.
            return a.GetValueOrDefault() != b.GetValueOrDefault() ? a : NullValue;
        }

        /// <summary>
        /// Функция изнулл.
        /// </summary>
        /// <param name="a">Операнд 1.</param>
        /// <param name="b">Операнд 2.</param>
        /// <returns>Результат.</returns>
        public double? Isnull(double? a, double? b)
        {
            // Returns b, which may itself be empty, only when a is empty.
            return a != null ? a : b;
        }

        /// <summary>
        /// Сравнивает операнды.
        /// </summary>
        /// <param name="left">Операнд 1.</param>
        /// <param name="right">Операнд 2.</param>
        /// <param name="epsilon">Погрешность.</param>
        /// <param name="orequal">Вернуть при равенстве.</param>
        /// <returns>Операнд 1 меньше операнда 2.</returns>
        private static bool Less(double left, double right, double epsilon, bool orequal)
        {
            // A difference within epsilon counts as equality and returns orequal, so with epsilon
            // 0.5, 1.0 is not less than 1.4.
            if (Math.Abs(left - right) <= epsilon)
            {
                return orequal;
            }

            return left < right;
        }

        /// <summary>
        /// Проверяет больше ли операнд 1.
        /// </summary>
        /// <param name="left">Операнд 1.</param>
        /// <param name="right">Операнд 2.</param>
        /// <param name="epsilon">Погрешность.</param>
        /// <param name="orequal">Вернуть при равенстве.</param>
        /// <returns>Операнд 1 больше операнда 2.</returns>
        private static bool Greater(double left, double right, double epsilon, bool orequal)
        {
            if (Math.Abs(left - right) <= epsilon)
            {
                return orequal;
            }

            return left > right;
        }
    }
}
