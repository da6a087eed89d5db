/*
 * Event data with no fields, received by the collections' Item_Changed handlers when a document
 * object changes.
 */
using System;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Model
{
    public class DocumentObjectChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        public DocumentObjectChangedEventArgs()
        {
        }
    }
}
