using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Model;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Model
{
    /// <summary> Расширеные аргументы события, содержащие отменяемость. </summary>
    public class DocumentObjectCancelEventArgs : DocumentObjectEventArgs
    {
        private bool _cancel = false;

        /// <summary> Отмена действия. </summary>
        public bool Cancel
        {
            get
            {
                return _cancel;
            }
            set
            {
                _cancel = value;
            }
        }

        /// <summary> Конструктор. </summary>
        /// <param name="obj">Уведомитель события.</param>
        /// <param name="cancel">Отменяемость.</param>
        public DocumentObjectCancelEventArgs(IDocumentObject obj, bool cancel) : base(obj)
        {
            _cancel = cancel;
        }
    }
}
