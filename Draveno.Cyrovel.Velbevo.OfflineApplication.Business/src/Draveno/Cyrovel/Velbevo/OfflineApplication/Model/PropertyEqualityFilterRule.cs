using System;
using OfflineApplication.Business.Model;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Model
{
    /// <summary> Правило отбора, проверяющее, что значение заданного свойства равно заданному значению. </summary>
    /// <typeparam name="TItem">Тип проверяемого объекта.</typeparam>
    /// <typeparam name="TValue">Тип проверяемого свойства.</typeparam>
    public class PropertyEqualityFilterRule<TItem, TValue> : DynamicPropertyFilterRuleBase<TItem, TValue>
        where TValue : IComparable
    {
        /// <summary> Проверяемое значение. </summary>
        public TValue Value { get; set; }

        protected override bool ValidateValue(TValue value)
        {
            // A null Value matches only a null property value.
            if (Value == null) return value == null;
            return Value.CompareTo(value) == 0;
        }

        public PropertyEqualityFilterRule(string propertyName, TValue value) : base(propertyName)
        {
            Value = value;
        }
    }
}
