/*
 * Validates a value's string form against regex patterns, each paired with the error message
 * returned when that pattern does not match.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace OfflineApplication.Business.Validation.Validators
{
    public class RegexValidator : IValueValidator
    {
        private IDictionary<string, string> _patterns;
        /// <summary>
        /// RegexOptions.None until SetOptions is called; the same options apply to every pattern.
        /// </summary>
        private RegexOptions _options;

        public RegexValidator(string pattern, string errorMessage)
            : this(new Dictionary<string, string>() { { pattern, errorMessage } })
        {
        }

        private RegexValidator(IDictionary<string, string> patterns)
        {
            _patterns = patterns;
        }

        public static RegexValidator Create(string pattern, string errorMessage)
        {
            return new RegexValidator(pattern, errorMessage);
        }

        public RegexValidator Add(string pattern, string errorMessage)
        {
            // A pattern already present throws ArgumentException from Dictionary.Add.
            _patterns.Add(pattern, errorMessage);
            return this;
        }

        public RegexValidator SetOptions(RegexOptions options)
        {
            _options = options;
            return this;
        }

        public string ValidateValue(object value)
        {
            return ValidateValue(value == null ? string.Empty : value.ToString());
        }

        private string ValidateValue(string value)
        {
            // An empty string, including a null value, passes every pattern because value.Any() is
            // false; otherwise the first non-matching pattern's message is returned, or null.
            // Patterns are unanchored, so "\d" matches "a1".
            return (from e in _patterns
                    where value.Any() && !Regex.IsMatch(value, e.Key, _options)
                    select e.Value).FirstOrDefault();

        }
    }
}
