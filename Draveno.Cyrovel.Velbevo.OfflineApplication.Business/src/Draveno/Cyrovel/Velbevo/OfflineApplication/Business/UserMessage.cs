/*
 * Holds the text of a message from the user as a document object. It uses the same event plumbing
 * as other IDocumentObject implementations: private delegates behind explicit accessors, raised
 * through the protected OnChanged and OnDelete.
 */
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Model;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business
{
    /// <summary>
    /// Сообщене об ошибке от пользователя
    /// </summary>
    public class UserMessage : IDocumentObject
    {
        /// <summary>
        /// Текст сообщения
        /// </summary>
        public string Text { get; set; }


        /// <summary>
        /// Assigning Text does not raise this event; only OnChanged does.
        /// </summary>
        private DocumentObjectChangedEventHandler _changed;
        public event DocumentObjectChangedEventHandler Changed { add { _changed += value; } remove { _changed -= value; } }

        protected void OnChanged()
        {
            if (this._changed != null)
                this._changed(this, new DocumentObjectChangedEventArgs());
        }

        DocumentObjectDeleteEventHandler _delete;
        public event DocumentObjectDeleteEventHandler Delete { add { _delete += value; } remove { _delete -= value; } }
        /// <summary>
        /// Skips raising when no handler is attached, and otherwise passes this instance and new
        /// args.
        /// </summary>
        protected void OnDelete()
        {
            if (_delete != null)
            {
                _delete(this, new DocumentObjectDeleteEventArgs());
            }
        }
    }
}
