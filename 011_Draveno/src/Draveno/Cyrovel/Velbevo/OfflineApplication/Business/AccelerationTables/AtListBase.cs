using System;
using System.Collections.Generic;
using System.Linq;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business.AccelerationTables
{
    /// <summary>
    /// Базовый класс для всех таблиц ускорения передачи (базовый класс для классов списков реализующих IAccelerationTable<TItem>).
    /// </summary>
    /// <typeparam name="TItem">Тип элемента списка</typeparam>
	public abstract class AtListBase<TItem> : AtBase
        where TItem : IDocumentObject
    {
        /// <summary>
        /// Все доступные элементы списка;
        /// </summary>
        protected FilterDocumentCollectionBase<TItem> _items;

        /// <summary>
        /// Отмеченные элементы списка
        /// </summary>
        protected FilterDocumentCollectionBase<TItem> _checkedItems;

        /// <summary>
        /// Все доступные (условие применения фильтров) элементы списка
        /// </summary>
        public Model.IDocumentCollection<TItem> AllItems
        {
            // Filters live on this collection, so what it yields depends on the current
            // FilterRules.
            get { return _items; }
        }

        /// <summary>
        /// Отмеченные элементы для данного варианта
        /// </summary>
        public Model.IDocumentCollection<TItem> CheckedItems
        {
            // Returns the checked items collection, not AllItems.
            get { return _checkedItems; }
        }

        /// <summary>
        /// Reading and writing go straight to the collection's FilterRules, so assigning replaces
        /// every rule at once.
        /// </summary>
        public IEnumerable<IFilterRule<TItem>> Filters
        {
            get
            {
                return this._items.FilterRules;
            }
            set
            {
                this._items.FilterRules = value;                
            }
        }

        /// <summary>
        /// Проверяет, соотвествует ли элемент AllItems и CheckedItems
        /// </summary>
        /// <param name="item">Проверяемый элемент</param>
        /// <returns>True, если element удовлетворяет условиям отбора</returns>
        protected virtual bool ValidateItem(TItem item)
        {
            // Checks against the rules currently set on the collection.
            return FilterDocumentCollectionBase<TItem>.Validate(item, Filters);
        }

        /// <summary>
        /// Устанавливает фильтр, отбирающий элементы со значением свойства проверяемого объекта, равным указанному.
        /// </summary>
        /// <typeparam name="TPropType">Тип значения указанного свойства.</typeparam>
        /// <param name="propName">Имя свойства объекта, которое будет использоваться для отбора.</param>
        /// <param name="propValue">Значение свойства, по которому будет отбираться объект.</param>
        public void SetPropertyEqualityFilter<TPropType>(string propName, TPropType propValue)
            where TPropType : IComparable
        {
            // Rules are edited on a copy and assigned back as a new array, so the collection sees
            // one replacement rather than in-place changes.
            List<IFilterRule<TItem>> filters = new List<IFilterRule<TItem>>(_items.FilterRules);
            // Lookup matches both the property name and the value type: a rule for the same name
            // with another TPropType is not found and a second rule is added.
            int filterPos = FindPropertyEqualityFilter<TPropType>(propName, filters);
            if (filterPos >= 0)
            {
                // Replacing in place keeps the rule's position among the other filters.
                filters[filterPos] = new PropertyEqualityFilterRule<TItem, TPropType>(propName, propValue);
            }
            else
            {
                filters.Add(new PropertyEqualityFilterRule<TItem, TPropType>(propName, propValue));
            }
            _items.FilterRules = filters.ToArray();
        }

        /// <summary>
        /// Убирает установленный ранее (вызовом <see cref="SetPropertyEqualityFilter"/>) фильтр.
        /// </summary>
        /// <typeparam name="TPropType">Тип значения свойства, использовавшегося для отбора объекта.</typeparam>
        /// <param name="propName">Имя свойства, использовавшегося для отбора объекта.</param>
        public void RemovePropertyEqualityFilter<TPropType>(string propName)
            where TPropType : IComparable
        {
            // An absent rule is not an error; the rules are still reassigned unchanged.
            List<IFilterRule<TItem>> filters = new List<IFilterRule<TItem>>(_items.FilterRules);
            int filterPos = FindPropertyEqualityFilter<TPropType>(propName, filters);
            if (filterPos >= 0)
            {
                filters.RemoveAt(filterPos);
            }
            _items.FilterRules = filters.ToArray();
        }

        /// <summary>
        /// Same replace-or-append pattern as SetPropertyEqualityFilter, but for rules that match a
        /// set of values.
        /// </summary>
        internal void SetValueCollectionFilter<TPropType>(string propName, IEnumerable<TPropType> propValues)
            where TPropType : IComparable
        {
            List<IFilterRule<TItem>> filters = new List<IFilterRule<TItem>>(_items.FilterRules);
            int filterPos = FindValueCollectionFilter<TPropType>(propName, filters);
            if (filterPos >= 0)
            {
                filters[filterPos] = new ValueCollectionFilterRule<TItem, TPropType>(propName, propValues);
            }
            else
            {
                filters.Add(new ValueCollectionFilterRule<TItem, TPropType>(propName, propValues));
            }
            _items.FilterRules = filters.ToArray();
        }

        /// <summary>
        /// Removes only the first matching rule; any duplicates stay.
        /// </summary>
        internal void RemoveValueCollectionFilter<TPropType>(string propName)
            where TPropType : IComparable
        {
            List<IFilterRule<TItem>> filters = new List<IFilterRule<TItem>>(_items.FilterRules);
            int filterPos = FindValueCollectionFilter<TPropType>(propName, filters);
            if (filterPos >= 0)
            {
                filters.RemoveAt(filterPos);
            }
            _items.FilterRules = filters.ToArray();
        }

        /// <summary>
        /// Ищет индекс первого фильтра, отбирающего элементы по указанному свойству.
        /// </summary>
        /// <typeparam name="TPropType">Тип значения свойства, использовавшегося для отбора объекта.</typeparam>
        /// <param name="propName">Имя свойства, использовавшегося для отбора объекта.</param>
        /// <param name="filters">Список фильтров.</param>
        /// <returns>Индекс первого фильтра, отбирающего элементы по указанному свойству. Если фильтров для этого свойства нет, возвращает -1.</returns>
        protected int FindValueCollectionFilter<TPropType>(string propName, List<IFilterRule<TItem>> filters)
            where TPropType : IComparable
        {
            // Linear scan returning the first match, so with duplicates only the earliest one is
            // touched.
            for (int i = 0; i < filters.Count; i++)
            {
                IFilterRule<TItem> rule = filters[i];
                if (rule is ValueCollectionFilterRule<TItem, TPropType> && ((ValueCollectionFilterRule<TItem, TPropType>)rule).PropertyName == propName)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Ищет индекс первого фильтра, отбирающего элементы по указанному свойству.
        /// </summary>
        /// <typeparam name="TPropType">Тип значения свойства, использовавшегося для отбора объекта.</typeparam>
        /// <param name="propName">Имя свойства, использовавшегося для отбора объекта.</param>
        /// <param name="filters">Список фильтров.</param>
        /// <returns>Индекс первого фильтра, отбирающего элементы по указанному свойству. Если фильтров для этого свойства нет, возвращает -1.</returns>
        protected int FindPropertyEqualityFilter<TPropType>(string propName, List<IFilterRule<TItem>> filters)
            where TPropType : IComparable
        {
            // Name comparison is ordinal and case-sensitive.
            for (int i = 0; i < filters.Count; i++)
            {
                IFilterRule<TItem> rule = filters[i];
                if (rule is PropertyEqualityFilterRule<TItem, TPropType> && ((PropertyEqualityFilterRule<TItem, TPropType>)rule).PropertyName == propName)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
