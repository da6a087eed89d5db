/*
 * Base for acceleration-table objects that act as document objects. It keeps its own Changed and
 * Delete handlers, which subclasses raise through OnChanged and OnDelete, and it leaves display
 * text to the abstract UIText, which ToString returns.
 */
using Draveno.Cyrovel.Velbevo.OfflineApplication.Data;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business.AccelerationTables
{
    public abstract class AtBase : IDocumentObject
    { 
        #region События
        /// <summary>
        /// Private backing delegate behind the explicit add/remove accessors; subscribers are
        /// combined into it in order.
        /// </summary>
        private DocumentObjectChangedEventHandler _changed;
        public event DocumentObjectChangedEventHandler Changed { add { _changed += value; } remove { _changed -= value; } }

        protected void OnChanged(DocumentObjectChangedEventArgs e)
        {
            // With no subscribers the delegate is null, so the check skips raising.
            if (this._changed != null)
                this._changed(this, e);
        }

        DocumentObjectDeleteEventHandler _delete;
        public event DocumentObjectDeleteEventHandler Delete { add { _delete += value; } remove { _delete -= value; } }
        protected void OnDelete(DocumentObjectDeleteEventArgs e)
        {
            if (_delete != null)
            {
                _delete(this, e);
            }
        }
        #endregion

        /// <summary>
        /// Текст для UI
        /// </summary>
        public abstract string UIText { get; }

        #region Реализация object
        /// <summary>
        /// Returns UIText, so formatting the object as a string shows its UI text.
        /// </summary>
        public override string ToString()
        {
            return UIText;
        }
        #endregion
    }
}
