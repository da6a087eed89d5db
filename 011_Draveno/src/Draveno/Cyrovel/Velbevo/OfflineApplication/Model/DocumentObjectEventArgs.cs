using System;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Model
{
    /// <summary>
    /// Параметры событий объектов документа.
    /// </summary>
    public class DocumentObjectEventArgs : EventArgs
    {
        private IDocumentObject _object;
        /// <summary>
        /// Получает объект, с которым связано событие.
        /// </summary>
        public IDocumentObject Object { get { return _object; } }

        /// <summary>
        /// The object may be null; nothing here checks it.
        /// </summary>
        public DocumentObjectEventArgs(IDocumentObject obj)
        {
            _object = obj;
        }
    }
}
