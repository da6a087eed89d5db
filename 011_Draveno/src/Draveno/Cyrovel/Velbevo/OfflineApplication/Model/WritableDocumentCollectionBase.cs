using System;
using System.Collections;
using System.Collections.Generic;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Model
{
    /// <summary>
    /// Keyed collection of document objects, sorted by integer id and filled lazily through the
    /// Initialize event on first read.
    /// </summary>
    public class WritableDocumentCollectionBase<TItem> : IDocumentCollection<TItem> where TItem : class, IDocumentObject
    {
        /// <summary>
        /// Элементы списка
        /// </summary>
        private SortedList<int, TItem> _items = new SortedList<int, TItem>();

        /// <summary>
        /// Состояние: инициализированы ли объекты документа
        /// </summary>
        private bool _isInitialized;

        /// <summary>
        /// Состояние: идут ли в данный момент события загрузки объектов
        /// </summary>
        private bool _isInitializing;

        /// <summary>
        /// Событие инициализации
        /// </summary>
        public event EventHandler Initialize;

        /// <summary>
        /// Состояние: инициализированы ли объекты документа
        /// </summary>
        public bool IsInitialized
        {
            get
            {
                return _isInitialized;
            }
        }

        #region IDocumentCollection<TItem> Members

        /// <summary>
        /// Получить количество элементов в списке
        /// </summary>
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

        /// <summary>
        /// Проверка принадлежности элемента к списку
        /// </summary>
        /// <param name="item">элемент</param>
        public bool Contains(TItem item)
        {
            AssertInitialized();

            lock (_items)
            {
                return _items.ContainsValue(item);
            }
        }

        /// <summary>
        /// Событие добавления нового элемента в список
        /// </summary>
        public event CollectionChangeEventHandler<TItem> ItemAdded;

        /// <summary>
        /// Событие добавления нового элемента в список
        /// </summary>
        private void OnItemAdded(TItem item)
        {
            if (ItemAdded != null)
            {
                ItemAdded(this, new CollectionChangeEventArgs<TItem>(item));
            }
        }

        /// <summary>
        /// Событие при изменении элемента
        /// </summary>
        public event CollectionChangeEventHandler<TItem> ItemChanged;

        /// <summary>
        /// Событие при изменении элемента
        /// </summary>
        private void OnItemChanged(TItem item)
        {
            if (ItemChanged != null)
            {
                ItemChanged(this, new CollectionChangeEventArgs<TItem>(item));
            }
        }

        /// <summary>
        /// Событие удаления элемента из списка
        /// </summary>
        public event CollectionChangeEventHandler<TItem> ItemRemoved;


        /// <summary>
        /// Событие удаления элемента из списка
        /// </summary>
        private void OnItemRemoved(TItem item)
        {
            if (ItemRemoved != null)
            {
                ItemRemoved(this, new CollectionChangeEventArgs<TItem>(item));
            }
        }

        #endregion

        #region IEnumerable<TItem> Members

        /// <summary>
        /// Получает перечислитель для выполнения цикла по коллекции
        /// </summary>
        public IEnumerator<TItem> GetEnumerator()
        {
            AssertInitialized();

            // The enumerator walks a copy taken under the lock, so an Add or Remove
            // during iteration does not affect it.
            lock (_items)
            {
                return new List<TItem>(_items.Values).GetEnumerator();
            }
        }

        #endregion

        #region IEnumerable<TItem> Members

        /// <summary>
        /// Получает перечислитель для выполнения цикла по коллекции
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        /// <summary>
        /// Гарантировать, что список объектов является загруженным
        /// </summary>
        private void AssertInitialized()
        {
            // Проверка состояния инициализации (один раз без блокировок, для быстроты)
            if (_isInitialized)
            {
                // Всё уже в порядке
                return;
            }

            // Проверка состояния инициализации (в блоке синхронизации)
            lock (_items)
            {
                // Re-checked inside the lock because another thread may have finished
                // initialization while this one waited.
                if (_isInitialized)
                {
                    // Пока ждали блокировки, список добавился случайно уже в другом потоке
                    return;
                }

                // An Initialize handler that reads the collection would re-enter here; this stops
                // endless recursion instead of returning a half-filled list.
                if (_isInitializing)
                {
                    // Была запущена инициализация внутри обработки содержимого
                    throw new SystemException("Повторный вызов инициализации");
                }
                // Set before raising Initialize so that Add, called from the handler, skips the
                // initialization check and can fill the list.
                _isInitializing = true;

                try
                {
                    // Вызов события инициализации
                    if (Initialize != null)
                    {
                        Initialize(this, EventArgs.Empty);
                    }
                }
                finally
                {
                    // If the handler throws, _isInitialized stays false and a later read retries.
                    _isInitializing = false;
                }

                _isInitialized = true;
            }
        }

        /// <summary>
        /// Добавление элемента в список
        /// </summary>
        public bool Add(int id, TItem item)
        {
            // During initialization Add must not call AssertInitialized, which would throw on the
            // re-entrant call.
            if (!_isInitialized && !_isInitializing)
            {
                AssertInitialized();
            }

            lock (_items)
            {
                // A duplicate id leaves the existing item in place and reports false without
                // raising ItemAdded.
                if (_items.ContainsKey(id))
                {
                    return false;
                }

                _items.Add(id, item);

                // Subscribing lets item edits surface as ItemChanged; Remove unsubscribes so
                // removed items stop raising it.
                item.Changed += Item_Changed;
            }

            // Raised outside the lock so handlers that read the collection do not run while it is
            // held.
            OnItemAdded(item);

            return true;
        }

        /// <summary>
        /// Удаление элемента из списка
        /// </summary>
        public bool Remove(int id)
        {
            // Remove does not trigger initialization, so on an unloaded collection it always
            // returns false.
            TItem removedItem;

            lock (_items)
            {
                if (!_items.ContainsKey(id))
                {
                    return false;
                }

                removedItem = _items[id];

                removedItem.Changed -= Item_Changed;

                _items.Remove(id);
            }

            // Raised after the lock is released, with the item already gone from the list.
            OnItemRemoved(removedItem);

            return true;
        }

        /// <summary>
        /// Проверка принадлежности объекта к списку
        /// </summary>
        public bool ContainsId(int id)
        {
            AssertInitialized();

            lock (_items)
            {
                return _items.ContainsKey(id);
            }
        }

        /// <summary>
        /// Получение объекта по идентификатору
        /// </summary>
        public TItem this[int id]
        {
            get
            {
                AssertInitialized();

                lock (_items)
                {
                    // Returns null for an unknown id rather than throwing.
                    return _items.ContainsKey(id) ? _items[id] : null;
                }
            }
        }

        #region Управление изменениями

        /// <summary>
        /// Конвертация в массив
        /// </summary>
        public TItem[] ToArray()
        {
            AssertInitialized();

            lock (_items)
            {
                // Copies the values under the lock so callers get a snapshot that later changes do
                // not affect.
                return new List<TItem>(_items.Values).ToArray();
            }
        }

        #endregion

        /// <summary>
        /// Обработчик события изменения объекта
        /// </summary>
        private void Item_Changed(object sender, DocumentObjectChangedEventArgs e)
        {
            OnItemChanged((TItem)sender);
        }
    }
}
