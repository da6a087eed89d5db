extern alias server;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;
using Draveno.Cyrovel.Velbevo.OfflineApplication.IntegrationClient;
using Draveno.Cyrovel.Velbevo.OfflineApplication.IntegrationClient.OnlineIntegrationService;
using Draveno.Cyrovel.Velbevo.OfflineApplication.IntegrationClient.PublicOnlineIntegrationService;
using Draveno.Stat.Signature;
using server::IntegrationServer;
using Xunit;

namespace OfflineApplication.Tests.Part014
{
    /// <summary>The program's client against the server stand-in started on a free local port.</summary>
    public class IntegrationServerTests : TestServer
    {
        private IOnlineIntegration Client(bool secure, string password = null)
        {
            var client = OnlineIntegrationServiceFactory.Default.GetOnlineIntegraionService(
                _url + (secure ? "/secure" : "/public"), new Draveno.Cyrovel.Velbevo.OfflineApplication.Configuration.ProxySettings(), TimeSpan.FromSeconds(30), secure, false);
            if (password != null)
            {
                client.SetCredentials("resp", password);
            }
            return client;
        }

        private static void Template(string file, string code, string version)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<metaForm code=\"" + code + "\" idp=\"2\" idf=\"1\" shifr=\"1-Т\" name=\"Сведения\" OKUD=\"0601013\" version=\"" + version + "\"><title/></metaForm>");
        }

        private static byte[] Unzip(byte[] zip, string name = null)
        {
            using (var archive = new ZipArchive(new MemoryStream(zip)))
            using (var result = new MemoryStream())
            {
                using (Stream stream = (name == null ? archive.Entries[0] : archive.GetEntry(name)).Open())
                {
                    stream.CopyTo(result);
                }
                return result.ToArray();
            }
        }

        private static byte[] Package(string description, params string[] files)
        {
            var result = new MemoryStream();
            using (var archive = new ZipArchive(result, ZipArchiveMode.Create, true))
            {
                foreach (string file in files.Concat(new[] { "packageDescription.xml" }))
                {
                    byte[] data = Encoding.UTF8.GetBytes(file == "packageDescription.xml" ? description : "<report/>");
                    using (Stream stream = archive.CreateEntry(file).Open())
                    {
                        stream.Write(data, 0, data.Length);
                    }
                }
            }
            return result.ToArray();
        }

        private static string ReportEntry(string name)
        {
            return "<документ типДокумента=\"отчет\" типСодержимого=\"xml\" сжат=\"false\" зашифрован=\"false\" идентификаторДокумента=\"" + name +
                   "\" исходноеИмяФайла=\"" + name + ".xml\"><содержимое имяФайла=\"" + name + ".bin\" /></документ>";
        }

        [Fact]
        public void Templates_ListedByModeAndServedZipped()
        {
            string current = Path.Combine(_folder, "templates", "f1.xml");
            Template(current, "601013", "01-01-2024");
            File.WriteAllLines(Path.ChangeExtension(current, ".keys"), new[] { "okved", "", "oktmo" });
            Template(Path.Combine(_folder, "templates", "archive", "f0.xml"), "601013", "01-01-2023");

            using (var client = Client(false))
            {
                TemplateInfo[] all = client.GetTemplatesInfo(TemplatesToGetMode.All, "12345678");
                TemplateInfo[] actual = client.GetTemplatesInfo(TemplatesToGetMode.Actual, "12345678");

                Assert.Equal(2, all.Length);
                Assert.True(all.Single(t => t.Version == "01-01-2023").IsArchive);
                TemplateInfo info = Assert.Single(actual);
                Assert.Equal(new object[] { "601013", "0601013", "01-01-2024", 2, false, true, true },
                    new object[] { info.Code, info.Okud, info.Version, info.PeriodType, info.IsArchive, info.IsArchiveSpecified, info.UpdateTimeSpecified });
                Assert.Equal(new[] { "okved", "oktmo" }, info.ExtraKeys);
                Assert.Equal(File.GetLastWriteTime(current), info.UpdateTime);

                Assert.Equal(File.ReadAllBytes(current), Unzip(client.GetTemplateBody(new Guid(info.ObjectId))));
                var refusal = Assert.Throws<ApplicationException>(() => client.GetTemplateBody(Guid.NewGuid()));
                Assert.Contains("не найден", refusal.Message);
            }
        }

        [Fact]
        public void Report_UploadedAndItsSignedReceiptLoadedBack()
        {
            const string name = "0601013_1_2_12345678_2024_1";
            string description = "<?xml version=\"1.0\" encoding=\"utf-8\"?><пакет версияФормата=\"1.0\" типТранзакции=\"отчет ЕССО\">" +
                                 ReportEntry(name) + ReportEntry("missing") + "</пакет>";

            using (var client = Client(true, "secret"))
            {
                UploadedReportInfo[] uploaded = client.UploadReports(Package(description, name + ".bin"));

                Assert.Equal(new[] { name + ".xml", "missing.xml" }, uploaded.Select(u => u.FileName));
                Assert.NotEqual(Guid.Empty, uploaded[0].SsoId);
                Assert.Equal(Guid.Empty, uploaded[1].SsoId);
                Assert.Contains("missing.xml", uploaded[1].Message);

                NotificationProperties[] properties = client.GetNotificationsProperties(new List<ReportIdentification>
                {
                    new ReportIdentification { OfflineId = 7, OnlineId = uploaded[0].SsoId.ToString() },
                    new ReportIdentification { OfflineId = 8, OnlineId = Guid.Empty.ToString() }
                });
                NotificationProperties property = Assert.Single(properties);
                Assert.Equal(7, property.ReportIdentification.OfflineId);
                Assert.Equal(name + ".zip", property.Filename);

                // The package as NotificationLoader reads it: a receipt of the report with the TOGS signature and certificate.
                byte[] notification = client.GetNotification(property.Id);
                var packageDescription = new XmlDocument();
                packageDescription.Load(new MemoryStream(Unzip(notification, "packageDescription.xml")));
                Assert.Equal("квитанция ЕССО", packageDescription.DocumentElement.GetAttribute("типТранзакции"));
                Assert.Equal(name, packageDescription.DocumentElement.GetAttribute("идентификаторДокументооборота"));

                byte[] receipt = Unzip(notification, "receipt.xml");
                var certificate = new X509Certificate2(Unzip(notification, "togs.cer"));
                Func<byte[], bool> verify = body =>
                {
                    var document = new XmlDocument { PreserveWhitespace = true };
                    document.Load(new MemoryStream(body));
                    var signature = new XmlDocument { PreserveWhitespace = true };
                    signature.Load(new MemoryStream(Unzip(notification, "receipt.sig.xml")));
                    string error, stack;
                    return XmlSignerFactory.Create(XmlSignerType.WindowsCryptoAPI, String.Empty)
                        .Verify(XmlLoader.LoadSignedXml(document, signature, null), certificate, out error, out stack);
                };
                Assert.True(verify(receipt));
                Assert.Contains("Отчёт " + name + " принят", Encoding.UTF8.GetString(receipt));
                Assert.False(verify(Encoding.UTF8.GetBytes(Encoding.UTF8.GetString(receipt).Replace("принят", "отклонён"))));
            }
        }

        [Fact]
        public void SecureOperations_RefusedWithoutValidPassword()
        {
            byte[] package = Package("<пакет/>");
            using (var wrong = Client(true, "wrong"))
            using (var none = Client(true))
            using (var unsecure = Client(false, "secret"))
            {
                Assert.Equal("Неверное имя пользователя или пароль", Assert.Throws<ApplicationException>(() => wrong.UploadReports(package)).Message);
                Assert.Equal("Не заданы имя пользователя и пароль", Assert.Throws<ApplicationException>(() => none.GetNotification(Guid.NewGuid().ToString())).Message);
                // Credentials go only to the secure service.
                Assert.Throws<ApplicationException>(() => unsecure.UploadReports(package));
            }
            Assert.Empty(Directory.GetFiles(Path.Combine(_folder, "packages")));

            // A server that cannot be reached stays a WebException, which the actions report as a connection failure.
            _server.Dispose();
            using (var client = Client(false))
            {
                Assert.Throws<WebException>(() => client.GetActualVersion());
            }
        }

        [Fact]
        public void NewestVersion_FoundAndItsPackageServed()
        {
            string update = Path.Combine(_folder, "update");
            File.WriteAllText(Path.Combine(update, "2.9.0.0.zip"), "old");
            File.WriteAllText(Path.Combine(update, "2.10.0.0.zip"), "new");
            File.WriteAllText(Path.Combine(update, "readme.zip"), "not a version");

            using (var client = Client(false))
            {
                ApplicationVersionInfo version = client.GetActualVersion();

                Assert.Equal("2.10.0.0", version.Version);
                Assert.Equal("new", new WebClient().DownloadString(_url + "/" + version.RelativeDownloadPath));
            }
        }
    }
}
