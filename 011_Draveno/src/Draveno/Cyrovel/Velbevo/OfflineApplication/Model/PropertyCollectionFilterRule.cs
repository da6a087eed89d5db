/*
 * Filter rule that accepts an item when one named property equals the converted form of some
 * element of a document collection. Each element is mapped to TValue by the supplied converter and
 * compared with Equals. The rule listens to the collection's add, change and remove events and
 * relays each one as its own Changed event, so listeners learn that the rule's outcome may now
 * differ.
 */
using System;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Model
{
    public class PropertyCollectionFilterRule<TItem, TValue, TCollectionItem> : PropertyFilterRuleBase<TItem, TValue>
        where TValue : IComparable
        where TCollectionItem : IDocumentObject
    {
        public delegate TValue ConvertCollectionItem(TCollectionItem item);

        IDocumentCollection<TCollectionItem> _values;
        public ConvertCollectionItem _converter;

        /// <summary>
        /// A null property value matches only when the collection is null or empty; for example,
        /// with values {A, B} a null fails. A non-null value needs a converter, otherwise the
        /// result is false.
        /// </summary>
        protected override bool ValidateValue(TValue value)
        {
            if (value == null)
            {
                return _values == null || _values.Count == 0;
            }
            else
            {
                if (_converter != null)
                    foreach (var item in _values)
                    {
                        // The scan stops at the first element whose converted value equals the
                        // property value; for example, 5 against converted {3, 5} returns true on
                        // the second element.
                        TValue convertedItem = _converter(item);
                        if (convertedItem.Equals(value))
                            return true;
                    }
                return false;
            }
        }

        private void Values_ItemRemoved(object sender, CollectionChangeEventArgs<TCollectionItem> e)
        {
            OnChanged();
        }

        private void Values_ItemChanged(object sender, CollectionChangeEventArgs<TCollectionItem> e)
        {
            OnChanged();
        }

        private void Values_ItemAdded(object sender, CollectionChangeEventArgs<TCollectionItem> e)
        {
            OnChanged();
        }

        public PropertyCollectionFilterRule(string propertyName, IDocumentCollection<TCollectionItem> values, ConvertCollectionItem converter)
            : base(propertyName)
        {
            _values = values;
            _converter = converter;
            // values must not be null, because its events are subscribed here at once; every later
            // add, edit or removal then raises Changed.
            _values.ItemAdded += new CollectionChangeEventHandler<TCollectionItem>(Values_ItemAdded);
            _values.ItemChanged += new CollectionChangeEventHandler<TCollectionItem>(Values_ItemChanged);
            _values.ItemRemoved += new CollectionChangeEventHandler<TCollectionItem>(Values_ItemRemoved);
        }



    }
}
