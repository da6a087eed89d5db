using System;
using System.Collections;
using System.Collections.Generic;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Model
{
    /// <summary> Правило отбора. проверяющее, что значение свойства содержится в списке. </summary>
    /// <typeparam name="TItem">Тип проверяемого объекта.</typeparam>
    /// <typeparam name="TValue">Тип проверяемого свойства.</typeparam>
    public class ValueCollectionFilterRule<TItem, TValue> : PropertyFilterRuleBase<TItem, TValue>
        where TValue : IComparable
    {
        private readonly IEnumerable<TValue> _values;

        protected override bool ValidateValue(TValue value)
        {
            // A null value matches only when no list was given; a null list with a non-null value
            // does not match.
            if (value == null) return _values == null;
            if (_values == null) return false;
            foreach (TValue v in _values)
            {
                // Equality uses Equals, not CompareTo, on the list items.
                if (v.Equals(value)) return true;
            }
            return false;
        }

        public ValueCollectionFilterRule(string propertyName, IEnumerable<TValue> values) : base(propertyName)
        {
            _values = values;
        }
    }
}
