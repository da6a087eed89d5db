/*
 * Checks that a value parses as a number within inclusive bounds, with a tolerance derived from
 * the cell format's fractional digits. Bounds are given either as numbers or as "min-max" text.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Draveno.Cyrovel.Velbevo.Reports.Templates;

namespace Draveno.Cyrovel.Velbevo.Reports.Validation
{
    internal class RangeValidator : IValueValidator
    {
        private readonly double _minValue;
        private readonly double _maxValue;
        private readonly double _epsilon;

        private string ErrorMessage
        {
            get
            {
                return String.Format("Значение должно быть числом в диапазоне от {0} до {1}", _minValue, _maxValue);
            }
        }

        /// <summary>
        /// A null value is read as "0". NumberStyles.Any also accepts thousands separators,
        /// currency symbols and parentheses for negatives, and unparseable text gets the range
        /// message.
        /// </summary>
        public string Validate(string value)
        {
            value = (value ?? "0").Trim();
            double dv = 0;
            if (double.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out dv))
            {
                if (Less(_minValue, dv, _epsilon, true) && Less(dv, _maxValue, _epsilon, true))
                    return null;
            }
            return ErrorMessage;
        }

        internal RangeValidator(double minValue, double maxValue, WsrtCellFormat cellFormat)
        {
            _minValue = minValue;
            _maxValue = maxValue;
            // The tolerance is one tenth of the last allowed decimal place, so scale 2 gives
            // 0.001. Scale 0 gives 0, which means plain comparison.
            _epsilon = cellFormat.MaxScale > 0 ? 1 / Math.Pow(10, cellFormat.MaxScale + 1) : 0;
        }

        /// <summary>
        /// When the two numbers are within epsilon of each other they count as equal and the result
        /// is orequal; otherwise the comparison is strict. With epsilon 0.001 and a maximum of 100,
        /// 100.0005 passes while 100.002 fails.
        /// </summary>
        private static bool Less(double left, double right, double epsilon, bool orequal)
        {
            if (epsilon == 0)
                return left <= right;

            if (Math.Abs(left - right) <= epsilon)
                return orequal;
            else
                return left < right;
        }

        /// <summary>
        /// Both bounds are non-negative, each with an optional decimal part, joined by one hyphen
        /// with no spaces, e.g. "0.5-10".
        /// </summary>
        private static readonly Regex FormatPattern = new Regex(@"^\d+(?:\.\d*)?\-\d+(?:\.\d*)?$");
        private static readonly Regex SplitPattern = new Regex(@"- | |-");

        internal RangeValidator(string validator, WsrtCellFormat cellFormat)
        {
            if (!FormatPattern.Match(validator).Success)
            {
                throw new Exception(String.Format("Неправильный формат валидации: {0}", validator));
            }

            // For "0.5-10" this gives "0.5" and "10". The pattern check above ensures exactly two
            // parts.
            string[] limits = SplitPattern.Split(validator);

            try
            {
                _minValue = double.Parse(limits[0], NumberStyles.Any, CultureInfo.InvariantCulture);
            }
            catch (Exception e)
            {
                throw new Exception(String.Format("Некорректное значение минимального значения: {0} ({1})", limits[0], e.Message), e);
            }

            try
            {
                _maxValue = double.Parse(limits[1], NumberStyles.Any, CultureInfo.InvariantCulture);
            }
            catch (Exception e)
            {
                throw new Exception(String.Format("Некорректное значение максимального значения: {0} ({1})", limits[1], e.Message), e);
            }

            // Equal bounds are allowed, but a reversed range throws.
            if (_maxValue < _minValue)
            {
                throw new Exception(String.Format("Максимальное значения {0} меньше минимального {1}", _maxValue, _minValue));
            }
            _epsilon = cellFormat.MaxScale > 0 ? 1 / Math.Pow(10, cellFormat.MaxScale + 1) : 0;
        }
    }
}
