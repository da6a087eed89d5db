/*
 * Base for filter rules that test one property of TItem, found by name through reflection. The
 * constructor resolves and checks the property once. Validate reads the property's value from an
 * item and passes it to the subclass's ValidateValue. A subclass calls OnChanged when its
 * criterion changes, as the collection-based rule does on collection edits.
 */
using System;
using System.Reflection;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Model
{
    public abstract class PropertyFilterRuleBase<TItem, TValue> : IFilterRule<TItem>
    {
        PropertyInfo _property;

        /// <summary>
        /// Rejects names that are missing, write-only or indexed, and properties whose type is not
        /// exactly TValue; for example, an int property with TValue long throws, as does int? with
        /// TValue int.
        /// </summary>
        protected PropertyFilterRuleBase(string propertyName)
        {
            _property = typeof(TItem).GetProperty(propertyName);
            if (_property == null)
            {
                throw new ArgumentException(String.Format("Тип {0} не содержит свойства {1}", typeof(TItem).FullName, propertyName));
            }
            if (!_property.CanRead)
            {
                throw new ArgumentException(String.Format("Свойство {1} типа {0} не доступно для чтения", typeof(TItem).FullName, propertyName));
            }
            if (_property.GetIndexParameters().Length > 0)
            {
                throw new ArgumentException(String.Format("Свойство {1} типа {0} содержит индексы", typeof(TItem).FullName, propertyName));
            }
            if (_property.PropertyType != typeof(TValue))
            {
                throw new ArgumentException(String.Format("Свойство {1} типа {0} имеет тип значения {2}, а требуется {3}", typeof(TItem).FullName, propertyName, _property.PropertyType.FullName, typeof(TValue).FullName));
            }
        }

        protected abstract bool ValidateValue(TValue value);

        #region IFilterRule<TItem> Members

        /// <summary>
        /// Name of the resolved property, which the list base compares when it looks for an
        /// existing rule on the same property.
        /// </summary>
        internal string PropertyName
        {
            get
            {
                if (_property == null)
                    return String.Empty;
                else
                    return _property.Name;
            }
        }

        public bool Validate(TItem item)
        {
            // Because the property type equals TValue exactly, the cast matches what reflection
            // returns, and a null reference reaches ValidateValue as null.
            return ValidateValue((TValue)_property.GetValue(item, null));
        }

        EventHandler _changed;
        public event EventHandler Changed { add { _changed += value; } remove { _changed -= value; } }

        protected void OnChanged()
        {
            if (this._changed != null)
                this._changed(this, new EventArgs());
        }

        #endregion
    }
}
