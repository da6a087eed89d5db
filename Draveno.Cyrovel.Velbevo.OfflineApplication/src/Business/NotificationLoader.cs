/*
 * Loads a notification or receipt package from a zip archive and ties it to a report in the
 * offline database. Load reads the package description first, then the certificate, notification
 * text, protocol and report entries, and checks each detached XML signature it finds through
 * CheckSignature. CheckSignature parses the signed bytes with EncodingHelperLoader, which falls
 * back to other encodings and normalises the XML declaration. Any fatal problem makes Load return
 * null with ErrorMessage set, while non-fatal gaps are collected in Warnings. The archive is
 * opened in the constructor and closed when Load finishes, so one instance serves a single Load
 * call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text.RegularExpressions;
using System.Xml;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Configuration;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Data;
using Draveno.Cyrovel.Velbevo.Reports.Packages;

using ICSharpCode.SharpZipLib.Zip;
using global::OfflineApplication.Business.Misc;
using global::NHibernate.Criterion;

using ICSharpCode.SharpZipLib.Core;
using Draveno.Stat.Signature;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business
{
    /// <summary>
    /// Загрузчик 
    /// </summary>
    public class NotificationLoader : IDisposable
    {
        /// <summary>
        /// Each signature format string takes the verifier's error message as {0} and its stack
        /// text as {1}.
        /// </summary>
        private const string NOTIFICATION_CHECK_SIGN_FAILED_MESSSAGE = "Некорректная ЭП квитанции! {0}\n{1}";
        private const string PROTOCOL_CHECK_SIGN_FAILED_MESSSAGE = "Не удалось проверить ЭП протокола: {0}\n{1}";
        private const string REPORT_CHECK_TOGS_SIGN_FAILED_MESSSAGE = "Некорректная ЭП (ТОГС) отчёта! {0}\n{1}";
        private const string REPORT_CHECK_RESP_SIGN_FAILED_MESSSAGE = "Некорректная ЭП (респондент) отчёта! {0}\n{1}";

        /// <summary>
        /// Non-fatal findings such as a missing certificate or an unsigned protocol; they do not
        /// stop Load.
        /// </summary>
        private readonly List<string> _warnings = new List<string>();

        /// <summary>
        /// Used as the assumed encoding when the XML declaration names none, and as the encoding
        /// written back into parsed documents.
        /// </summary>
        protected internal const string DefaultEncodingName = "utf-8";

        private readonly ZipFile _zipFile;
        private readonly OfflineDbSessionContext _context;

        /// <summary>
        /// The archive is opened at once, so an unreadable path or archive fails here rather than
        /// in Load; a null context is rejected before the archive is opened.
        /// </summary>
        public NotificationLoader(string filename, OfflineDbSessionContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            _zipFile = new ZipFile(filename);
            _context = context;
        }

        /// <summary>
        /// Same checks as the path constructor, but the archive is read from the caller's stream.
        /// </summary>
        public NotificationLoader(Stream stream, OfflineDbSessionContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            _zipFile = new ZipFile(stream);
            _context = context;
        }

        /// <summary>
        /// Ошибка проверки ЭП
        /// </summary>
        public bool SignError { get; private set; }

        /// <summary>
        /// Что пошло не так?
        /// </summary>
        public string ErrorMessage { get; private set; }

        /// <summary>
        /// Set by Load to the package's DocflowId, or to the report entry name when DocflowId does
        /// not fit FileNameRegex.
        /// </summary>
        public string ReportFileName { get; private set; }

        /// <summary>
        /// Load also disposes the archive through its using block, so this close may run on an
        /// archive that is already closed.
        /// </summary>
        public void Dispose()
        {
            if (_zipFile != null)
            {
                _zipFile.Close();
            }
        }

        public IEnumerable<string> Warnings
        {
            get
            {
                return _warnings;
            }
        }

        /// <summary>
        /// With no id, the report is found from the package contents instead of by primary key.
        /// </summary>
        public ReportNotification Load()
        {
            return Load(null);
        }

        /// <summary>
        /// Загрузка уведомления
        /// </summary>
        /// <returns></returns>
        public ReportNotification Load(int? offlineId)
        {
            if (_zipFile == null)
            {
                throw new ObjectDisposedException("NotificationLoader");
            }

            // LoadDate is the local time of loading, unlike NotificationDate, which comes from the
            // archive.
            var notif = new ReportNotification { LoadDate = DateTime.Now };

            // Disposing the archive here means every return path below closes it, including the
            // early error returns.
            using (_zipFile)
            {
                var idx = _zipFile.FindEntry("packageDescription.xml", true);
                if (idx < 0)
                {
                    ErrorMessage = "Неверный формат пакета: отсутствует описатель пакета (packageDescription.xml)";
                    return null;
                }

                // The description maps document roles such as "сертификат" or "отчет" to entry
                // names; every later lookup goes through it.
                PackageDescription packageDescription = PackageDescription.Create(new MemoryStream(extractEntry(idx)));
                // время создания архива передадим как дату уведомления.
                notif.NotificationDate = _zipFile.GetEntry("packageDescription.xml").DateTime;

                if (offlineId != null)
                {
                    try
                    {
                        // A lookup failure is reported as "report not found" with the underlying
                        // exception message.
                        notif.Report = _context.GetById<ReportDocument>((int)offlineId);
                    }
                    catch (Exception ex)
                    {
                        ErrorMessage = string.Format("Не удалось найти отчёт {0} в базе данных ({1})", offlineId, ex.Message);
                        return null;
                    }
                }

                // The transaction type decides both the report state the notification moves to and
                // which document role holds its body; anything else is rejected.
                var ci = new CultureInfo("ru-RU");
                // определяем, уведомление это или квитанция
                if (string.Compare(packageDescription.TransactionType, "квитанция ЕССО", ci, CompareOptions.IgnoreCase) == 0)
                {
                    notif.TargetState = ReportState.SentToVelbeVo;
                    notif.Type = ReportNotificationType.Receipt;
                }
                else if (string.Compare(packageDescription.TransactionType, "уведомление ЕССО", ci, CompareOptions.IgnoreCase) == 0)
                {
                    notif.TargetState = ReportState.AcceptedByTogs;
                    notif.Type = ReportNotificationType.Notification;
                }
                else
                {
                    ErrorMessage = "Неверный формат пакета: некорректная транзакция \"" + packageDescription.TransactionType + "\"";
                    return null;
                }

                // Left null when the package has no certificate; the same value is then passed to
                // every TOGS signature check below.
                X509Certificate2 certificate = null; // чтобы не проверять одно и то же в ином месте
                var certIdx = _zipFile.FindEntry(packageDescription.FindDocument("сертификат"), true);
                if (certIdx >= 0)
                {
                    certificate = new X509Certificate2(extractEntry(certIdx));
                }
                else
                {
                    _warnings.Add("Уведомление не содержит сертификат ТОГС");
                }

                // Уведомление
                string notificationKind = notif.TargetState == ReportState.SentToVelbeVo
                    ? "квитанция"
                    : "уведомление";
                // The notification body is looked up under the role name chosen above, so a
                // receipt package must contain a "квитанция" entry.
                idx = _zipFile.FindEntry(packageDescription.FindDocument(notificationKind), true);
                if (idx < 0)
                {
                    ErrorMessage = "Неверный формат пакета: отсутствует уведомление ТОГС";
                    return null;
                }
                // On a parse failure getNotificationText has already set a specific ErrorMessage,
                // which the check below keeps.
                notif.TextBody = getNotificationText(idx);
                if (String.IsNullOrEmpty(notif.TextBody))
                {
                    // Reached with ErrorMessage still empty when the Text element exists but holds
                    // no text.
                    if (String.IsNullOrEmpty(ErrorMessage))
                    {
                        ErrorMessage = "Неверный формат пакета: отсутствует текст уведомления ТОГС";
                    }
                    return null;
                }

                // A missing signature only adds a warning; a present but invalid one fails the
                // whole load.
                var signIdx = _zipFile.FindEntry(packageDescription.FindDocumentSignature(notificationKind, "Представитель ТОГС"), true);
                if (signIdx < 0)
                {
                    _warnings.Add("Уведомление не подписано");
                }

                string errMessage, errStack;
                // The signature is checked against the raw entry bytes, re-extracted here, not
                // against the extracted text; only this failure sets SignError.
                if (signIdx >= 0 && !CheckSignature(certificate, signIdx, extractEntry(idx), out errMessage, out errStack))
                {
                    SignError = true;
                    ErrorMessage = String.Format(NOTIFICATION_CHECK_SIGN_FAILED_MESSSAGE, errMessage, errStack);
                    return null;
                }

                // Протокол
                var protocolIdx = _zipFile.FindEntry(packageDescription.FindDocument("протокол"), true);
                // A package without a protocol is still accepted.
                if (protocolIdx < 0)
                {
                    _warnings.Add("Уведомление не содержит протокола обработки отчёта");
                }
                else
                {
                    var protocolSignFilename = packageDescription.FindDocumentSignature("протокол", "Представитель ТОГС");
                    // The signature name is checked for empty before the lookup, giving -1 as "no
                    // signature".
                    var protocolSignIdx = !String.IsNullOrEmpty(protocolSignFilename)
                        ? _zipFile.FindEntry(protocolSignFilename, true) : -1;
                    if (protocolSignIdx < 0)
                    {
                        _warnings.Add("Протокол обработки отчёта не подписан");
                    }
                    if (protocolSignIdx >= 0
                        && !CheckSignature(certificate, protocolSignIdx, extractEntry(protocolIdx), out errMessage, out errStack))
                    {
                        ErrorMessage = String.Format(PROTOCOL_CHECK_SIGN_FAILED_MESSSAGE, errMessage, errStack);
                        return null;
                    }
                }

                // Отчёт и его подписи
                var reportFilename = packageDescription.FindDocument("отчет");
                // The report entry is optional; without it the report must come from offlineId or
                // from the file-name lookup further down.
                var reportIdx = _zipFile.FindEntry(reportFilename, true);
                if (reportIdx >= 0)
                {
                    var reportData = extractEntry(reportIdx);
                    // A report already found by offlineId is kept; otherwise the report is rebuilt
                    // from the package and matched against the database.
                    if (notif.Report == null)
                    {
                        try
                        {
                            var report = ReportDocument.CreateFromFile(packageDescription.FindOriginalDocumentName("отчет"),
                                                                       reportData, _context, false);
                            // Extra key values are refreshed on the rebuilt report before it is
                            // matched against stored reports.
                            report.RefreshExtraKeysValues();
                            notif.Report = _context.GetExistedReport(report, true);
                            if (notif.Report == null)
                            {
                                ErrorMessage = string.Format("Невозможно загрузить уведомление, так как отчёт с именем {0} не найден в базе данных",
                                                             report.ReportFileName);
                                return null;
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorMessage = "Уведомление не может быть загружено: " + ex.Message;
                            return null;
                        }
                    }

                    // An unsigned report is accepted; only a present signature that fails
                    // verification stops the load.
                    var reportSignFilename = packageDescription.FindDocumentSignature("отчет", "Представитель ТОГС");

                    var reportSignIdx = !String.IsNullOrEmpty(reportSignFilename) ? _zipFile.FindEntry(reportSignFilename, true) : -1;
                    // при обработки уведомления его можно не подписывать (одной из возможностей решения проблем)
                    if (reportSignIdx >= 0
                        && !CheckSignature(certificate, reportSignIdx, reportData, out errMessage, out errStack))
                    {
                        ErrorMessage = String.Format(
                            REPORT_CHECK_TOGS_SIGN_FAILED_MESSSAGE, errMessage, errStack);
                        return null;
                    }

                    // для запросов от респондента
                    reportSignFilename = packageDescription.FindDocumentSignature("отчет", "Представитель респондента");

                    // The respondent's signature is verified with a null certificate rather than
                    // the TOGS certificate.
                    reportSignIdx = !String.IsNullOrEmpty(reportSignFilename) ? _zipFile.FindEntry(reportSignFilename, true) : -1;
                    if (reportSignIdx >= 0
                        && !CheckSignature(null, reportSignIdx, reportData, out errMessage, out errStack))
                    {
                        ErrorMessage = String.Format(
                            REPORT_CHECK_RESP_SIGN_FAILED_MESSSAGE, errMessage, errStack);
                        return null;
                    }
                }

                ReportFileName = packageDescription.DocflowId;
                // Example: DocflowId "abc" does not match, so a report entry named
                // "1234567_1_2_12345678_9999_3.xml" is used instead.
                if (!FileNameRegex.Match(ReportFileName ?? String.Empty).Success && !String.IsNullOrEmpty(reportFilename))
                {
                    ReportFileName = reportFilename;
                }

                if (notif.Report == null)
                {
                    // Reached only when neither offlineId, the embedded report nor its database
                    // match produced a report.
                    var baseFilename = ReportFileName;
                    var ext = (Path.GetExtension(baseFilename) ?? String.Empty).ToLower().Replace(".", String.Empty);
                    // Trailing ".xml" and ".bin" extensions are stripped repeatedly,
                    // case-insensitively, so "X.xml.BIN" becomes "X".
                    while (ext == "xml" || ext == "bin")
                    {
                        baseFilename = Path.ChangeExtension(baseFilename, null);
                        ext = (Path.GetExtension(baseFilename) ?? String.Empty).ToLower().Replace(".", String.Empty);
                    }

                    if (!FileNameRegex.Match(baseFilename).Success)
                    {
                        ErrorMessage = "Идентификатор транзакции или имя отчёта сформировано некорректно: \"" +
                                       packageDescription.DocflowId + "\" (" + baseFilename + ")";
                        return null;
                    }
                    // Only the part before the first "__" is kept;
                    // "1234567_1_2_12345678_9999_3__7" becomes "1234567_1_2_12345678_9999_3", used
                    // as a prefix match on FileName.
                    baseFilename = baseFilename.Split(new[] { "__" }, StringSplitOptions.None)[0];
                    // отметить из пакета загруженные уведомления
                    var reports = _context.Session.CreateCriteria(typeof(ReportDocument))
                        .Add(Restrictions.Like("FileName", baseFilename, MatchMode.Start))
                        .List<ReportDocument>();
                    if (reports.Count == 0)
                    {
                        ErrorMessage = string.Format("Невозможно загрузить уведомление, так как отчёт c идентификационной строкой {0} не найден в базе данных", baseFilename);
                        return null;
                    }
                    // Several prefix matches are an error, since the notification could belong to
                    // any of them; the message names the first report's template.
                    if (reports.Count > 1)
                    {
                        ErrorMessage = string.Format("Невозможно загрузить уведомление, так найдено более одного отчёта c идентификационной строкой {0}. " +
                            "Проверьте корректность установки дополнительных идентификационных признаков шаблона {1} \"{2}\" от {3}", baseFilename,reports[0].Template.Okud,reports[0].Template.Name,reports[0].Template.Version);
                        return null;
                    }

                    notif.Report = reports[0];
                }

                // Applied to a report from any source: deleted reports and ones still in the
                // loaded state cannot take a notification.
                if (notif.Report.TargetState == ReportState.Deleted
                    || notif.Report.TargetState == ReportState.LoadedIntoOfflineApp)
                {
                    ErrorMessage = string.Format(
                        "Невозможно загрузить уведомление для отчёта {0}, так как этот отчёт находится в статусе \"{1}\"",
                        notif.Report, ReportStateFormatter.GetReportStateName(notif.Report.TargetState));
                    return null;
                }
            }

            // Body is the whole package read again from disk by the archive's name; when the
            // archive has no name, Body is left unset.
            if (!string.IsNullOrEmpty(_zipFile.Name))
            {
                notif.Body = File.ReadAllBytes(_zipFile.Name);
            }

            return notif;
        }

        /// <summary>
        /// Parses the signed document, loads the detached signature from its own entry, and asks
        /// the signer type set in configuration to verify them; the certificate may be null.
        /// </summary>
        private bool CheckSignature(X509Certificate2 certificate, int signIdx, byte[] body, out string errMessage, out string errStack)
        {
            SignedXml signature;
            // The signed bytes go through the encoding fallback, so documents in windows-1251
            // without a declaration can still be verified.
            XmlDocument xml = EncodingHelperLoader(body);
            if (signIdx >= 0)
            {
                // Whitespace is preserved because altering it would change the canonical form the
                // signature was computed over.
                var signatureDocument = new XmlDocument { PreserveWhitespace = true, XmlResolver = null };
                signatureDocument.Load(new MemoryStream(extractEntry(signIdx)));
                signature = XmlLoader.LoadSignedXml(xml, signatureDocument, null);
            }
            else
            {
                signature = XmlLoader.LoadSignedXml(xml, null);
            }

            // The verifier implementation is chosen by configuration at each call, not cached.
            var signer = XmlSignerFactory.Create(OfflineConfiguration.Default.XmlSignerType, String.Empty);

            return signer.Verify(signature, certificate, out errMessage, out errStack);
        }

        /// <summary>
        /// Parses XML bytes trying, in order: detection from the declaration or byte order mark,
        /// then windows-1251, then UTF-8, and leaves the declaration naming UTF-8.
        /// </summary>
        private XmlDocument EncodingHelperLoader(byte[] body)
        {
            var xml = new XmlDocument { PreserveWhitespace = true, XmlResolver = null };

            // пытаемся прочитать в utf-8 и если это не помогает то читаем в win-1251
            var memoryStream = new MemoryStream(body);
            try
            {
                xml.Load(memoryStream);
            }
            catch (XmlException)
            {
                // The failed attempt has advanced the stream, so it is rewound before each retry.
                memoryStream.Position = 0;
                using (var reader = new StreamReader(memoryStream, System.Text.Encoding.GetEncoding(1251)))
                {
                    try
                    {
                        xml.Load(reader);
                        // The declaration is made to name windows-1251 so it matches the encoding
                        // actually used to read the text.
                        SetEncoding(xml, "windows-1251");
                    }
                    catch (XmlException)
                    {
                        // Still inside the 1251 reader's using block, so the shared memory stream
                        // has not been disposed yet.
                        memoryStream.Position = 0;
                        using (var utf8Reader = new StreamReader(memoryStream, System.Text.Encoding.UTF8))
                        {
                            xml.Load(utf8Reader);
                        }
                    }
                }
            }

            // Example: a declaration naming windows-1251 is rewritten to utf-8; a document with no
            // declaration reports utf-8 and is left as is.
            if (!Equals(System.Text.Encoding.GetEncoding(GetEncoding(xml)), System.Text.Encoding.UTF8))
            {
                SetEncoding(xml, DefaultEncodingName);
            }

            return xml;
        }

        /// <summary>
        /// Rewrites the encoding attribute of an existing declaration, or inserts a new declaration
        /// at the top when there is none.
        /// </summary>
        private static void SetEncoding(XmlDocument xml, string encodingName)
        {
            // An empty document throws rather than getting a lone declaration.
            if (xml.FirstChild == null)
            {
                throw new Exception("Некорректный XML: пустой документ");
            }
            if (xml.FirstChild.NodeType == XmlNodeType.XmlDeclaration)
            {
                var xmlDeclaration = xml.FirstChild as XmlDeclaration;
                if (xmlDeclaration == null)
                {
                    throw new Exception("Некорректный XML: не удалось прочесть декларацию XML");
                }
                xmlDeclaration.Encoding = encodingName;
            }
            else
            {
                // The declaration is created with version "1.0", an empty standalone value and the
                // given encoding.
                var xmlDeclaration = (XmlDeclaration)xml.CreateNode(XmlNodeType.XmlDeclaration, "xml", String.Empty);
                xmlDeclaration.Encoding = encodingName;
                xml.InsertBefore(xmlDeclaration, xml.FirstChild);
            }
        }

        /// <summary>
        /// Returns the encoding named by the XML declaration, or utf-8 when there is no declaration
        /// or it names none.
        /// </summary>
        private static string GetEncoding(XmlDocument xml)
        {
            if (xml.FirstChild == null)
            {
                throw new Exception("Некорректный XML: пустой документ");
            }
            if (xml.FirstChild.NodeType == XmlNodeType.XmlDeclaration)
            {
                var xmlDeclaration = xml.FirstChild as XmlDeclaration;
                if (xmlDeclaration == null)
                {
                    throw new Exception("Некорректный XML: не удалось прочесть декларацию XML");
                }
                // A declaration without an encoding attribute means the default UTF-8.
                return string.IsNullOrEmpty(xmlDeclaration.Encoding) ? DefaultEncodingName : xmlDeclaration.Encoding;
            }

            // Without a declaration the document is treated as UTF-8.
            return DefaultEncodingName;
        }

        /// <summary>
        /// Достает данные файла внутри архива
        /// </summary>
        /// <param name="entryIdx"></param>
        /// <returns></returns>
        private byte[] extractEntry(int entryIdx)
        {
            // The entry is copied in full into memory and the input stream is closed before
            // returning.
            using (Stream stream = _zipFile.GetInputStream(entryIdx))
            using (var memoryStream = new MemoryStream())
            {
                // Buffer size only sets the copy chunk; the result holds the whole entry.
                var buffer = new byte[4096];
                StreamUtils.Copy(stream, memoryStream, buffer);
                return memoryStream.ToArray();
            }
        }

        /// <summary>
        /// Returns the text of the root's Text child, or null after setting ErrorMessage when the
        /// entry is not XML or has no such child.
        /// </summary>
        private string getNotificationText(int notifEntryIdx)
        {
            // Disabling the resolver stops external entities and DTDs in the package from being
            // fetched.
            var doc = new XmlDocument { PreserveWhitespace = true, XmlResolver = null };
            try
            {
                doc.Load(new MemoryStream(extractEntry(notifEntryIdx)));
            }
            catch (XmlException ex)
            {
                ErrorMessage = string.Format("Неверный формат пакета: файл уведомления имеет неверный формат: {0}", ex.Message);
                return null;
            }

            // Only a direct child named Text of the root element counts; the root's own name is
            // not checked.
            var node = (XmlElement)doc.SelectSingleNode("/*/Text");
            if (node == null)
            {
                ErrorMessage = "Неверный формат пакета: файл уведомления имеет неверный формат";
                return null;
            }
            // An empty Text element returns an empty string, which Load treats like a missing
            // body.
            return node.InnerText;
        }

        /// <summary>
        /// Groups of 7 digits, 1-3, 1-3, 8-14, 4 and 1-4 digits joined by "_"; anything may follow,
        /// such as "__7.xml".
        /// </summary>
        private static readonly Regex FileNameRegex = new Regex(
            "^(?<okud>[0-9]{7})_(?<idf>[0-9]{1,3})_(?<idp>[0-9]{1,3})_(?<okpo>[0-9]{8,14})_(?<year>[0-9]{4})_(?<period>[0-9]{1,4}).*",
            RegexOptions.IgnoreCase);
    }
}
