/*
 * A hash set of distinct values, filled from a given sequence when constructed.
 */
using System.Collections.Generic;

namespace UniversalDataExchangeFormat
{
    /// <summary>
    /// Множество уникальных значений
    /// </summary>
    public class Set<T> : HashSet<T>
    {
        public Set(IEnumerable<T> items)
            : base(items)
        {
        }
    }
}
