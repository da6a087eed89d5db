namespace OfflineApplication.Business.Model
{
    /// <summary>
    /// Объект вида, ассоциированного с данным контроллером, умеющий устанавливать привязку к документу
    /// </summary>
    public interface IViewControlAny
    {
        /// <summary>
        /// Установка привязки представления к документу
        /// </summary>
        /// <param name="documentObject">Документ</param>
        void SetDocumentObject(Draveno.Cyrovel.Velbevo.OfflineApplication.Model.IDocumentObject documentObject);
    }

    /// <summary>
    /// Объект вида, ассоциированного с данным контроллером, умеющий устанавливать привязку к документу определенного типа
    /// </summary>
    /// <typeparam name="TDocumentObject">Тип документа</typeparam>
    public interface IViewControl<TDocumentObject> : IViewControlAny where TDocumentObject : Draveno.Cyrovel.Velbevo.OfflineApplication.Model.IDocumentObject
    {
        /// <summary>
        /// Документ, к которому привязано представление
        /// </summary>
        TDocumentObject DocumentObject { get; }
    }
}
