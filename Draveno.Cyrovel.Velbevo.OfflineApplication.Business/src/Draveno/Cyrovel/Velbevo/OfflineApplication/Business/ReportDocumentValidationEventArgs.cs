/*
 * Event arguments that hold one XmlDocument, set in the constructor and read through Result, whose
 * setter is private.
 */
using System;
using System.Xml;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business
{
    public class ReportDocumentValidationEventArgs : EventArgs
    {
        public XmlDocument Result { get; private set; }

        /// <summary> Конструктор. </summary>
        public ReportDocumentValidationEventArgs(XmlDocument result)
        {
            Result = result;
        }
    }
}
