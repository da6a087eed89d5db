/*
 * Accepts a value only if it equals one entry of a comma-separated list given at construction.
 */
using System;
using System.Collections.Generic;

namespace Draveno.Cyrovel.Velbevo.Reports.Validation
{
    internal class EnumValidator : IValueValidator
    {
        #region Private members

        private readonly List<string> _list;

        #endregion

        #region Algorithm members

        private const string ErrorMessage = "Значение '{0}' не содержится в списке допустимых значений: {1}";

        #endregion

        private string ListText
        {
            get { return String.Join(", ", _list.ToArray()); }
        }

        public string Validate(string value)
        {
            if (_list.Contains(value))
            {
                return null;
            }
            return String.Format(ErrorMessage, value, ListText);
        }

        /// <summary>
        /// Splits on commas only, with no trimming, so "a, b" yields "a" and " b". Matching is
        /// exact and case-sensitive, and a null value never matches.
        /// </summary>
        internal EnumValidator(string validator)
        {
            _list = new List<string>(validator.Split(",".ToCharArray()));
        }
    }
}
