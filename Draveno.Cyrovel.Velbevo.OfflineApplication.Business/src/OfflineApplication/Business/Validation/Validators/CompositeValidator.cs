/*
 * Runs child validators in the order added and reports the first error message, where a null or
 * empty result means valid; children can themselves be composites.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace OfflineApplication.Business.Validation.Validators
{
    public class CompositeValidator : IValueValidator, IEnumerable<IValueValidator>
    {
        private ICollection<IValueValidator> _validators;

        private CompositeValidator(params IValueValidator[] validators)
        {
            // ToList copies the array, so later changes to the caller's array have no effect.
            _validators = validators.ToList();
        }

        /// <summary>
        /// Counts leaf validators recursively: Create(a, Create(b, c)) counts 3.
        /// </summary>
        public int Count()
        {
            return (from e in _validators
                    let s = e as CompositeValidator
                    select s == null ? 1 : s.Count()).Sum();
        }

        public static CompositeValidator Create(params IValueValidator[] validators)
        {
            return new CompositeValidator(validators);
        }

        public CompositeValidator Add(params IValueValidator[] validators)
        {
            foreach (IValueValidator validator in validators)
            {
                _validators.Add(validator);
            }
            return this;
        }

        /// <summary>
        /// The query is lazy, so validators after the first failing one are not called; no children
        /// or no failures give null.
        /// </summary>
        public string ValidateValue(object value)
        {
            return (from e in this
                    select e.ValidateValue(value)
                    into res
                    where !string.IsNullOrEmpty(res)
                    select res).FirstOrDefault();
        }


        IEnumerator<IValueValidator> IEnumerable<IValueValidator>.GetEnumerator()
        {
            return _validators.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _validators.GetEnumerator();
        }
    }
}
