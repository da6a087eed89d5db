using System;
using System.Xml;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business
{
    /// <summary>
    /// Аргументы события об изменении проверки отчётного документа
    /// </summary>
    public class ReportDocumentValidationEventArgs : EventArgs
    {
        /// <summary>
        /// Результат
        /// </summary>
        public XmlDocument Result
        {
            get;
            private set;
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        public ReportDocumentValidationEventArgs(XmlDocument result)
        {
            // Holds the validation result as XML for subscribers.
            Result = result;
        }
    }
}
