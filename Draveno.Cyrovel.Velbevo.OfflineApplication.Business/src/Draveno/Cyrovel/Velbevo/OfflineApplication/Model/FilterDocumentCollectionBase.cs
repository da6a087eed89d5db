using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Model;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Model
{
    /// <summary> Отфильтрованная коллекция объектов.
    /// </summary>
    public class FilterDocumentCollectionBase<TItem> : IDocumentCollection<TItem>
        where TItem : IDocumentObject
    {
        #region Поля

        /// <summary>Признак, инициализирована ли коллекция.
        /// </summary>
        private bool _isInitialized;

        /// <summary>Исходная коллекция.
        /// </summary>
        private IDocumentCollection<TItem> _source;

        /// <summary>Элементы отфильтрованной коллекции.
        /// </summary>
        private List<TItem> _items = new List<TItem>();

        /// <summary>Правила фильтрации.
        /// </summary>
        private IEnumerable<IFilterRule<TItem>> _rules;

        #endregion // Поля

        #region Статические методы

        /// <summary>Проверка элемента на соответствие правилам фильтрации - статический метод.
        /// </summary>
        public static bool Validate(TItem item, IEnumerable<IFilterRule<TItem>> rules)
        {
            // A null rule set lets every item through; rules run in order and the first failing
            // one rejects the item.
            if (rules != null)
                foreach (IFilterRule<TItem> rule in rules)
                    if (!rule.Validate(item)) return false;
            return true;
        }

        #endregion // Статические методы

        #region Конструктор

        /// <summary>Конструктор.
        /// </summary>
        public FilterDocumentCollectionBase(IDocumentCollection<TItem> source, params IFilterRule<TItem>[] rules)
        {
            // Rules are kept before the initial pass so that items already in the source are
            // filtered, not copied wholesale.
            _source = source;
            _rules = rules;
            
            //  подписываемся на изменение исходной коллекции
            foreach (TItem item in _source)
                Assert(item);

            // Subscribing after the initial pass means the source's own events cannot fire into a
            // half-built collection.
            source.ItemAdded   += Source_ItemAdded;
            source.ItemChanged += Source_ItemChanged;
            source.ItemRemoved += Source_ItemRemoved;

            if (_rules != null)
                SignRules();
        }

        #endregion // Конструктор

        #region Свойства

        /// <summary>Фильтры, которые могут быть отключены или включены программным образом.
        /// </summary>
        public IEnumerable<IFilterRule<TItem>> FilterRules
        {
            get { return _rules; }
            set
            {
                // Handlers are moved from the old rules to the new ones before the rebuild, so a
                // change in a replaced rule no longer triggers Update.
                UnsignRules();
                _rules = value;
                // The new rules are followed from here on, as the constructor's rules were.
                SignRules();
                Update();
            }
        }

        #endregion // Свойства

        #region Методы

        /// <summary>Если еще не инициализирована - провести инициализацию.
        /// </summary>
        private void AssertInitialized()
        {
            // Double-checked test: the lock is taken only while the flag is still false, and the
            // second test stops two threads from both running Update.
            if (_isInitialized) return;
            lock (_items)
            {
                if (_isInitialized) return;

                Update();

                _isInitialized = true;
            }
        }

        #region Методы, отвечающие за состав отфильтрованной коллекции

        /// <summary>Проверка, должен ли объект быть элементом отфильтрованной коллекции, и, в зависимости от результата, его добавление или удаление.
        /// </summary>
        /// <remarks>
        /// Возвращает true, если объект отфильтрованной коллекции, false - иначе.
        /// </remarks>
        private bool Assert(TItem item)
        {
            // Any item, in or out, is re-tested on every call; the result both moves it in or out
            // and tells the caller whether it stayed.
            bool result = Validate(item, _rules);
            if (result) Add(item);
            else Remove(item);

            return result;
        }

        /// <summary>Добавление объекта в отфильтрованную коллекцию.
        /// </summary>
        private void Add(TItem item)
        {
            // The Contains guard keeps membership unique and stops a second Changed handler being
            // attached to the same item.
            if (_items.Contains(item)) return;

            _items.Add(item);
            // Each member item is watched for its own changes so that an edit can move it out of
            // the filter.
            item.Changed += Item_Changed;
            
            OnItemAdded(item);
        }

        /// <summary>Удаление объекта из отфильтрованной коллекции.
        /// </summary>
        private void Remove(TItem item)
        {
            if (!_items.Contains(item)) return;

            // The handler is detached before removal so a removed item no longer drives this
            // collection.
            item.Changed -= Item_Changed;
            _items.Remove(item);

            OnItemRemoved(item);
        }

        #endregion // Методы, отвечающие за состав отфильтрованной коллекции

        #endregion // Методы

        #region Реализация IDocumentCollection<TItem>

        /// <summary>Количество элементов в коллекции.
        /// </summary>
        public int Count { get { return _items.Count; } }

        /// <summary>Определяет, находится ли указанный элемент в коллекции.
        /// </summary>
        public bool Contains(TItem item) { return _items.Contains(item); }

        #region Событие ItemAdded

        /// <summary>Добавлен элемент в коллекцию.
        /// </summary>
        public event CollectionChangeEventHandler<TItem> ItemAdded;

        /// <summary>Добавлен элемент в коллекцию.
        /// </summary>
        private void OnItemAdded(TItem item) 
        { 
            // Events are raised synchronously after the list is updated, so handlers already see
            // the new Count.
            if (ItemAdded != null) ItemAdded(this, new CollectionChangeEventArgs<TItem>(item)); 
        }

        #endregion // Событие ItemAdded

        #region Событие ItemChanged

        /// <summary>Изменен элемент коллекции.
        /// </summary>
        public event CollectionChangeEventHandler<TItem> ItemChanged;

        /// <summary>Изменен элемент коллекции.
        /// </summary>
        private void OnItemChanged(TItem item) 
        { 
            if (ItemChanged != null) ItemChanged(this, new CollectionChangeEventArgs<TItem>(item)); 
        }

        #endregion // Событие ItemChanged

        #region Событие ItemRemoved

        /// <summary>Удален элемент из коллекции.
        /// </summary>
        public event CollectionChangeEventHandler<TItem> ItemRemoved;

        /// <summary>Удален элемент из коллекции.
        /// </summary>
        private void OnItemRemoved(TItem item) 
        { 
            if (ItemRemoved != null) ItemRemoved(this, new CollectionChangeEventArgs<TItem>(item)); 
        }

        #endregion // Событие ItemRemoved

        /// <summary>Копируем текущее состояние коллекции в массив (TItem[]).
        /// </summary>
        public TItem[] ToArray() { return _items.ToArray(); }

        /// <summary>Создает перечислитель, осуществляющий перебор объектов коллекции.
        /// </summary>
        public IEnumerator<TItem> GetEnumerator() { return _items.GetEnumerator(); }

        /// <summary>Создает перечислитель, осуществляющий перебор объектов коллекции.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator() { return _items.GetEnumerator(); }

        #endregion // Реализация IDocumentCollection<TItem>

        #region Обработка событий исходной коллекции

        /// <summary>Обработка события добавления элемента в исходную коллекцию.
        /// </summary>
        private void Source_ItemAdded(object sender, CollectionChangeEventArgs<TItem> e)
        {
            // Filtering is applied here too, so this collection only ever gets the source items
            // that pass its rules.
            Assert(e.Item);
        }

        /// <summary>Обработка события изменения элемента исходной коллекции.
        /// </summary>
        private void Source_ItemChanged(object sender, CollectionChangeEventArgs<TItem> e)
        {
            // A source change can bring an item in as well as drop it; Assert handles both
            // directions.
            Assert(e.Item);
        }

        /// <summary>Обработка события удаления элемента из исходной коллекции.
        /// </summary>
        private void Source_ItemRemoved(object sender, CollectionChangeEventArgs<TItem> e)
        {
            // No rule check is needed: an item gone from the source must leave the filtered view
            // whatever the rules say.
            Remove(e.Item);
        }

        #endregion // Обработка событий исходной коллекции

        #region Обработка событий элементов коллекции

        /// <summary>Обработка события изменения элемента коллекции.
        /// </summary>
        private void Item_Changed(object sender, DocumentObjectChangedEventArgs e)
        {
            // The sender is cast to TItem; this handler is only attached in Add, so the sender is
            // always a member item.
            TItem item = (TItem)sender;
            
            // ItemChanged is raised only when the item still passes; a failing item raises
            // ItemRemoved through Assert instead.
            if (Assert(item)) OnItemChanged(item);
        }

        #endregion // Обработка событий элементов коллекции

        #region Обработка событий правил фильтрации

        /// <summary>Обновить состав элементов коллекции.
        /// </summary>
        private void Update()
        {
            //  удаляем те элементы, которые больше не подходят
            // !!! по ходу удаления - элементы могут убираться из _items
            // по-этому идем по индексу i от конца  !!!
            for (int i = _items.Count - 1; i >= 0; i--)
                Assert(_items[i]);

            //  добавляем элементы
            foreach (TItem item in _source)
                Assert(item);          
        }

        /// <summary>Подписка на события FilterRule.Changed.
        /// </summary>
        private void SignRules()
        {
            // Throws if _rules is null, since foreach over a null sequence fails.
            foreach (IFilterRule<TItem> rule in _rules)
                rule.Changed += Rule_Changed;
        }

        /// <summary>Отписка от событий FilterRule.Changed.
        /// </summary>
        private void UnsignRules()
        {
            foreach (IFilterRule<TItem> rule in _rules)
                rule.Changed -= Rule_Changed;
        }

        /// <summary>Обработка события Changed объекта IFilterRule.
        /// </summary>
        private void Rule_Changed(object sender, EventArgs e)
        {
            // Any rule change rebuilds membership: items that fail are dropped first, then every
            // source item is tested again.
            Update();
        }

        #endregion // Обработка событий правил фильтрации        

        #region Реализация IDocumentCollection<TItem>

        /// <summary>Получить элемент по индексу.
        /// </summary>
        /// <remarks>
        /// Несовместимо с принципом реализации коллекций, но крайне удобно.
        /// </remarks>
        public TItem this[int idx]
        {
            get 
            {
                // Only the upper bound is checked here; for a negative index the loop below runs
                // once and returns the first item.
                if (idx >= _items.Count)
                    throw new IndexOutOfRangeException();

                using(var enumerator = _items.GetEnumerator())
                {
                    int i = 0;
                    // The enumerator is advanced idx+1 times, so the element at idx is Current;
                    // for idx 2 it moves three times.
                    do {
                        enumerator.MoveNext();
                        i++;
                    } while(i <= idx);

                    return enumerator.Current;
                }
            }
        }

        #endregion // Реализация IDocumentCollection<TItem>
    }
}
