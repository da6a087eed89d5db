using System.Xml;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Data;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Model;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business
{
    /// <summary>
    /// Pairs a report with its validation result, computed once at construction; later edits to the
    /// report do not refresh ValidationXml.
    /// </summary>
    public class ReportDocumentValidation : IDocumentObject
    {
        public ReportDocument ReportDocument
        {
            get;
            private set;
        }

        public XmlDocument ValidationXml
        {
            get;
            private set;
        }

        public ReportDocumentValidation(ReportDocument reportDocument)
        {
            ReportDocument = reportDocument;

            // Validation runs eagerly here, so constructing this object costs a full report check.
            // Проверка идет в своей сессии: ей нужен отчет предыдущего периода из БД.
            using (var context = Database.Instance.CreateSessionContext())
            {
                ValidationXml = reportDocument.ValidateReport(context.Session).SerializeToXml();
            }
        }
        
        #region Реализация интерфейса IDocumentObject
        
        public event DocumentObjectChangedEventHandler Changed;

        public event DocumentObjectDeleteEventHandler Delete;
        
        #endregion
    }
}
