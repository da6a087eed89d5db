/*
 * Signs the selected reports with an electronic signature. Do takes a snapshot of the selection
 * and calls SignReportCollection. That method first keeps only the reports that pass validation,
 * and only then creates the configured signer and asks for a certificate, so the user is never
 * prompted when nothing is valid. Each valid report's XML is signed and saved through the shared
 * session, and all of it is committed by one SaveChanges. Do then reports the count and refreshes
 * the master list.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Data;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Configuration;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Helpers;
using Draveno.Stat.Signature;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions.ReportActions
{
    /// <summary>
    /// Подписать выбранные отчёты электронной подписью
    /// </summary>
    [Action("ReportSign", "Подписать отчёт(ы)", "Подписать отчёт(ы) электронной подписью", typeof(ReportDocument))]
    public class ReportSign : ReportDocumentsMultiActionBase
    {
        /// <summary>
        /// The same caption is used for the success message and the error message.
        /// </summary>
        private const string WindowsCaption = "Подписание отчётов";

        public override void Do()
        {
            try
            {
                int count = SignReportCollection(SelectedReports.ToArray(), Master.Context);
                // A result of 0 means there were no valid reports or no certificate, and no
                // message is shown in that case.
                if (count > 0)
                {
                    UserNotifications.ShowInformationMessage(string.Format("Подписано отчётов: {0}", count), WindowsCaption);
                }
                // The refresh also runs when nothing was signed; it is skipped only when an
                // exception reaches the catch.
                Master.RefreshCollectionView();
            }
            catch (Exception ex)
            {
                UserNotifications.ShowErrorMessage(string.Format("Ошибка при подписании отчётов: {0}", ex.Message), WindowsCaption, ex);
            }
        }

        /// <summary>
        /// Подписывает отчёты, прошедшие проверку контролей, настроенным провайдером подписи и сертификатом,
        /// выбранным пользователем из личного хранилища
        /// </summary>
        /// <param name="reports">Подписываемые отчёты</param>
        /// <param name="context">Контекст БД</param>
        /// <returns>Число подписанных отчётов</returns>
        public static int SignReportCollection(ReportDocument[] reports, OfflineDbSessionContext context)
        {
            var validReports = ValidateReports(reports, context);
            if (validReports.Count == 0)
            {
                return 0;
            }

            // The provider comes from the configuration file, and its default is
            // XmlSignerType.WindowsCryptoAPI.
            IXmlSigner signer = XmlSignerFactory.Create(OfflineConfiguration.Default.XmlSignerType, String.Empty);
            X509Certificate2 certificate;
            try
            {
                certificate = signer.PromptCertificate();
            }
            catch (NotImplementedException)
            {
                // Mono не показывает окно выбора сертификата: берётся первый сертификат личного хранилища с закрытым ключом
                certificate = FindStoreCertificate();
            }
            // A null certificate from either path ends the call before any report is loaded or
            // changed.
            if (certificate == null)
            {
                return 0;
            }

            foreach (ReportDocument report in validReports)
            {
                // PreserveWhitespace keeps the text exactly as stored, so the signed content
                // matches the stored bytes. A null XmlResolver stops the load from fetching
                // external DTDs or entities.
                var document = new XmlDocument { PreserveWhitespace = true, XmlResolver = null };
                document.Load(new MemoryStream(report.WsrBody.GetXmlBytes(false, false)));
                // Контроли уже проверены в ValidateReports
                report.SaveSigned(signer.Sign(document, certificate), true, context.Session);
            }
            // There is one commit for the whole batch. If signing any report throws, this line is
            // not reached and the exception goes up to Do.
            context.SaveChanges();
            // Every valid report is either signed or causes an exception, so the count of valid
            // reports is the number signed.
            return validReports.Count;
        }

        /// <summary>
        /// Returns the first certificate with a private key from the current user's personal store,
        /// in the store's enumeration order. It returns null when there is none.
        /// </summary>
        private static X509Certificate2 FindStoreCertificate()
        {
            var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            try
            {
                foreach (X509Certificate2 certificate in store.Certificates)
                {
                    if (certificate.HasPrivateKey)
                    {
                        return certificate;
                    }
                }
                return null;
            }
            finally
            {
                // The finally block closes the store on the early return as well.
                store.Close();
            }
        }
    }
}
