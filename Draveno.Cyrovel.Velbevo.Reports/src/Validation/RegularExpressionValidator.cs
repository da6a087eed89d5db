/*
 * Checks a trimmed, non-empty value against a case-insensitive regular expression and returns the
 * configured message if there is no match. Null, empty or whitespace-only values pass.
 */
using System.Text.RegularExpressions;

namespace Draveno.Cyrovel.Velbevo.Reports.Validation
{
    public class RegularExpressionValidator : IValueValidator
    {
        #region Поля-члены

        private readonly Regex _regularExpression;
        private readonly string _message;

        #endregion

        public string Validate(string value)
        {
            if (value != null)
            {
                value = value.Trim();
            }

            if (string.IsNullOrEmpty(value))
            {
                return null;
            }

            // A match anywhere in the value counts unless the expression itself is anchored with ^
            // and $.
            if (_regularExpression.Match(value).Success)
            {
                return null;
            }

            return _message;
        }

        public RegularExpressionValidator(string expression, string message)
        {
            _message = message;
            _regularExpression = new Regex(expression, RegexOptions.IgnoreCase | RegexOptions.Compiled);
        }

    }
}
