using System;
using System.Reflection;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Model
{
    /// <summary> Базовый класс для правил отбора, проверяющих значения свойств. </summary>
    /// <typeparam name="TItem">Тип проверяемого объекта.</typeparam>
    /// <typeparam name="TValue">Тип проверяемого свойства.</typeparam>
    public abstract class PropertyFilterRuleBase<TItem, TValue> : IFilterRule<TItem>
    {
        private PropertyInfo _property;

        /// <summary> Проверить значение на соответствие правилу. </summary>
        /// <param name="value">Проверяемое значение.</param>
        /// <returns>Признак соответствия значения правилу.</returns>
        protected abstract bool ValidateValue(TValue value);

        /// <summary> Получить имя свойства. </summary>
        internal string PropertyName
        {
            get
            {
                return _property == null ? string.Empty : _property.Name;
            }
        }

        /// <summary> Описание. реализующее интерфейс 'IFilterRule'. </summary>
        public bool Validate(TItem item)
        {
            // Reads through reflection each call; item must be of type TItem or GetValue throws.
            return ValidateValue((TValue)_property.GetValue(item, null));
        }

        /// <summary> Вызывается при изменении правила. </summary>
        public event EventHandler Changed;

        /// <summary> Вызывает событие "Changed". </summary>
        protected void OnChanged()
        {
            // Subclasses call this so owners holding the rule know its result may have changed.
            if (Changed != null) Changed(this, new EventArgs());
        }

        /// <summary> Конструктор. </summary>
        protected PropertyFilterRuleBase(string propertyName)
        {
            // Only public instance or static properties are found; names are case-sensitive.
            _property = typeof(TItem).GetProperty(propertyName);
            if (_property == null)
            {
                throw new ArgumentException(string.Format("Тип {0} не содержит свойства {1}", typeof(TItem).FullName, propertyName));
            }
            if (!_property.CanRead)
            {
                throw new ArgumentException(string.Format("Свойство {1} типа {0} не доступно для чтения", typeof(TItem).FullName, propertyName));
            }
            if (_property.GetIndexParameters().Length > 0)
            {
                throw new ArgumentException(string.Format("Свойство {1} типа {0} содержит индексы", typeof(TItem).FullName, propertyName));
            }
            // The type must be exactly TValue; a derived or nullable variant is rejected.
            if (_property.PropertyType != typeof(TValue))
            {
                throw new ArgumentException(string.Format("Свойство {1} типа {0} имеет тип значения {2}, а требуется {3}",
                    typeof(TItem).FullName, propertyName, _property.PropertyType.FullName, typeof(TValue).FullName));
            }
        }
    }
}
