using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Model
{
    /// <summary>
    /// Объект документа, сообщающий о своем изменении и удалении
    /// </summary>
    public interface IDocumentObject
    {
        /// <summary>
        /// Объект изменен
        /// </summary>
        event DocumentObjectChangedEventHandler Changed;

        /// <summary>
        /// Объект удален
        /// </summary>
        event DocumentObjectDeleteEventHandler Delete;
    }
}
