using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Model;

namespace OfflineApplication.Business.Model
{
    /// <summary>
    /// Контрол умеющий отображать IDocumentObject тип содержимого не неизвестен
    /// </summary>
    public interface IViewControlAny
    {
        /// <summary>
        /// Binds a document object whose type the caller does not know. Implementations decide
        /// which types they accept.
        /// </summary>
        void SetDocumentObject(IDocumentObject documentObject);
    }

    /// <summary>
    /// Контрол можно привязать к типизированному IDocumentObject
    /// </summary>
    /// <typeparam name="TDocumentObject">Тип привязки</typeparam>
    public interface IViewControl<TDocumentObject> : IViewControlAny
        where TDocumentObject : IDocumentObject
    {
        /// <summary>
        /// Типизированный IDocumentObject
        /// </summary>
        TDocumentObject DocumentObject { get; }
    }
}
