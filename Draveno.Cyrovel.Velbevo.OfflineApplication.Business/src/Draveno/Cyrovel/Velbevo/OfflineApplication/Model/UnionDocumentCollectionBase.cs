/*
 * Presents several document collections as one and holds each object once, however many sources
 * contain it. The current objects of each added source are replayed through the same handler that
 * serves its later ItemAdded events. After that, the union follows additions to and removals from
 * its sources. An object stays until no source still contains it, and each object's own Changed
 * event is passed on as ItemChanged. All events are raised synchronously, by direct calls on the
 * thread that changed the source.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Model;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Model
{
    /// <summary> Общий класс для объединения набора коллекций. </summary>
    /// <typeparam name="TItem">Тип элементов.</typeparam>
    public class UnionDocumentCollectionBase<TItem> : IDocumentCollection<TItem>
        where TItem : IDocumentObject
    {
        /// <summary>
        /// Holds the union's contents in the order objects were first seen, with each object held
        /// once.
        /// </summary>
        private List<TItem> _items = new List<TItem>();
        private List<IDocumentCollection<TItem>> _collections = new List<IDocumentCollection<TItem>>();

        /// <summary> Добавить коллекцию. </summary>
        /// <param name="collection">Добавляемая коллекция.</param>
        public void AddDocumentCollection(IDocumentCollection<TItem> collection)
        {
            // Existing items go through Collection_ItemAdded, so ItemAdded fires for each one not
            // already in the union.
            _collections.Add(collection);
            foreach (TItem item in collection)
            {
                Collection_ItemAdded(collection, new CollectionChangeEventArgs<TItem>(item));
            }
            // Only add and remove are subscribed on the source. Item changes come from each
            // object's Changed event, hooked in Collection_ItemAdded, which gives one relay per
            // object even when several sources hold it.
            collection.ItemAdded += Collection_ItemAdded;
            collection.ItemRemoved += Collection_ItemRemoved;
        }

        /// <summary> Добавить коллекцию. </summary>
        /// <param name="container">Добавляемая коллекция.</param>
        public void AddDocumentContainer(IDocumentObjectContainer<TItem> container)
        {
            AddDocumentCollection(container.DocumentObjects);
        }

        private void Collection_ItemAdded(object sender, CollectionChangeEventArgs<TItem> e)
        {
            // An object already present through another source is skipped, so it is counted once
            // and its Changed handler is attached only once.
            if (_items.Contains(e.Item)) return;
            _items.Add(e.Item);
            e.Item.Changed += Item_Changed;
            OnItemAdded(e.Item);
        }

        private void Collection_ItemRemoved(object sender, CollectionChangeEventArgs<TItem> e)
        {
            // Removal waits while any other source still holds the object. With an object in A and
            // B, removing it from A changes nothing; removing it from B afterward drops it and
            // raises ItemRemoved.
            foreach (IDocumentCollection<TItem> ic in _collections)
            {
                if (ic != sender && ic.Contains(e.Item)) return;
            }
            // Unhooking Changed together with the removal stops a removed object from raising
            // ItemChanged on the union.
            e.Item.Changed -= Item_Changed;
            _items.Remove(e.Item);
            OnItemRemoved(e.Item);
        }

        private void Item_Changed(object sender, DocumentObjectChangedEventArgs e)
        {
            // The sender is cast to TItem, so Changed must be raised with the object itself as
            // sender.
            OnItemChanged((TItem)sender);
        }

        /// <summary> Количество объектов. </summary>
        public int Count
        {
            get
            {
                return _items.Count;
            }
        }

        /// <summary> Проверить принадлежность. </summary>
        /// <param name="item">Объект.</param>
        /// <returns>Признак того, что объект принадлежит коллекции.</returns>
        public bool Contains(TItem item)
        {
            return _items.Contains(item);
        }

        /// <summary> Вызывается после добавления объекта. </summary>
        public event CollectionChangeEventHandler<TItem> ItemAdded;

        private void OnItemAdded(TItem item)
        {
            if (ItemAdded != null)
            {
                ItemAdded(this, new CollectionChangeEventArgs<TItem>(item));
            }
        }

        /// <summary> Вызывается перед изменением объекта. </summary>
        public event CollectionChangeEventHandler<TItem> ItemChanged;

        private void OnItemChanged(TItem item)
        {
            if (ItemChanged != null)
            {
                ItemChanged(this, new CollectionChangeEventArgs<TItem>(item));
            }
        }

        /// <summary> Вызывается после удаления объекта. </summary>
        public event CollectionChangeEventHandler<TItem> ItemRemoved;

        private void OnItemRemoved(TItem item)
        {
            if (ItemRemoved != null)
            {
                ItemRemoved(this, new CollectionChangeEventArgs<TItem>(item));
            }
        }

        /// <summary> Получить объекты коллекции в виде массива. </summary>
        /// <returns>Массив объектов коллекции.</returns>
        public TItem[] ToArray()
        {
            return _items.ToArray();
        }

        public IEnumerator<TItem> GetEnumerator()
        {
            // This returns the live list's enumerator, so if a source adds or removes an item
            // during a foreach over the union, the next MoveNext throws InvalidOperationException.
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _items.GetEnumerator();
        }
    }
}
