namespace Draveno.Cyrovel.Velbevo.DalmeVia.Grammars.Runtime.CalculationEngine
{
    using System;

    /// <summary>
    /// Вспомогательный класс для вычислений.
    /// </summary>
    public sealed class Utils
    {
        /// <summary>
        /// Округить.
        /// </summary>
        /// <param name="arg"> Округляемое число. </param>
        /// <param name="precision"> Точность округления. </param>
        /// <param name="function"> Округлять к 0. </param>
        /// <returns> Результат. </returns>
        public static double Round(double arg, int precision, int function)
        {
            // When precision is below 4, the value is first rounded to 5 digits, which removes
            // binary noise. Example: 2.4999999999 becomes 2.5, and at 0 places it then rounds to
            // 3.
            if (precision < 4)
            {
                arg = Math.Round(arg, 5);
            }

            // Any non-zero function value means truncation instead of rounding half away from
            // zero.
            if (function != 0)
            {
                return RoundTowardsZero(arg, precision);
            }

            return SymmetricArithmeticRounding(arg, precision);
        }

        /// <summary>
        /// Симметрическое округление.
        /// </summary>
        /// <param name="num"> Округляемое число. </param>
        /// <param name="place"> Точность округления. </param>
        /// <returns> Результат. </returns>
        private static double SymmetricArithmeticRounding(double num, int place)
        {
            // Half away from zero: -2.5 at 0 places gives -3, and 1.245 at 2 places gives 124.5
            // after scaling, which becomes 125 and then 1.25.
            double divider = Math.Pow(10, place);
            double d = num * divider;
            d = Math.Sign(d) * Math.Floor(Math.Abs(d) + 0.5);

            return d / divider;
        }

        /// <summary>
        /// Округление к нулю.
        /// </summary>
        /// <param name="num"> Округляемое число. </param>
        /// <param name="place"> Точность округления. </param>
        /// <returns> Результат. </returns>
        private static double RoundTowardsZero(double num, int place)
        {
            double divider = Math.Pow(10, place);
            double d = num * divider;
            // Truncating drops the digits past the given place toward zero: -1.29 at 1 place gives
            // -1.2.
            d = Math.Truncate(d);

            return d / divider;
        }
    }
}
