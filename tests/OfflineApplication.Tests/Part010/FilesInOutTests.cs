extern alias server;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using Draveno.Cyrovel.Velbevo.OfflineApplication;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions.MasterDetail;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions.ReportActions;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Data;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Model;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Configuration;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Misc;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.MasterDetail;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Windows;
using Draveno.Cyrovel.Velbevo.Reports;
using Draveno.Cyrovel.Velbevo.Reports.Packages;
using Draveno.Cyrovel.Velbevo.Reports.Protocol;
using Draveno.Cyrovel.Velbevo.Reports.Templates;
using ICSharpCode.SharpZipLib.Zip;
using OfflineApplication.Business.Data;
using Xunit;
using Control = System.Windows.Forms.Control;

namespace OfflineApplication.Tests.Part010
{
    /// <summary>
    /// Reports written to files and what comes back (notifications, protocols), on reports the code made and stored
    /// in the embedded database of the started program. The jobs run past their dialogs: the folder, files and
    /// answers a user would give are handed to the code the dialogs lead to.
    /// </summary>
    [Collection("Part004 database")]
    public class FilesInOutTests
    {
        private const string TemplateXml =
@"<?xml version=""1.0"" encoding=""utf-8""?>
<metaForm code=""610013"" idp=""4"" idf=""13"" shifr=""13-Т"" name=""Проба файлов"" obj=""okpo"" OKUD=""610013"" version=""01-01-2024"" format-version=""1.3"">
  <settings><sign>false</sign><validation>always</validation><notEmpty>false</notEmpty></settings>
  <title><item field=""okpo"" name=""ОКПО"" /></title>
  <sections>
    <section code=""1"" name=""Отгрузка"">
      <columns>
        <column code=""1"" type=""B"" name=""Код строки"" />
        <column code=""2"" type=""Z"" name=""Всего""><default-cell column=""2"" format=""N(10,2)"" inputType=""1"" /></column>
      </columns>
      <rows><row code=""1"" type=""F"" name=""Всего"" /></rows>
    </section>
  </sections>
</metaForm>";

        /// <summary>The reports page with given reports checked.</summary>
        internal class ReportsPage : IMasterDetailView
        {
            public Control MasterControl { get; } = new Panel();
            public IFilter Filter { get { return null; } }
            public IDictionary<string, IApplicationAction> ToolbarActions { get; } = new Dictionary<string, IApplicationAction>();
            public DocumentObjectBase SelectedDocument { get; set; }
            public IList<DocumentObjectBase> CheckedItems { get; } = new List<DocumentObjectBase>();
            public OfflineDbSessionContext Context { get; } = Database.Instance.CreateContext();
            public void RefreshCollectionView() { }
            public bool SetSelectedObject(IDocumentObject document) { return false; }
            public event EventHandler<MasterDetailSelectionChangedEventArgs> SelectedRowChanged;
            public event EventHandler<MasterDetailSelectionChangedEventArgs> CheckedItemsChanged;

            public void Check(IEnumerable<ReportDocument> reports)
            {
                CheckedItems.Clear();
                foreach (var r in reports) CheckedItems.Add(r);
                CheckedItemsChanged(this, new MasterDetailSelectionChangedEventArgs(typeof(ReportDocument), CheckedItems.Count > 0));
            }
        }

        private static readonly WsrtTemplate Wsrt = WsrtTemplate.LoadFromBytes(Encoding.UTF8.GetBytes(TemplateXml));

        static FilesInOutTests()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(ProgramStartTests).TypeHandle);
        }

        /// <summary>
        /// Starts the program with the reports page and stores saved reports of a new organization, one per quarter,
        /// each with its own total; returns them as the page's context loaded them.
        /// </summary>
        internal static List<ReportDocument> Start(int count, out MainForm form, out ReportsPage page)
        {
            form = (MainForm)Program.Start();
            var ids = new List<int>();
            using (var context = Database.Instance.CreateContext())
            {
                var template = context.GetByTemplateCodeAndVersion(Wsrt.Code, Wsrt.Version);
                if (template == null)
                {
                    template = Template.CreateTemplate(Wsrt, context);
                    template.SetActualAndSave(context.Session);
                }
                var organization = new Organization { Okpo = new Random().Next(10000000, 99999999).ToString(), ShortName = "ООО Файл" };
                organization.Save(context.Session);
                for (int i = 1; i <= count; i++)
                {
                    var report = new ReportDocument(template, 2024) { Organization = organization, PeriodNumber = i };
                    ((WsrValueContainer)report.WsrBody.FindReportObject("[1][1][2]")).Value = (100 + i) + ".5";
                    report.SaveReport(context.Session);
                    context.SaveChanges();
                    ids.Add(report.Id);
                }
            }
            var reportsPage = page = new ReportsPage();
            MasterDetailControl.PageFactories.TryGetValue(MasterDetailsPage.Reports, out _reportsFactory);
            MasterDetailControl.PageFactories[MasterDetailsPage.Reports] = () => reportsPage;
            form.MasterDetail.ShowPage(MasterDetailsPage.Reports, null);
            return ids.Select(id => reportsPage.Context.Session.Get<ReportDocument>(id)).ToList();
        }

        private static Func<IMasterDetailView> _reportsFactory;

        internal static void Stop(MainForm form, ReportsPage page)
        {
            // The program's own reports page is put back for the other tests.
            MasterDetailControl.PageFactories[MasterDetailsPage.Reports] = _reportsFactory;
            page.Context.Dispose();
            form.Dispose();
        }

        internal static ReportDocument Stored(ReportDocument report)
        {
            using (var context = Database.Instance.CreateContext())
            {
                return context.Session.Get<ReportDocument>(report.Id);
            }
        }

        private static string NewFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), "oa013-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        internal static object Call(object target, Type type, string method, params object[] args)
        {
            try
            {
                return type.GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, args);
            }
            catch (TargetInvocationException ex)
            {
                throw ex.InnerException;
            }
        }

        private static string Total(byte[] reportXml)
        {
            return ((WsrValueContainer)WsrReport.LoadFromBytes(reportXml, Wsrt, false, true).FindReportObject("[1][1][2]")).Value;
        }

        [Fact]
        public void SavedToFolder_ReportsLoadBackWithTheirValuesAndAreMarkedUnloaded()
        {
            MainForm form;
            ReportsPage page;
            var reports = Start(2, out form, out page);
            try
            {
                var action = (SaveReportDocumentToFile)ActionsManager.Instance["SaveReportDocumentToFile"];
                page.Check(reports);
                Assert.True(action.CanDo);
                string done = null;
                ActionProgressDoneEventHandler onDone = (sender, e) => done = e.Text;
                action.Done += onDone;
                var folder = NewFolder();
                // The folder the user picks in the folder dialog, then the worker's run.
                typeof(SaveReportDocumentToFile).GetField("_unloadedFolder", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(action, folder);
                Call(action, typeof(SaveReportDocumentToFile), "UnloadToXMLFiles", null, new DoWorkEventArgs(null));
                action.Done -= onDone;

                Assert.Contains("выгружено отчётов: 2", done);
                Assert.Equal(2, Directory.GetFiles(folder).Length);
                // Each file is named by part 003 and holds its report's values.
                Assert.Equal(new[] { "101.5", "102.5" }, reports.Select(r =>
                    Total(File.ReadAllBytes(Directory.GetFiles(folder, r.GetReportFileNameFormatted(false) + "__*.xml").Single()))));
                Assert.All(reports, r => Assert.Equal(ReportState.Unloaded, Stored(r).TargetState));
            }
            finally
            {
                Stop(form, page);
            }
        }

        [Fact]
        public void ReportsArchive_HoldsEverySignedReportAndThePackageDescription()
        {
            MainForm form;
            ReportsPage page;
            var reports = Start(2, out form, out page);
            try
            {
                foreach (var report in reports)
                {
                    report.ChangeState(ReportState.Signed);
                    report.Save(page.Context.Session);
                }
                page.Context.SaveChanges();
                var folder = NewFolder();

                // The folder given, as CreateReportsArchive passes the one chosen in its dialog.
                var packets = ReportArchiveCreator.CreateZipPackets(reports, folder, page.Context);

                var packet = packets.Single();
                Assert.Equal(reports, packet.Value);
                using (var zip = new ZipFile(packet.Key))
                {
                    var description = PackageDescription.Create(zip.GetInputStream(zip.GetEntry("packageDescription.xml")));
                    Assert.Equal("отчет ЕССО", description.TransactionType);
                    Assert.Equal(reports[0].Organization.Okpo, description.Sender.SubjectId);
                    Assert.Equal(2, description.Documents.Length);
                    foreach (var report in reports)
                    {
                        var document = description.Documents.Single(d => d.DocumentId == report.ReportFileName);
                        var entry = zip.GetEntry(document.Content.FileName);
                        var body = new MemoryStream();
                        zip.GetInputStream(entry).CopyTo(body);
                        Assert.Equal(report.Body, body.ToArray());
                    }
                }
            }
            finally
            {
                Stop(form, page);
            }
        }

        private static byte[] Unzip(byte[] zip, string namePattern)
        {
            using (var file = new ZipFile(new MemoryStream(zip)))
            {
                var names = file.Cast<ZipEntry>().Select(e => e.Name).ToList();
                var entry = file.GetEntry(names.SingleOrDefault(n => System.Text.RegularExpressions.Regex.IsMatch(n, namePattern)) ?? string.Join(", ", names));
                Assert.True(entry != null, namePattern + " not in " + string.Join(", ", names));
                var body = new MemoryStream();
                file.GetInputStream(entry).CopyTo(body);
                return body.ToArray();
            }
        }

        [Fact]
        public void SavedByTemplates_ZipHoldsTheCompletedReportsOfTheChosenPeriodAndTheirRespondents()
        {
            MainForm form;
            ReportsPage page;
            var reports = Start(2, out form, out page);
            try
            {
                foreach (var report in reports)
                {
                    report.ChangeState(ReportState.Completed);
                    report.Save(page.Context.Session);
                }
                page.Context.SaveChanges();
                var action = ActionsManager.Instance["SaveReportsByTeplates"];
                var type = action.GetType();
                Func<string, FieldInfo> field = name => type.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
                var folder = NewFolder();
                // What Do takes from the settings and the dialogs: the statistics office number, the first quarter of
                // the template chosen in TemplatesSelectorPart and the folder chosen for the archive.
                OfflineConfiguration.Default.TogsNumber = "71";
                field("_togsNumber").SetValue(action, OfflineConfiguration.Default.TogsNumber);
                var templates = new List<TemplateDataToUnload>
                {
                    new TemplateDataToUnload { Id = reports[0].TemplateId, Code = Wsrt.Code, Okud = Wsrt.Okud.ToString(), Year = "2024", PeriodNumber = "1", PeriodType = WsrtPeriodType.Quarterly }
                };
                field("_selectedTemplates").SetValue(action, templates);
                field("_selectedReports").SetValue(action, Call(action, type, "GetReportDocumentsForUnload", templates));
                field("_unloadedFolder").SetValue(action, folder);
                field("_unloadZipFileName").SetValue(action, Call(action, type, "CreateResultFileName", folder));
                field("_unloadSuperSecretZipFileName").SetValue(action, null);
                string done = null;
                ActionProgressDoneEventHandler onDone = (sender, e) => done = e.Text;
                ((IProgressAction)action).Done += onDone;
                Call(action, type, "UnloadToFiles", null, new DoWorkEventArgs(null));
                ((IProgressAction)action).Done -= onDone;

                Assert.Contains("- выгружено отчётов: 1", done);
                var result = File.ReadAllBytes(Directory.GetFiles(folder).Single());
                var okudZip = Unzip(result, "^71_0610013_.*\\.zip$");
                var reportXml = Unzip(Unzip(okudZip, "^71_otchet_0610013_.*\\.zip$"), "^" + reports[0].GetReportFileNameFormatted(true) + "__.*\\.xml$");
                Assert.Equal("101.5", Total(reportXml));
                var respondents = Unzip(okudZip, "^71_resp_0610013_.*\\.zip$");
                Assert.Contains(reports[0].Organization.Okpo, Encoding.UTF8.GetString(Unzip(respondents, "^71_resp_.*\\.csv$")));
            }
            finally
            {
                OfflineConfiguration.Default.TogsNumber = string.Empty;
                Stop(form, page);
            }
        }

        /// <summary>
        /// A receipt package as the statistics office sends it: description, receipt, its signature by the office's
        /// certificate and the certificate itself; <paramref name="change"/> alters the receipt after signing.
        /// </summary>
        private static string MakeReceiptZip(string folder, string reportFileName, Func<byte[], byte[]> change)
        {
            var signer = new server::IntegrationServer.TogsSigner(folder);
            var receipt = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<квитанция>\n  <Text>Отчёт принят</Text>\n</квитанция>\n");
            var signature = signer.Sign(receipt);

            var description = new PackageDescription("1.0", "сдача отчетности ЕССО", reportFileName);
            description.SetTransactionType("квитанция ЕССО");
            description.AddBinaryDocument("togs.cer", "togs.cer", "сертификат", false, false);
            description.AddXmlDocument("receipt.xml", "receipt.xml", "квитанция", false, false).AddSignature("receipt.sig.xml", "Представитель ТОГС");
            var descriptionXml = new MemoryStream();
            new XmlSerializer(typeof(PackageDescription)).Serialize(descriptionXml, description);

            var file = Path.Combine(folder, Guid.NewGuid().ToString("N") + ".zip");
            using (var zip = new ZipOutputStream(File.Create(file)))
            {
                foreach (var entry in new[]
                {
                    Tuple.Create("packageDescription.xml", descriptionXml.ToArray()),
                    Tuple.Create("togs.cer", signer.Certificate),
                    Tuple.Create("receipt.xml", change(receipt)),
                    Tuple.Create("receipt.sig.xml", signature)
                })
                {
                    zip.PutNextEntry(new ZipEntry(entry.Item1));
                    zip.Write(entry.Item2, 0, entry.Item2.Length);
                }
            }
            return file;
        }

        [Fact]
        public void SignedReceiptZip_AttachesToItsReport_AndIsRefusedOnceAByteIsChanged()
        {
            MainForm form;
            ReportsPage page;
            var report = Start(1, out form, out page).Single();
            try
            {
                var folder = NewFolder();
                var good = MakeReceiptZip(folder, report.ReportFileName, b => b);
                var changed = MakeReceiptZip(folder, report.ReportFileName, b => Encoding.UTF8.GetBytes(Encoding.UTF8.GetString(b).Replace("принят", "принят!")));
                var action = ActionsManager.Instance["LoadNotificationsFromFile"];

                // The files the user picks in the open dialog, then the worker's run.
                var result = (string)Call(action, action.GetType(), "Run", new List<string> { changed });
                Assert.Contains("Некорректная ЭП квитанции!", result);
                Assert.StartsWith("Обработано 1, из них загружено 0", result);
                Assert.Equal(ReportState.Saved, Stored(report).TargetState);

                result = (string)Call(action, action.GetType(), "Run", new List<string> { good });
                Assert.StartsWith("Обработано 1, из них загружено 1", result);
                var stored = Stored(report);
                Assert.Equal(ReportState.Sent, stored.TargetState);
                Assert.Equal("Отчёт принят", stored.LastNotification.TextBody);
                Assert.Equal(ReportNotificationType.Notification, stored.LastNotification.Type);

                // The same package again is not attached twice.
                result = (string)Call(action, action.GetType(), "Run", new List<string> { good });
                Assert.Contains("уже загружено", result);
            }
            finally
            {
                Stop(form, page);
            }
        }

        [Fact]
        public void ProtocolXml_MarksItsReportCorrectOrNotCorrect()
        {
            MainForm form;
            ReportsPage page;
            var reports = Start(2, out form, out page);
            try
            {
                var folder = NewFolder();
                var files = new List<string>();
                var statuses = new[] { ProtocolStatus.Ok, ProtocolStatus.Errors };
                for (int i = 0; i < reports.Count; i++)
                {
                    var file = Path.Combine(folder, "protocol" + i + ".xml");
                    // The protocol names the file the report was unloaded to.
                    using (var stream = File.Create(file))
                    {
                        Protocol.CreateStub(reports[i].ReportFileName + "__202405061200.xml", statuses[i], reports[i].WsrBody).WriteToStream(stream, true, false);
                    }
                    files.Add(file);
                }
                var notProtocol = Path.Combine(folder, "other.xml");
                File.WriteAllText(notProtocol, "<other/>");
                files.Add(notProtocol);
                var action = ActionsManager.Instance["LoadProtocolsFromXml"];
                var argument = Activator.CreateInstance(action.GetType().GetNestedType("LoadProtocolsFromXmlContext", BindingFlags.NonPublic));
                argument.GetType().GetProperty("ProtocolFilesPaths").SetValue(argument, files.ToArray());

                var result = (string)Call(action, action.GetType(), "Run", argument);

                Assert.Contains("Файл \"other\" не является протоколом.", result);
                Assert.Contains("Обработано 3 файл(-а/ов), из них загружено 2.", result);
                Assert.Equal(new[] { ReportState.Correct, ReportState.NotCorrect }, reports.Select(r => Stored(r).TargetState).ToArray());
                using (var context = Database.Instance.CreateContext())
                {
                    var protocol = context.Session.Get<ReportDocument>(reports[1].Id).Protocols.Single();
                    Assert.Equal(ProtocolStatus.Errors, protocol.Status);
                    Assert.Equal(ProtocolStatus.Errors, protocol.ProtocolObj.Status);
                }
            }
            finally
            {
                Stop(form, page);
            }
        }

        [Fact]
        public void OpenFolderButton_StartsExplorerWithTheFileSelected()
        {
            var folder = NewFolder();
            var file = Path.Combine(folder, "пакет 1.zip");
            File.WriteAllText(file, "");
            // explorer.exe as Mono finds it, on PATH: here one that writes down its arguments.
            var record = Path.Combine(folder, "args.txt");
            File.WriteAllText(Path.Combine(folder, "explorer.exe"), "#!/bin/sh\nprintf '%s\\n' \"$@\" > '" + record + "'\n");
            System.Diagnostics.Process.Start("chmod", "+x " + Path.Combine(folder, "explorer.exe")).WaitForExit();
            var path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", folder + ":" + path);
            try
            {
                using (var progress = new ActionProgressFormWithOpenFolders(new SaveReportDocumentToFile()) { PathOpenFolderWithFile = file })
                {
                    Call(progress, typeof(ActionProgressFormWithOpenFolders), "buttonOpenFolder_Click", progress, EventArgs.Empty);
                }
                for (int i = 0; i < 100 && !File.Exists(record); i++)
                {
                    Thread.Sleep(100);
                }
                Thread.Sleep(200);
                Assert.Equal(new[] { "/select,", file }, File.ReadAllLines(record));
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
            }
        }
    }
}
