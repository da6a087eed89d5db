using System;
using System.Collections.Generic;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Model
{
	/// <summary>
	/// Фильтр значений свойства объекта из заданной коллекции
	/// </summary>
	public class ValueCollectionFilterRule<TItem, TValue> : PropertyFilterRuleBase<TItem, TValue>
        where TValue : IComparable
    {
		private IEnumerable<TValue> _values;

        /// <summary>
        /// Метод, который определяет прошло ли свойство фильтр или нет
        /// </summary>
		/// <param name="value">Значение которое проверяется</param>
        /// <returns>Результат проверки</returns>
		protected override bool ValidateValue(TValue value)
		{
			// A null value passes only when the rule was built with a null collection. When the
			// collection is null and the value is not, the value does not pass.
			if (value == null)
			{
				return _values == null;
			}

			if (_values == null)
			{
				return false;
			}

			foreach (var val in _values)
			{
				if (val.Equals(value))
				{
					return true;
				}
			}

			return false;
		}

		public ValueCollectionFilterRule(string propertyName, IEnumerable<TValue> values)
			: base(propertyName)
		{
			this._values = values;
		}
	}
}
