/*
 * Validates a value's string form with predicates, each paired with the error message returned
 * when that predicate answers false.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace OfflineApplication.Business.Validation.Validators
{
    public class CustomFunctionValidator : IValueValidator
    {
        private IDictionary<Func<string, bool>, string> _patterns;

        private CustomFunctionValidator(IDictionary<Func<string, bool>, string> patterns)
        {
            _patterns = patterns;
        }

        public CustomFunctionValidator(Func<string, bool> match, string errorMessage)
            : this(new Dictionary<Func<string, bool>, string>() { { match, errorMessage } })
        {
        }

        public static CustomFunctionValidator Create(Func<string, bool> match, string errorMessage)
        {
            return new CustomFunctionValidator(match, errorMessage);
        }

        public CustomFunctionValidator Add(Func<string, bool> match, string errorMessage)
        {
            // Adding an equal delegate twice throws ArgumentException from Dictionary.Add.
            _patterns.Add(match, errorMessage);
            return this;
        }

        public string ValidateValue(object value)
        {
            // Null is checked as the empty string, so predicates never receive null.
            return ValidateValue(value == null ? string.Empty : value.ToString());
        }

        private string ValidateValue(string value)
        {
            // Returns the message of the first failing predicate in dictionary enumeration order,
            // or null when all pass.
            return (from e in _patterns
                    where !e.Key(value)
                    select e.Value).FirstOrDefault();

        }
    }
}
