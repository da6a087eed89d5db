using Draveno.Cyrovel.Velbevo.OfflineApplication.Data;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Model
{
    /// <summary>
    /// Базовый класс объектов документа.
    /// </summary>
    public abstract class DocumentObjectBase : IDocumentObject
    {
        /// <summary>
        /// Сохранить значения.
        /// </summary>
        public virtual void Save()
        {
            // Persisting comes first, so Changed subscribers see the object after it has been
            // written; if the save throws, no event is raised.
            Database.Instance.Save(this);
            invokeChanged(new DocumentObjectChangedEventArgs());
        }

        private DocumentObjectChangedEventHandler _changed;
        /// <summary>
        /// Происходит, когда объект (или один из его дочерних объектов) был модифицирован.
        /// </summary>
        public event DocumentObjectChangedEventHandler Changed { add { _changed += value; } remove { _changed -= value; } }
        /// <summary>
        /// Выполняет событие <see cref="Changed"/>.
        /// </summary>
        /// <param name="e">Параметры события.</param>
        protected void invokeChanged(DocumentObjectChangedEventArgs e)
        {
            // Raising is skipped when nobody has subscribed.
            if (this._changed != null)
                this._changed(this, e);
        }

        DocumentObjectDeleteEventHandler _delete;
        /// <summary>
        /// Происходит, когда объект (или один из его дочерних объектов) будет удален.
        /// </summary>
        public event DocumentObjectDeleteEventHandler Delete { add { _delete += value; } remove { _delete -= value; } }

        /// <summary>
        /// Internal, so only code in this assembly can announce a pending delete; subscribers get
        /// fresh, empty event arguments.
        /// </summary>
        internal void OnDelete()
        {
            if (_delete != null)
            {
                _delete(this, new DocumentObjectDeleteEventArgs());
            }
        }
    }
}
