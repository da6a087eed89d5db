using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Model;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Model
{
    /// <summary> Аргументы для событий коллекции IDocumentCollection. </summary>
    /// <typeparam name="TItem">Тип объектов коллекции.</typeparam>
    public class CollectionChangeEventArgs<TItem>
        where TItem : IDocumentObject
    {
        private TItem _item;

        /// <summary> Объект. </summary>
        public TItem Item { get { return _item; } }

        /// <summary> Конструктор. </summary>
        /// <param name="item">Объект.</param>
        internal CollectionChangeEventArgs(TItem item)
        {
            _item = item;
        }
    }
}
