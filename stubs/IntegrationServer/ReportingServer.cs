// Стоит вместо: сервер ТОГС, с которым работает программа (шаблоны, приём отчётов, уведомления, обновления).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using Draveno.Cyrovel.Velbevo.OfflineApplication.IntegrationClient;
using Draveno.Cyrovel.Velbevo.OfflineApplication.IntegrationClient.OnlineIntegrationService;
using Draveno.Cyrovel.Velbevo.OfflineApplication.IntegrationClient.PublicOnlineIntegrationService;

namespace IntegrationServer
{
    /// <summary>
    /// HTTP-сервер на 127.0.0.1: операция - последний сегмент пути ("/.../GetTemplatesInfo?mode=All"), отказ - код 500 с текстом причины.
    /// Папка сервера: users.txt (строки "логин:пароль"), templates/*.xml (действующие шаблоны), templates/archive/*.xml (архивные),
    /// &lt;шаблон&gt;.keys рядом с шаблоном (коды доп. ключей, по строке), update/&lt;версия&gt;.zip (пакеты обновления, актуальна наибольшая),
    /// packages/ (принятые пакеты), reports/&lt;SsoId&gt;/ (принятый отчёт и его уведомления notifications/&lt;Id&gt;.zip),
    /// togs.cer и togs.key.xml (тестовый сертификат ТОГС, создаётся при первом запуске).
    /// </summary>
    public class ReportingServer : IDisposable
    {
        private const string DescriptionFileName = "packageDescription.xml";
        private const string TogsRole = "Представитель ТОГС";

        private readonly HttpListener _listener = new HttpListener();
        private readonly TogsSigner _signer;

        /// <summary>
        /// Папка сервера.
        /// </summary>
        public string Folder { get; private set; }

        public ReportingServer(string folder)
        {
            Folder = Path.GetFullPath(folder);
            foreach (string dir in new[] { "templates", "update", "packages", "reports" })
            {
                Directory.CreateDirectory(Path.Combine(Folder, dir));
            }
            _signer = new TogsSigner(Folder);
        }

        /// <summary>
        /// Начинает приём запросов на http://127.0.0.1:<paramref name="port"/>/.
        /// </summary>
        public void Start(int port)
        {
            _listener.Prefixes.Add(String.Format("http://127.0.0.1:{0}/", port));
            _listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private void Listen()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    // сервер остановлен
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            HttpListenerResponse response = context.Response;
            try
            {
                byte[] answer;
                try
                {
                    answer = Answer(context.Request);
                    if (answer == null)
                    {
                        response.StatusCode = (int)HttpStatusCode.NotFound;
                        answer = new byte[0];
                    }
                }
                catch (Exception ex)
                {
                    response.StatusCode = (int)HttpStatusCode.InternalServerError;
                    answer = Encoding.UTF8.GetBytes(ex.Message);
                }
                response.ContentLength64 = answer.Length;
                response.OutputStream.Write(answer, 0, answer.Length);
            }
            catch (Exception)
            {
                // клиент закрыл соединение
            }
            finally
            {
                response.Close();
            }
        }

        private byte[] Answer(HttpListenerRequest request)
        {
            string path = Uri.UnescapeDataString(request.Url.AbsolutePath);
            switch (path.Substring(path.LastIndexOf('/') + 1))
            {
                case "GetActualVersion":
                    return Xml(GetActualVersion());
                case "GetTemplatesInfo":
                    return Xml(GetTemplatesInfo((TemplatesToGetMode)Enum.Parse(typeof(TemplatesToGetMode), request.QueryString["mode"])));
                case "GetTemplateBody":
                    return GetTemplateBody(new Guid(request.QueryString["id"]));
                case "UploadReports":
                    CheckUser(request);
                    return Xml(UploadReports(ReadBody(request)));
                case "GetNotificationsProperties":
                    CheckUser(request);
                    var reports = (ReportIdentification[])new XmlSerializer(typeof(ReportIdentification[])).Deserialize(new MemoryStream(ReadBody(request)));
                    return Xml(GetNotificationsProperties(reports));
                case "GetNotification":
                    CheckUser(request);
                    return GetNotification(new Guid(request.QueryString["id"]));
            }

            // файлы сайта: пакеты обновления
            if (path.StartsWith("/update/", StringComparison.Ordinal))
            {
                string file = Path.Combine(Folder, "update", Path.GetFileName(path));
                return File.Exists(file) ? File.ReadAllBytes(file) : null;
            }
            return null;
        }

        #region Операции

        private ApplicationVersionInfo GetActualVersion()
        {
            var result = new ApplicationVersionInfo();
            Version actual = null;
            foreach (string file in Directory.GetFiles(Path.Combine(Folder, "update"), "*.zip"))
            {
                Version version;
                if (System.Version.TryParse(Path.GetFileNameWithoutExtension(file), out version) && (actual == null || version > actual))
                {
                    actual = version;
                    result.Version = version.ToString();
                    result.RelativeDownloadPath = "update/" + Path.GetFileName(file);
                }
            }
            return result;
        }

        private TemplateInfo[] GetTemplatesInfo(TemplatesToGetMode mode)
        {
            return TemplateFiles()
                .Where(t => mode == TemplatesToGetMode.All || !t.Value)
                .Select(t => ReadTemplateInfo(t.Key, t.Value))
                .ToArray();
        }

        private byte[] GetTemplateBody(Guid id)
        {
            foreach (KeyValuePair<string, bool> template in TemplateFiles())
            {
                if (TemplateId(template.Key) == id)
                {
                    return Zip(new[] { new KeyValuePair<string, byte[]>(Path.GetFileName(template.Key), File.ReadAllBytes(template.Key)) });
                }
            }
            throw new ApplicationException("Шаблон " + id + " не найден на сервере");
        }

        private UploadedReportInfo[] UploadReports(byte[] package)
        {
            var result = new List<UploadedReportInfo>();
            using (var zip = new ZipArchive(new MemoryStream(package), ZipArchiveMode.Read))
            {
                ZipArchiveEntry descriptionEntry = zip.GetEntry(DescriptionFileName);
                if (descriptionEntry == null)
                {
                    throw new ApplicationException("Неверный формат пакета: отсутствует описатель пакета (" + DescriptionFileName + ")");
                }
                var description = new XmlDocument { XmlResolver = null };
                using (Stream stream = descriptionEntry.Open())
                {
                    description.Load(stream);
                }
                File.WriteAllBytes(Path.Combine(Folder, "packages", Guid.NewGuid().ToString("N") + ".zip"), package);

                foreach (XmlElement document in description.SelectNodes("/пакет/документ[@типДокумента='отчет']"))
                {
                    var content = (XmlElement)document.SelectSingleNode("содержимое");
                    string fileName = content == null ? String.Empty : content.GetAttribute("имяФайла");
                    string originalName = document.GetAttribute("исходноеИмяФайла");
                    var info = new UploadedReportInfo { FileName = originalName.Length > 0 ? originalName : fileName };
                    ZipArchiveEntry entry = fileName.Length > 0 ? zip.GetEntry(fileName) : null;
                    if (entry == null)
                    {
                        info.Message = "В пакете нет файла отчёта " + info.FileName;
                    }
                    else
                    {
                        info.SsoId = Guid.NewGuid();
                        string reportDir = Path.Combine(Folder, "reports", info.SsoId.ToString());
                        Directory.CreateDirectory(Path.Combine(reportDir, "notifications"));
                        entry.ExtractToFile(Path.Combine(reportDir, Path.GetFileName(fileName)));
                        MakeReceipt(reportDir, Path.GetFileNameWithoutExtension(info.FileName), info.SsoId);
                    }
                    result.Add(info);
                }
            }
            return result.ToArray();
        }

        private NotificationProperties[] GetNotificationsProperties(IEnumerable<ReportIdentification> reports)
        {
            var result = new List<NotificationProperties>();
            foreach (ReportIdentification report in reports)
            {
                Guid ssoId;
                string notifications = Guid.TryParse(report.OnlineId, out ssoId)
                    ? Path.Combine(Folder, "reports", ssoId.ToString(), "notifications")
                    : null;
                if (notifications == null || !Directory.Exists(notifications))
                {
                    continue;
                }
                string reportName = Path.GetFileNameWithoutExtension(Directory.GetFiles(Path.GetDirectoryName(notifications)).First());
                foreach (string file in Directory.GetFiles(notifications, "*.zip"))
                {
                    result.Add(new NotificationProperties
                    {
                        Id = Path.GetFileNameWithoutExtension(file),
                        Filename = reportName + ".zip",
                        CreationDate = FileTime(file),
                        ReportIdentification = report
                    });
                }
            }
            return result.ToArray();
        }

        private byte[] GetNotification(Guid id)
        {
            string[] files = Directory.GetFiles(Path.Combine(Folder, "reports"), id + ".zip", SearchOption.AllDirectories);
            if (files.Length == 0)
            {
                throw new ApplicationException("Уведомление " + id + " не найдено на сервере");
            }
            return File.ReadAllBytes(files[0]);
        }

        #endregion

        #region Шаблоны

        /// <summary>
        /// Файлы шаблонов и признак архивности.
        /// </summary>
        private IEnumerable<KeyValuePair<string, bool>> TemplateFiles()
        {
            string templates = Path.Combine(Folder, "templates");
            string archive = Path.Combine(templates, "archive");
            IEnumerable<KeyValuePair<string, bool>> result = Directory.GetFiles(templates, "*.xml").Select(f => new KeyValuePair<string, bool>(f, false));
            if (Directory.Exists(archive))
            {
                result = result.Concat(Directory.GetFiles(archive, "*.xml").Select(f => new KeyValuePair<string, bool>(f, true)));
            }
            return result;
        }

        /// <summary>
        /// Идентификатор шаблона - по имени его файла.
        /// </summary>
        private static Guid TemplateId(string file)
        {
            using (var md5 = MD5.Create())
            {
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(Path.GetFileName(file).ToLowerInvariant())));
            }
        }

        private static TemplateInfo ReadTemplateInfo(string file, bool isArchive)
        {
            var document = new XmlDocument { XmlResolver = null };
            document.Load(file);
            XmlElement form = document.DocumentElement;
            string keysFile = Path.ChangeExtension(file, ".keys");
            return new TemplateInfo
            {
                Code = form.GetAttribute("code"),
                Shifr = form.GetAttribute("shifr"),
                Version = form.GetAttribute("version"),
                Okud = form.GetAttribute("OKUD"),
                PeriodType = form.HasAttribute("idp") ? Int32.Parse(form.GetAttribute("idp")) : 0,
                Name = form.GetAttribute("name"),
                ObjectId = TemplateId(file).ToString(),
                IsArchive = isArchive,
                IsArchiveSpecified = true,
                UpdateTime = FileTime(file),
                UpdateTimeSpecified = true,
                ExtraKeys = File.Exists(keysFile)
                    ? File.ReadAllLines(keysFile).Select(k => k.Trim()).Where(k => k.Length > 0).ToArray()
                    : new string[0]
            };
        }

        #endregion

        #region Уведомления

        /// <summary>
        /// Создаёт квитанцию о приёме отчёта: пакет с описателем, квитанцией, её подписью ТОГС и сертификатом ТОГС.
        /// </summary>
        private void MakeReceipt(string reportDir, string reportName, Guid ssoId)
        {
            const string receiptFile = "receipt.xml", signatureFile = "receipt.sig.xml", certificateFile = "togs.cer";
            byte[] receipt = Encoding.UTF8.GetBytes(String.Format(
                "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<квитанция идентификаторОтчета=\"{0}\">\n  <Text>Отчёт {1} принят {2:dd.MM.yyyy HH:mm:ss}</Text>\n</квитанция>\n",
                ssoId, SecurityElement.Escape(reportName), DateTime.Now));

            var description = new MemoryStream();
            using (XmlWriter writer = XmlWriter.Create(description, new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = true }))
            {
                writer.WriteStartElement("пакет");
                writer.WriteAttributeString("версияФормата", "1.0");
                writer.WriteAttributeString("типДокументооборота", "сдача отчетности ЕССО");
                writer.WriteAttributeString("типТранзакции", "квитанция ЕССО");
                writer.WriteAttributeString("идентификаторДокументооборота", reportName);
                writer.WriteStartElement("отправитель");
                writer.WriteAttributeString("типСубъекта", "ТОГС");
                writer.WriteEndElement();
                WriteDocument(writer, "сертификат", "binary", certificateFile, null);
                WriteDocument(writer, "квитанция", "xml", receiptFile, signatureFile);
                writer.WriteEndElement();
            }

            byte[] notification = Zip(new[]
            {
                new KeyValuePair<string, byte[]>(DescriptionFileName, description.ToArray()),
                new KeyValuePair<string, byte[]>(certificateFile, _signer.Certificate),
                new KeyValuePair<string, byte[]>(receiptFile, receipt),
                new KeyValuePair<string, byte[]>(signatureFile, _signer.Sign(receipt))
            });
            File.WriteAllBytes(Path.Combine(reportDir, "notifications", Guid.NewGuid() + ".zip"), notification);
        }

        private static void WriteDocument(XmlWriter writer, string type, string contentType, string file, string signatureFile)
        {
            writer.WriteStartElement("документ");
            writer.WriteAttributeString("типДокумента", type);
            writer.WriteAttributeString("типСодержимого", contentType);
            writer.WriteAttributeString("сжат", "false");
            writer.WriteAttributeString("зашифрован", "false");
            writer.WriteAttributeString("идентификаторДокумента", file);
            writer.WriteStartElement("содержимое");
            writer.WriteAttributeString("имяФайла", file);
            writer.WriteEndElement();
            if (signatureFile != null)
            {
                writer.WriteStartElement("подпись");
                writer.WriteAttributeString("имяФайла", signatureFile);
                writer.WriteAttributeString("роль", TogsRole);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        #endregion

        #region Вспомогательные

        /// <summary>
        /// Проверяет имя и пароль из заголовка Authorization (Basic) по списку users.txt.
        /// </summary>
        private void CheckUser(HttpListenerRequest request)
        {
            string header = request.Headers["Authorization"];
            if (header == null || !header.StartsWith("Basic ", StringComparison.Ordinal))
            {
                throw new ApplicationException("Не заданы имя пользователя и пароль");
            }
            string credentials = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6)));
            string users = Path.Combine(Folder, "users.txt");
            if (!File.Exists(users) || !File.ReadAllLines(users).Contains(credentials))
            {
                throw new ApplicationException("Неверное имя пользователя или пароль");
            }
        }

        /// <summary>
        /// Время изменения файла с той точностью, с какой программа хранит время в БД (миллисекунды).
        /// </summary>
        private static DateTime FileTime(string file)
        {
            DateTime time = File.GetLastWriteTime(file);
            return time.AddTicks(-(time.Ticks % TimeSpan.TicksPerMillisecond));
        }

        private static byte[] ReadBody(HttpListenerRequest request)
        {
            using (var body = new MemoryStream())
            {
                request.InputStream.CopyTo(body);
                return body.ToArray();
            }
        }

        private static byte[] Xml<T>(T value)
        {
            var result = new MemoryStream();
            new XmlSerializer(typeof(T)).Serialize(result, value);
            return result.ToArray();
        }

        private static byte[] Zip(IEnumerable<KeyValuePair<string, byte[]>> files)
        {
            var result = new MemoryStream();
            using (var zip = new ZipArchive(result, ZipArchiveMode.Create, true))
            {
                foreach (KeyValuePair<string, byte[]> file in files)
                {
                    using (Stream stream = zip.CreateEntry(file.Key).Open())
                    {
                        stream.Write(file.Value, 0, file.Value.Length);
                    }
                }
            }
            return result.ToArray();
        }

        #endregion
    }
}
