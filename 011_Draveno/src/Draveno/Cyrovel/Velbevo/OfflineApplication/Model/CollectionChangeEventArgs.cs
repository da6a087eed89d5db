namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Model
{
    /// <summary>
    /// Аргументы события изменения в списке документа
    /// </summary>
    public class CollectionChangeEventArgs<TItem>
        where TItem : IDocumentObject
    {
        /// <summary>
        /// Изменённый элемент
        /// </summary>
        private TItem _item;

        /// <summary>
        /// Конструктор
        /// </summary>
        internal CollectionChangeEventArgs(TItem item)
        {
            // Internal constructor: only collections in this assembly raise these events.
            _item = item;
        }

        /// <summary>
        /// Изменённый элемент (для событий удаления полученный объект не будет иметь id)
        /// </summary>
        public TItem Item
        {
            get
            {
                return _item;
            }
        }
    }
}
