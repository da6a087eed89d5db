using System.ComponentModel;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Model;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Model
{
    /// <summary>
    /// Аргументы.
    /// </summary>
    /// <typeparam name="TItem"> Тип item`а коллекции. </typeparam>
    public delegate void CollectionChangeEventHandler<TItem>(object sender, CollectionChangeEventArgs<TItem> e)
        where TItem : IDocumentObject;

    /// <summary>
    /// Аргументы.
    /// </summary>
    public delegate void DocumentObjectCancelEventHandler(object sender, DocumentObjectCancelEventArgs e);

    /// <summary>
    /// Аргументы
    /// </summary>
    public delegate void DocumentObjectChangedEventHandler(object sender, DocumentObjectChangedEventArgs e);

    /// <summary>
    /// Делегат для выполнения операций над документ объектом.
    /// </summary>
    /// <typeparam name="TItem"> Тип item`а. </typeparam>
    /// <param name="item"> Элемент. </param>
    public delegate void DocumentObjectDelegate<TItem>(TItem item)
        where TItem : IDocumentObject;

    /// <summary>
    /// Аргументы.
    /// </summary>
    public delegate void DocumentObjectDeleteEventHandler(object sender, DocumentObjectDeleteEventArgs e);

    /// <summary>
    /// Аргументы
    /// </summary>
    public delegate void DocumentObjectEventHandler(object sender, DocumentObjectEventArgs e);

    /// <summary>
    /// Документ коллекция.
    /// </summary>
    /// <typeparam name="TItem"> Тип item`а коллекции. Только <see cref="Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Model.IDocumentObject"/>--наследники </typeparam>
    public interface IDocumentCollection<TItem> : System.Collections.Generic.IEnumerable<TItem>
        where TItem : IDocumentObject
    {
        #region Свойства

        /// <summary>
        /// Gets Count.
        /// </summary>
        int Count { get; }

        #endregion

        #region Методы

        /// <summary>
        /// Contains.
        /// </summary>
        /// <param name="item"> Элемент. </param>
        /// <returns> The contains. </returns>
        bool Contains(TItem item);

        /// <summary>
        /// To array.
        /// </summary>
        /// <returns> Массив элементов. </returns>
        TItem[] ToArray();

        #endregion

        #region Хэндлеры

        /// <summary>
        /// Item added.
        /// </summary>
        event CollectionChangeEventHandler<TItem> ItemAdded;

        /// <summary>
        /// Item changed.
        /// </summary>
        event CollectionChangeEventHandler<TItem> ItemChanged;

        /// <summary>
        /// Item removed.
        /// </summary>
        event CollectionChangeEventHandler<TItem> ItemRemoved;

        #endregion

    }

    /// <summary>
    /// Свойства.
    /// </summary>
    /// <typeparam name="TItem"> Тип item`а. </typeparam>
    public interface IDocumentObjectContainer<TItem>
        where TItem : IDocumentObject
    {
        /// <summary>
        ///Document objects.
        /// </summary>
        IDocumentCollection<TItem> DocumentObjects { get; }
    }

    /// <summary>
    /// The FilterRule interface.
    /// </summary>
    /// <typeparam name="TItem">Тип объекта к каторому применяется фильтр</typeparam>
    public interface IFilterRule<TItem>
    {
        /// <summary>
        /// Validate.
        /// </summary>
        /// <param name="item"> Элемент. </param>
        /// <returns> The System.Boolean. </returns>
        bool Validate(TItem item);

        /// <summary>
        /// Changed.
        /// </summary>
        event System.EventHandler Changed;
    }

    /// <summary>
    /// A named setting that can be stored as a string. Deserialize must accept whatever Serialize
    /// produced.
    /// </summary>
    public interface ISetting : IDocumentObject
    {
        string Code{get;}

        string Name{get;}

        string Serialize();

        void Deserialize(string data);
    }
}
