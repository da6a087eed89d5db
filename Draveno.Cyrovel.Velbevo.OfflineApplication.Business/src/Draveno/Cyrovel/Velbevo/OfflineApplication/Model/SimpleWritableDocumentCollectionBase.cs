using System.Collections;
using System.Collections.Generic;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Model;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Model
{
    /// <summary>
    /// Unkeyed, unsynchronised list variant with no lazy initialization; items are compared with
    /// Contains, so duplicates by equality are refused.
    /// </summary>
    public class SimpleWritableDocumentCollectionBase<TItem> : IDocumentCollection<TItem> 
        where TItem : class, IDocumentObject
    {
        /// <summary>
        /// Элементы списка
        /// </summary>
        private List<TItem> _items = new List<TItem>();
        
        #region IDocumentCollection<TItem> Members
        
        /// <summary>
        /// Получить количество элементов в списке
        /// </summary>
        public int Count
        {
            get
            {
                return _items.Count;
            }
        }
        
        /// <summary>
        /// Проверка принадлежности элемента к списку
        /// </summary>
        /// <param name="item">элемент</param>
        public bool Contains(TItem item)
        {
            return _items.Contains(item);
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
            return _items.GetEnumerator();
        }

        #endregion

        #region IEnumerable<TItem> Members
        
        /// <summary>
        /// Получает перечислитель для выполнения цикла по коллекции
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        #endregion

        /// <summary>
        /// Добавление элемента в список
        /// </summary>
        public bool Add(TItem item)
        {
            // Adding an item already present returns false and raises no event.
            if (_items.Contains(item))
            {
                return false;
            }

            _items.Add(item);

            // Subscription ties item changes to ItemChanged until the item is removed.
            item.Changed += Item_Changed;

            OnItemAdded(item);

            return true;
        }

        /// <summary>
        /// Удаление элемента из списка
        /// </summary>
        public bool Remove(TItem item)
        {
            if (!_items.Contains(item))
            {
                return false;
            }

            // Unsubscribed before removal so a removed item no longer raises ItemChanged for this
            // list.
            item.Changed -= Item_Changed;

            _items.Remove(item);

            OnItemRemoved(item);

            return true;
        }

        #region Управление изменениями

        /// <summary>
        /// Конвертация в массив
        /// </summary>
        public TItem[] ToArray()
        {
            // Returns a copy, so changes to the array do not alter the list.
            return _items.ToArray();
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
