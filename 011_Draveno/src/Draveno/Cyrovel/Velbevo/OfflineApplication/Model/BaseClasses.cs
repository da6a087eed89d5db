using System.Collections.Generic;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Data;
using Iesi.Collections.Generic;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Model
{
    /// <summary>
    /// Raised by document collections with the affected item; the item must be a document object.
    /// </summary>
    public delegate void CollectionChangeEventHandler<TItem>(object sender, CollectionChangeEventArgs<TItem> e) where TItem : IDocumentObject;

    public delegate void DocumentObjectCancelEventHandler(object sender, DocumentObjectCancelEventArgs e);

    public delegate void DocumentObjectChangedEventHandler(object sender, DocumentObjectChangedEventArgs e);

    public delegate void DocumentObjectDelegate<TItem>(TItem item) where TItem : IDocumentObject;

    public delegate void DocumentObjectDeleteEventHandler(object sender, DocumentObjectDeleteEventArgs e);

    public delegate void DocumentObjectEventHandler(object sender, DocumentObjectEventArgs e);

    /// <summary>
    /// Фильтр.
    /// </summary>
    /// <typeparam name="TItem">Тип объекта для которого применяется фильтр.</typeparam>
    public interface IFilterRule<TItem>
    {
        /// <summary>
        /// Валидирует объект по фильтру.
        /// </summary>
        /// <param name="item">Проверяемый объект.</param>
        /// <returns>Проходит фильтр или нет.</returns>
        bool Validate(TItem item);

        /// <summary>
        /// Событие для уведомления об изменении.
        /// </summary>
        event System.EventHandler Changed;
    }


    /// <summary>
    /// Коллекция с возможностью отслеживания событий.
    /// </summary>
    /// <typeparam name="TItem">Тип объектов, размещаемых в коллекции.</typeparam>
    public interface IDocumentCollection<TItem> : IEnumerable<TItem> where TItem : IDocumentObject
    {
        /// <summary>
        /// Определяет имеет ли коллекция указанный объект.
        /// </summary>
        /// <param name="item">Проверяемый объект.</param>
        /// <returns>true если имеется указанный объект.</returns>
        bool Contains(TItem item);

        /// <summary>
        /// Количество объектов в коллекции.
        /// </summary>
        int Count { get; }

        /// <summary>
        /// Инвокается когда объект был добавлен в коллекцию.
        /// </summary>
        event CollectionChangeEventHandler<TItem> ItemAdded;

        /// <summary>
        /// Инвокается когда объект в коллекции был изменён.
        /// </summary>
        event CollectionChangeEventHandler<TItem> ItemChanged;

        /// <summary>
        /// Инвокается когда объект был удалён из коллекции.
        /// </summary>
        event CollectionChangeEventHandler<TItem> ItemRemoved;

        /// <summary>
        /// Returns an array, so callers can iterate it while the collection changes.
        /// </summary>
        TItem[] ToArray();
    }


    /// <summary>
    /// Документиный объект.
    /// </summary>
    public interface IDocumentObject
    {
        /// <summary>
        /// Вызывается при изменении документного объекта.
        /// </summary>
        event DocumentObjectChangedEventHandler Changed;

        /// <summary>
        /// Вызывается при удалении документного объекта.
        /// </summary>
        event DocumentObjectDeleteEventHandler Delete;
    }

    /// <summary>
    /// Контейнер документиных объектов.
    /// </summary>
    /// <typeparam name="TItem">Тип содержимого.</typeparam>
    public interface IDocumentObjectContainer<TItem> where TItem : IDocumentObject
    {
        /// <summary>
        /// Документиные объекты в контейнере.
        /// </summary>
        IDocumentCollection<TItem> DocumentObjects { get; }
    }

    /// <summary>
    /// Настройка.
    /// </summary>
    public interface ISetting : IDocumentObject
    {
        /// <summary>
        /// Код опции.
        /// </summary>
        string Code { get; }

        /// <summary>
        /// Имя опции.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Сериализировать опцию в строку.
        /// </summary>
        /// <returns>Состояние в строковом представлении.</returns>
        string Serialize();

        /// <summary>
        /// Десериализировать опцию из готовой строки.
        /// </summary>
        /// <param name="data">Строковое представление настройки, обычно строка в XML.</param>
        void Deserialize(string data);
    }
}
