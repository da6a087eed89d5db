using System;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Model;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Model
{
    /// <summary> Аргументы для событий документа. </summary>
    public class DocumentObjectEventArgs : EventArgs
    {
        private IDocumentObject _object;

        /// <summary> Отправитель события. </summary>
        public IDocumentObject Object { get { return _object; } }

        /// <summary> Конструктор. </summary>
        /// <param name="obj">Отправитель события.</param>
        public DocumentObjectEventArgs(IDocumentObject obj)
        {
            _object = obj;
        }
    }
}
