/*
 * Checks a trimmed value against a cell format. Text must not exceed the maximum length, and a
 * number must parse as a double and also fit a pattern limiting its integer and fractional digits.
 */
using System;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Draveno.Cyrovel.Velbevo.Reports.Templates;

namespace Draveno.Cyrovel.Velbevo.Reports.Validation
{
    public class FormatValidator : IValueValidator
    {
        #region Поля-члены

        private readonly WsrtCellFormat _format;
        #endregion

        #region Алгоритм

        private Regex _numberFormatRe;
        private const string NonDigitValue = "Значением поля должно быть число";

        #endregion

        #region Свойства

        private string IncorrectNumber
        {
            get { return String.Format("В целой части числа должно быть не более {0} символов в дробной не более {1}", _format.MaxLength, _format.MaxScale); }
        }
        private string LengthExcess
        {
            get { return String.Format("Длина строки должна быть не более {0} символов", _format.MaxLength); }
        }
        #endregion

        /// <summary>
        /// A null or empty value, or a missing format, passes without checks.
        /// </summary>
        public string Validate(string value)
        {
            if (String.IsNullOrEmpty(value) || _format == null)
            {
                return null;
            }

            value = value.Trim();

            switch (_format.FormatType)
            {
                case WsrtCellFormatType.Text:
                    if (value.Length > _format.MaxLength)
                    {
                        return LengthExcess;
                    }
                    break;
                case WsrtCellFormatType.Number:

                    double result;
                    // Float style with the invariant culture accepts forms such as "+5" or "1e3",
                    // which the digit pattern below then rejects with the digit-count message.
                    if (!Double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out result))
                    {
                        return NonDigitValue;
                    }

                    if (!_numberFormatRe.IsMatch(value))
                    {
                        return IncorrectNumber;
                    }
                    break;
            }
            return null;
        }
        /// <summary>
        /// For length 5 and scale 2 the pattern is ^-?\d{0,5}([.,]\d{0,2})?$, so "12345.67" passes
        /// while "123456" and "1.234" fail. The length counts integer digits only, not the sign or
        /// fraction, and with scale 0 no fractional part is allowed.
        /// </summary>
        private void MakeNumberFormatRe()
        {
            var buffer = new StringBuilder();
            buffer.AppendFormat(@"^-?\d{{0,{0}}}", _format.MaxLength);
            if (_format.MaxScale > 0)
            {
                buffer.AppendFormat(@"([.,]\d{{0,{0}}})?$", _format.MaxScale);
            }
            else
            {
                buffer.Append(@"$");
            }
            _numberFormatRe = new Regex(buffer.ToString());
        }

        /// <summary>
        /// The pattern is built only for number formats, the only case in which Validate uses it.
        /// </summary>
        public FormatValidator(WsrtCellFormat format)
        {
            _format = format;
            if (_format.FormatType == WsrtCellFormatType.Number)
            {
                MakeNumberFormatRe();
            }
        }

    }
}
