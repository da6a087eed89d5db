using System;
using System.Collections;
using System.Collections.Generic;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Model;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Model
{
    /// <summary> Класс для хранения и доступа к коллекции объектов, поддерживающей запись. </summary>
    /// <typeparam name="TItem">Тип объектов коллекции.</typeparam>
    public class WritableDocumentCollectionBase<TItem> : IDocumentCollection<TItem>
        where TItem : class, IDocumentObject
    {
        /// <summary>
        /// Values enumerate in ascending id order; the list also serves as the lock object.
        /// </summary>
        SortedList<int, TItem> _items = new SortedList<int, TItem>(); // Список

        private bool _isInitialized; // Данные инициализированы
        /// <summary> Данные инициализированы. </summary>
        public bool IsInitialized { get { return _isInitialized; } }

        /// <summary>
        /// Set while Initialize handlers run, so they may call Add without re-entering
        /// initialization.
        /// </summary>
        private bool _isInitializing; // Инициализация данных

        /// <summary> Событие, вызываемое, при необходимости инициализации. </summary>
        public event EventHandler Initialize; 

        /// <summary> Количество объектов в коллекции. </summary>
        public int Count
        {
            get
            {
                AssertInitialized();
                lock (_items)
                {
                    return _items.Count;
                }
            }
        }

        /// <summary> Проверить принадлежность. </summary>
        /// <param name="item">Объект.</param>
        /// <returns>Признак того, что объект принадлежит коллекции.</returns>
        public bool Contains(TItem item)
        {
            AssertInitialized();
            lock (_items)
            {
                return _items.ContainsValue(item);
            }
        }

        /// <summary> Вызывается после добавления объекта. </summary>
        public event CollectionChangeEventHandler<TItem> ItemAdded;

        private void OnItemAdded(TItem item)
        {
            if (ItemAdded != null)
                ItemAdded(this, new CollectionChangeEventArgs<TItem>(item));
        }

        /// <summary> Вызывается перед изменением объекта. </summary>
        public event CollectionChangeEventHandler<TItem> ItemChanged; 
        
        private void OnItemChanged(TItem item)
        {
            if (ItemChanged != null)
                ItemChanged(this, new CollectionChangeEventArgs<TItem>(item));
        }

        /// <summary>  Вызывается после удаления объекта. </summary>
        public event CollectionChangeEventHandler<TItem> ItemRemoved;

        private void OnItemRemoved(TItem item)
        {
            if (ItemRemoved != null)
                ItemRemoved(this, new CollectionChangeEventArgs<TItem>(item));
        }

        public IEnumerator<TItem> GetEnumerator()
        {
            AssertInitialized();
            // The enumerator walks a copy taken under the lock, so an Add or Remove during
            // iteration does not affect it.
            lock (_items)
            {
                return new List<TItem>(_items.Values).GetEnumerator();
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary> Проверить инициализацию. </summary>
        private void AssertInitialized()
        {
            // Checked once outside the lock and again inside, so concurrent readers run Initialize
            // only once.
            if (_isInitialized) return;
            lock (_items)
            {
                if (_isInitialized) return;
                // Any read from inside an Initialize handler throws instead of recursing.
                if (_isInitializing) throw new SystemException("Повторный вызов инициализации");
                _isInitializing = true;
                try
                {
                    var initHandler = Initialize;
                    if (initHandler != null) initHandler(this, EventArgs.Empty);
                }
                finally
                {
                    // If the handler throws, _isInitialized stays false and a later read retries.
                    _isInitializing = false;
                }
                // Marked initialized even with no handler attached, leaving the collection empty.
                _isInitialized = true;
            }
        }

        /// <summary> Добавить объект. </summary>
        /// <param name="id">Идентификатор.</param>
        /// <param name="item">Добавляемый объект.</param>
        /// <returns>Признак того, что объект добавлен.</returns>
        public bool Add(int id, TItem item)
        {
            if (!_isInitialized && !_isInitializing) AssertInitialized();
            lock (_items)
            {
                // Duplicate ids are refused and the existing item kept; the result is false.
                if (_items.ContainsKey(id)) return false;
                _items.Add(id, item);
                item.Changed += Item_Changed;
            }
            // Events are raised outside the lock so handlers can call back into the collection.
            OnItemAdded(item);
            return true;
        }

        /// <summary> Удалить объект из коллекции. </summary>
        /// <param name="id">Идентификатор объекта.</param>
        /// <returns>Признак удаления объекта.</returns>
        public bool Remove(int id)
        {
            // Removal does not trigger initialization; before it the call returns false.
            TItem item;
            lock (_items)
            {
                if (!_items.ContainsKey(id)) return false;
                item = _items[id];
                item.Changed -= Item_Changed;
                _items.Remove(id);
            }
            OnItemRemoved(item);
            return true;
        }

        /// <summary> Проверить наличие объекта с заданным ключом. </summary>
        /// <param name="id">Идентификатор объекта.</param>
        /// <returns>Признак наличия объекта в коллекции.</returns>
        public bool ContainsId(int id)
        {
            AssertInitialized();
            lock (_items)
            {
                return _items.ContainsKey(id);
            }
        }

        /// <summary> Объект по идентификатору. </summary>
        /// <param name="id">Идентификатор объекта.</param>
        public TItem this[int id]
        {
            get
            {
                AssertInitialized();
                lock (_items)
                {
                    // Returns null instead of throwing for an unknown id.
                    return !_items.ContainsKey(id) ? null : _items[id];
                }
            }
        }

        /// <summary> Получить объекты коллекции в виде массива. </summary>
        /// <returns>Массив объектов коллекции.</returns>
        public TItem[] ToArray()
        {
            AssertInitialized();
            lock (_items)
            {
                // A copy, so callers can iterate while the collection changes.
                return new List<TItem>(_items.Values).ToArray();
            }
        }

        private void Item_Changed(object sender, DocumentObjectChangedEventArgs e)
        {
            OnItemChanged((TItem)sender);
        }
    }
}
