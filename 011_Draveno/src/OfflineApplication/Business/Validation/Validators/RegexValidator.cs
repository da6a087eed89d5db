/*
 * Checks the string form of a value against a regular expression fixed at construction. It returns
 * the configured error message on a mismatch and null otherwise.
 */
using System.Text.RegularExpressions;

namespace OfflineApplication.Business.Validation.Validators
{
    public class RegexValidator : IValueValidator
    {
        #region fields
        private readonly string _errorMessage;

        private readonly Regex _expression;

        #endregion

        #region constructor
        public RegexValidator(string pattern, string errorMessage)
        {
            _errorMessage = errorMessage;
            _expression = new Regex(pattern);
        }

        #endregion

        #region public methods
        public string ValidateValue(object value)
        {
            // Null values pass. Other values are tested through ToString, and IsMatch succeeds on
            // a match anywhere in the text unless the pattern is anchored.
            if (null != value && !_expression.IsMatch(value.ToString()))
            {
	            return _errorMessage;
            }
            return null;
        }
        #endregion
    }
}
