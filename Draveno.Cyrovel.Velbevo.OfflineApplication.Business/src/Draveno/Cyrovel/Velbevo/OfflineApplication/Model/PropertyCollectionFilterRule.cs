/*
 * A filter rule that accepts an object when its property value equals the converted form of some
 * item in a live document collection. Each collection item goes through the converter and is
 * compared with Equals. Adding, changing or removing items in the collection raises the rule's
 * Changed event, so consumers can run the filter again.
 */
using System;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Model;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Model
{
    /// <summary> Правило отбора, проверяющее, что значение заданного свойства содержится в коллекции. </summary>
    /// <typeparam name="TItem">Тип проверяемого объекта.</typeparam>
    /// <typeparam name="TValue">Тип проверяемого свойства.</typeparam>
    /// <typeparam name="TColectionItem">Тип проверяемой колекции.</typeparam>
    public class PropertyCollectionFilterRule<TItem, TValue, TColectionItem> : PropertyFilterRuleBase<TItem, TValue>
        where TValue : IComparable
        where TColectionItem : IDocumentObject
    {
        private readonly IDocumentCollection<TColectionItem> _values;

        public delegate TValue ConvertCollectionItem(TColectionItem item);

        public ConvertCollectionItem _converter;

        protected override bool ValidateValue(TValue value)
        {
            // A null property value matches only when the collection is null or empty.
            if (value == null) return _values == null || _values.Count == 0;
            // Without a converter, no non-null value matches.
            if (_converter != null)
            {
                foreach (TColectionItem item in _values)
                {
                    if (_converter(item).Equals(value)) return true;
                }
            }
            return false;
        }

        private void Values_ItemRemoved(object sender, CollectionChangeEventArgs<TColectionItem> e)
        {
            OnChanged();
        }

        private void Values_ItemChanged(object sender, CollectionChangeEventArgs<TColectionItem> e)
        {
            OnChanged();
        }

        private void Values_ItemAdded(object sender, CollectionChangeEventArgs<TColectionItem> e)
        {
            OnChanged();
        }

        public PropertyCollectionFilterRule(string propertyName, IDocumentCollection<TColectionItem> values, ConvertCollectionItem converter)
            : base(propertyName)
        {
            _values = values;
            _converter = converter;
            // These handlers are never detached, so the collection keeps a reference to the rule
            // for as long as the collection lives.
            _values.ItemAdded += Values_ItemAdded;
            _values.ItemChanged += Values_ItemChanged;
            _values.ItemRemoved += Values_ItemRemoved;
        }
    }
}
