using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Model
{
    /// <summary>
    /// Joins several document collections into one view. An item held by more than one source is
    /// listed only once.
    /// </summary>
    public class UnionDocumentCollectionBase<TItem> : IDocumentCollection<TItem>
        where TItem : IDocumentObject
    {
        private List<TItem> _items = new List<TItem>();
        private List<IDocumentCollection<TItem>> _collections = new List<IDocumentCollection<TItem>>();

        public void AddDocumentCollection(IDocumentCollection<TItem> collection)
        {
            // Records the collection, attaches its ItemAdded and ItemRemoved handlers and copies
            // the items it already holds into _items.
            _collections.Add(collection);
            collection.ItemAdded += Collection_ItemAdded;
            collection.ItemRemoved += Collection_ItemRemoved;
            foreach (TItem item in collection)
            {
                Collection_ItemAdded(collection, new CollectionChangeEventArgs<TItem>(item));
            }
        }

        public void AddDocumentContainer(IDocumentObjectContainer<TItem> container)
        {
            AddDocumentCollection(container.DocumentObjects);
        }

        private void Collection_ItemAdded(object sender, CollectionChangeEventArgs<TItem> e)
        {
            // An item that is already present in another source is not added again and does not
            // raise ItemAdded a second time.
            if (_items.Contains(e.Item))
            {
                return;
            }
            _items.Add(e.Item);
            e.Item.Changed += Item_Changed;
            OnItemAdded(e.Item);
        }

        private void Collection_ItemRemoved(object sender, CollectionChangeEventArgs<TItem> e)
        {
            // The item stays in the union while any other source still holds it. The collection
            // that raised the event is skipped, since it may still report the item during the
            // event.
            foreach (IDocumentCollection<TItem> collection in _collections)
            {
                if (!object.ReferenceEquals(collection, sender) && collection.Contains(e.Item))
                {
                    return;
                }
            }
            // The Changed handler is detached, so a removed item no longer raises ItemChanged.
            e.Item.Changed -= Item_Changed;
            _items.Remove(e.Item);
            OnItemRemoved(e.Item);
        }

        private void Item_Changed(object sender, DocumentObjectChangedEventArgs e)
        {
            OnItemChanged((TItem)sender);
        }

        /// <summary>
        /// Возвращает кол-во элементов в коллекции
        /// </summary>
        public int Count
        {
            get { return _items.Count; }
        }

        /// <summary>
        /// Возвращает признак того, что в коллекции содержится заданный элемент
        /// </summary>
        /// <param name="item">Элемент коллекции</param>
        public bool Contains(TItem item)
        {
            return _items.Contains(item);
        }


        /// <summary>
        /// Возникает при добавлении нового элемента в коллекцию
        /// </summary>
        public event CollectionChangeEventHandler<TItem> ItemAdded;

        private void OnItemAdded(TItem item)
        {
            if (ItemAdded != null)
            {
                ItemAdded(this, new CollectionChangeEventArgs<TItem>(item));
            }
        }

        /// <summary>
        /// Возникает при изменении элемента коллекции
        /// </summary>
        public event CollectionChangeEventHandler<TItem> ItemChanged;

        private void OnItemChanged(TItem item)
        {
            if (ItemChanged != null)
            {
                ItemChanged(this, new CollectionChangeEventArgs<TItem>(item));
            }
        }

        /// <summary>
        /// Возникает перед удалением элемента из  коллекции
        /// </summary>
        public event CollectionChangeEventHandler<TItem> ItemRemoved;

        private void OnItemRemoved(TItem item)
        {
            if (ItemRemoved != null)
            {
                ItemRemoved(this, new CollectionChangeEventArgs<TItem>(item));
            }
        }

        /// <summary>
        /// Возвращает массив всех элементов коллекции
        /// </summary>
        public TItem[] ToArray()
        {
            return _items.ToArray();
        }

        /// <summary>
        /// Возвращает перечислитель для последовательного чтения всех элементов коллекции
        /// </summary>
        public IEnumerator<TItem> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _items.GetEnumerator();
        }
    }
}
