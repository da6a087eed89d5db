/*
 * Filter rule that accepts an item when its named property value is one of a stored list of
 * values.
 */
using System;
using System.Collections.Generic;
using OfflineApplication.Business.Model;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Model
{
    /// <summary>
    /// Правило фильтрации объекта по определенному свойству.
    /// Свойство должно быть ити типа: float, int, string, DateTime
    /// </summary>
    public class PropertyValueInSetOfItemsFilterRule<TItem, TValue> : DynamicPropertyFilterRuleBase<TItem, TValue>
    {
        private readonly List<TValue> _values = new List<TValue>();

        public void AddValuesRange(IEnumerable<TValue> valuesToAdd)
        {
            _values.AddRange(valuesToAdd);
            // Raises OnChanged even when valuesToAdd is empty, and duplicate values are kept.
            OnChanged();
        }

        public void ClearValuesRange()
        {
            // Clearing a list that is already empty raises nothing.
            if (_values.Count > 0)
            {
                _values.Clear();
                OnChanged();
            }
        }

        protected override bool ValidateValue(TValue value)
        {
            // A linear search with TValue's default equality, so a null value matches only if null
            // was added.
            return _values.Contains(value);
        }

        public PropertyValueInSetOfItemsFilterRule(string propertyName, IEnumerable<TValue> values)
            : base(propertyName)
        {
            // Filling the list here raises no OnChanged, and a null sequence throws
            // ArgumentNullException.
            _values.AddRange(values);
        }
    }
}
