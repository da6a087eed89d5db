/*
 * Pairs a form template with the dates from which and until which it applies. It implements
 * IDocumentObject by keeping its own Changed and Delete handlers, which the protected OnChanged
 * and OnDelete raise with fresh event args and this instance as sender.
 */
using System;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Data;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Model;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;
using Draveno.Cyrovel.Velbevo.Reports.Templates;
using Draveno.Cyrovel.Velbevo.Reports;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business
{
    public class FormVersion : IDocumentObject
    {
        /// <summary>
        /// Шаблон формы.
        /// </summary>
        public WsrtTemplate Template { get; set; }
        /// <summary>
        /// Дата вступления в силу.
        /// </summary>
        public DateTime StartDate { get; set; }
        /// <summary>
        /// Дата окончания действия.
        /// </summary>
        public DateTime FinishDate { get; set; }

        /// <summary>
        /// The auto-property setters above do not raise this event; only a call to OnChanged does.
        /// </summary>
        private DocumentObjectChangedEventHandler _changed;
        public event DocumentObjectChangedEventHandler Changed { add { _changed += value; } remove { _changed -= value; } }

        protected void OnChanged()
        {
            // With no subscribers the delegate is null, so nothing is raised.
            if (this._changed != null)
                this._changed(this, new DocumentObjectChangedEventArgs());
        }

        DocumentObjectDeleteEventHandler _delete;
        public event DocumentObjectDeleteEventHandler Delete { add { _delete += value; } remove { _delete -= value; } }
        /// <summary>
        /// Builds a new DocumentObjectDeleteEventArgs for each raise instead of taking one from the
        /// caller.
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
