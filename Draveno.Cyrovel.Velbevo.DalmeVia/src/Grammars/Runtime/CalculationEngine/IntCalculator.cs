namespace Draveno.Cyrovel.Velbevo.DalmeVia.Grammars.Runtime.CalculationEngine
{
    using System;

    /// <summary>
    /// Калькулятор для значений типа int.
    /// </summary>
    public struct IntCalculator : ICalculator<int>
    {
        /// <summary>
        /// Сложить.
        /// </summary>
        /// <param name="a"> Первый операнд. </param>
        /// <param name="b"> Второй операнд. </param>
        /// <returns> Сумма. </returns>
        public int? Add(int? a, int? b)
        {
            // One empty operand counts as 0; only two empty operands give empty.
            if (a == null && b == null)
            {
                return null;
            }

            return a.GetValueOrDefault() + b.GetValueOrDefault();
        }

        /// <summary>
        /// Вычесть.
        /// </summary>
        /// <param name="a"> Первый операнд. </param>
        /// <param name="b"> Второй операнд. </param>
        /// <returns> Разность. </returns>
        public int? Sub(int? a, int? b)
        {
            if (a == null && b == null)
            {
                return null;
            }

            return a.GetValueOrDefault() - b.GetValueOrDefault();
        }

        /// <summary>
        /// Умножить.
        /// </summary>
        /// <param name="a"> Первый операнд. </param>
        /// <param name="b"> Второй операнд. </param>
        /// <returns> Произведение. </returns>
        public int? Mul(int? a, int? b)
        {
            // Unlike the double form, one empty operand gives 0 instead of empty.
            if (a == null && b == null)
            {
                return null;
            }

            return a.GetValueOrDefault() * b.GetValueOrDefault();
        }

        /// <summary>
        /// Разделить.
        /// </summary>
        /// <param name="a"> Первый операнд. </param>
        /// <param name="b"> Второй операнд. </param>
        /// <returns> Частное. </returns>
        public int? Div(int? a, int? b)
        {
            if (a == null && b == null)
            {
                return null;
            }

            // A zero or empty divisor gives empty, as in the double form.
            if (b.GetValueOrDefault() == 0)
            {
                return null;
            }

            return a.GetValueOrDefault() / b.GetValueOrDefault();
        }

        /// <summary>
        /// Логический оператор "меньше".
        /// </summary>
        /// <param name="a"> Первый операнд. </param>
        /// <param name="b"> Второй операнд. </param>
        /// <param name="fault"> Вероятная погрешность сравнения. </param>
        /// <returns> Истина, если первый операнд меньше второго. </returns>
        public bool LT(int? a, int? b, double fault)
        {
            // Int comparisons have no empty check: empty counts as 0 throughout, so two empty
            // values compare as equal zeros.
            return Less(a.GetValueOrDefault(), b.GetValueOrDefault(), fault, false);
        }

        /// <summary>
        /// Логический оператор "больше".
        /// </summary>
        /// <param name="a"> Первый операнд. </param>
        /// <param name="b"> Второй операнд. </param>
        /// <param name="fault"> Вероятная погрешность сравнения. </param>
        /// <returns> Истина, если первый операнд больше второго. </returns>
        public bool GT(int? a, int? b, double fault)
        {
            return Greater(a.GetValueOrDefault(), b.GetValueOrDefault(), fault, false);
        }

        /// <summary>
        /// Логический оператор "меньше или равно".
        /// </summary>
        /// <param name="a"> Первый операнд. </param>
        /// <param name="b"> Второй операнд. </param>
        /// <param name="fault"> Вероятная погрешность сравнения. </param>
        /// <returns> Истина, если первый операнд меньше или равен второму. </returns>
        public bool LTE(int? a, int? b, double fault)
        {
            return Less(a.GetValueOrDefault(), b.GetValueOrDefault(), fault, true);
        }

        /// <summary>
        /// Логический оператор "больше или равно".
        /// </summary>
        /// <param name="a"> Первый операнд. </param>
        /// <param name="b"> Второй операнд. </param>
        /// <param name="fault"> Вероятная погрешность сравнения. </param>
        /// <returns> Истина, если первый операнд больше или равен второму. </returns>
        public bool GTE(int? a, int? b, double fault)
        {
            return Greater(a.GetValueOrDefault(), b.GetValueOrDefault(), fault, true);
        }

        /// <summary>
        /// Логический оператор "равно".
        /// </summary>
        /// <param name="a"> Первый операнд. </param>
        /// <param name="b"> Второй операнд. </param>
        /// <param name="fault"> Вероятная погрешность сравнения. </param>
        /// <returns> Истина, если операнды равны. </returns>
        public bool EQ(int? a, int? b, double fault)
        {
            // The bound is strict here, unlike the double form, so with a fault of 0 no two ints
            // are ever equal.
            return Math.Abs(a.GetValueOrDefault() - b.GetValueOrDefault()) < fault;
        }

        /// <summary>
        /// Логический оператор "не равно".
        /// </summary>
        /// <param name="a"> Первый операнд. </param>
        /// <param name="b"> Второй операнд. </param>
        /// <param name="fault"> Вероятная погрешность сравнения. </param>
        /// <returns> Истина, если операнды не равны. </returns>
        public bool NE(int? a, int? b, double fault)
        {
            // With fault 0, any difference at all counts as unequal, and equal values are never
            // unequal.
            return Math.Abs(a.GetValueOrDefault() - b.GetValueOrDefault()) > fault;
        }

        /// <summary>
        /// Abs.
        /// </summary>
        /// <param name="a"> операнд. </param>
        /// <returns> Результат. </returns>
        public int? Abs(int? a)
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
        public int? Floor(int? a)
        {
            // An int has no fraction, so floor returns the value unchanged, empty included.
            return a;
        }
        
        /// <summary>
        /// Округление.
        /// </summary>
        /// <param name="a"> Аргумент. </param>
        /// <param name="precision"> Точность. </param>
        /// <param name="function"> Функция. </param>
        /// <returns> Результат. </returns>
        public int? Round(int? a, int precision, int function)
        {
            if (a == null)
            {
                return a;
            }

            // The double result is cast back to int. With negative precision, 1234 at -2 places
            // gives 1200.
            return (int)Utils.Round(a.GetValueOrDefault(), precision, function);
        }

        /// <summary>
        /// Функция нуллиф.
        /// </summary>
        /// <param name="a">Операнд 1.</param>
        /// <param name="b">Операнд 2.</param>
        /// <returns>Результат.</returns>
        public int? Nullif(int? a, int? b)
        {
            // Empty counts as 0 when comparing, as in the double form.
            return a.GetValueOrDefault() != b.GetValueOrDefault() ? a : null;
        }

        /// <summary>
        /// Функция изнулл.
        /// </summary>
        /// <param name="a">Операнд 1.</param>
        /// <param name="b">Операнд 2.</param>
        /// <returns>Результат.</returns>
        public int? Isnull(int? a, int? b)
        {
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
        private static bool Less(int left, int right, double epsilon, bool orequal)
        {
            // Equality is tested with a strict bound against epsilon, so with epsilon 1, ints that
            // differ by 1 are not equal.
            if (Math.Abs(left - right) < epsilon)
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
        private static bool Greater(int left, int right, double epsilon, bool orequal)
        {
            if (Math.Abs(left - right) < epsilon)
            {
                return orequal;
            }

            return left > right;
        }
    }
}
