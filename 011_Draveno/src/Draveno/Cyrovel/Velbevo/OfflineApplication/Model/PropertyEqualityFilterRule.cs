using System;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;
using OfflineApplication.Business.Misc;
using OfflineApplication.Business.Model;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Model
{
    /// <summary>
    /// Правило отбора, проверяющее, совпадает ли свойство объекта со значением
    /// </summary>
    /// <typeparam name="TItem">Тип проверяемого объекта</typeparam>
    /// <typeparam name="TValue">Тип проверяемого свойства</typeparam>
    public class PropertyEqualityFilterRule<TItem, TValue> : DynamicPropertyFilterRuleBase<TItem, TValue>
        where TValue : IComparable
    {
        /// <summary>
        /// Проверяемое значение
        /// </summary>
        public TValue Value { get; set; }

        /// <summary>
        /// Equality is decided by CompareTo returning 0, not by Equals.
        /// </summary>
        protected override bool ValidateValue(TValue value)
        {
            // Обрабатываем вариант, когда 2 настоящих null заматчат
            if (Value == null)
            {
                // A null Value matches only a null property value.
                return value == null;
            }
            // В остальных случаях, когда value == null равенства не будет
            return Value.CompareTo(value) == 0;
        }

        /// <summary>
        /// Создание экземпляра класса
        /// </summary>
        public PropertyEqualityFilterRule(string propertyName, TValue value) : base(propertyName)
        {
            Value = value;
        }
    }
}
