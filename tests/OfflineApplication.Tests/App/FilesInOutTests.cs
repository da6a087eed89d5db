/*
 * Tests the program's file jobs end to end, on a started program whose database holds reports made
 * for the test. The jobs covered are unloading reports to XML files, building the signed reports
 * archive, unloading by templates into nested zips, loading a signed receipt package and XML
 * protocols, and the open-folder button. Each test starts the program through TestProgram, sets by
 * reflection the private fields a dialog would fill, calls the job's worker method directly, then
 * checks the Done or result text and the report state read back from the database. The Stop in
 * each finally block closes the program even when an assertion fails.
 */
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

namespace OfflineApplication.Tests.App
{
    /// <summary>
    /// Reports written to files and what comes back (notifications, protocols), on reports the code made and stored
    /// in the embedded database of the started program. The jobs run past their dialogs: the folder, files and
    /// answers a user would give are handed to the code the dialogs lead to.
    /// </summary>
    [Collection("Database")]
    public class FilesInOutTests
    {
        /// <summary>
        /// Loaded once for the class and shared by every test; Total reads report bytes against
        /// this template.
        /// </summary>
        private static readonly WsrtTemplate Wsrt = TestProgram.Template(610013);

        private static string NewFolder()
        {
            // The "N" format gives 32 hex digits with no hyphens, so every call makes a fresh,
            // empty folder and tests never see each other's files.
            var folder = Path.Combine(Path.GetTempPath(), "oa010-files-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        private static string Total(byte[] reportXml)
        {
            // Loads the XML against Wsrt and casts the object at path "[1][1][2]" to
            // WsrValueContainer; the cast throws if that object is of another type.
            return ((WsrValueContainer)WsrReport.LoadFromBytes(reportXml, Wsrt, false, true).FindReportObject("[1][1][2]")).Value;
        }

        [Fact]
        public void SavedToFolder_ReportsLoadBackWithTheirValuesAndAreMarkedUnloaded()
        {
            MainForm form;
            TestPage page;
            // Two reports; the unload assertions below expect their totals to read 101.5 and 102.5
            // in that order.
            var reports = TestProgram.StartWithReports(Wsrt.Code, 2, false, out form, out page);
            try
            {
                // Cast to the concrete action so its Done event and private fields can be reached.
                var action = (SaveReportDocumentToFile)ActionsManager.Instance["SaveReportDocumentToFile"];
                // CanDo is asserted right after, so the test depends on the checked reports making
                // the action runnable.
                page.Check(reports.ToArray());
                Assert.True(action.CanDo);
                string done = null;
                // The handler keeps only the last Done text, so each later assertion on done sees
                // the most recent run.
                ActionProgressDoneEventHandler onDone = (sender, e) => done = e.Text;
                action.Done += onDone;
                var folder = NewFolder();
                // The folder the user picks in the folder dialog, then the worker's run.
                typeof(SaveReportDocumentToFile).GetField("_unloadedFolder", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(action, folder);
                // Called the way a BackgroundWorker would call it: a null sender and fresh
                // DoWorkEventArgs.
                TestProgram.Call(action, typeof(SaveReportDocumentToFile), "UnloadToXMLFiles", null, new DoWorkEventArgs(null));
                // Unsubscribed so the handler is not added twice when the second run subscribes
                // again.
                action.Done -= onDone;

                Assert.Contains("выгружено отчётов: 2", done);
                // One file per report, so the count must equal the number of reports unloaded.
                Assert.Equal(2, Directory.GetFiles(folder).Length);
                // Each file is named by the Reports library and holds its report's values.
                Assert.Equal(new[] { "101.5", "102.5" }, reports.Select(r =>
                    Total(File.ReadAllBytes(Directory.GetFiles(folder, r.GetReportFileNameFormatted(false) + "__*.xml").Single()))));
                // Each report is read back from the database, which shows that the unload stored
                // the new state and did not only change the object in memory.
                Assert.All(reports, r => Assert.Equal(ReportState.Unloaded, TestProgram.Stored(r).TargetState));

                // In the signing mode a report already signed is written as it is, with no signing prompt.
                var mode = OfflineConfiguration.Default.Mode;
                // Mode is global configuration, so its earlier value is restored in the finally
                // block for other tests.
                OfflineConfiguration.Default.Mode = OfflineApplicationMode.Sos;
                try
                {
                    // Only the first report is signed and then checked alone, so the run below
                    // should unload exactly one report.
                    reports[0].ChangeState(ReportState.Signed);
                    page.Check(reports[0]);
                    action.Done += onDone;
                    // A fresh folder keeps this run's file apart from the two written before.
                    typeof(SaveReportDocumentToFile).GetField("_unloadedFolder", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(action, NewFolder());
                    TestProgram.Call(action, typeof(SaveReportDocumentToFile), "UnloadToXMLFiles", null, new DoWorkEventArgs(null));
                    action.Done -= onDone;
                    Assert.Contains("выгружено отчётов: 1", done);
                }
                finally
                {
                    // Restored even if the signed-mode run fails, so later tests start in the
                    // original mode.
                    OfflineConfiguration.Default.Mode = mode;
                }
            }
            finally
            {
                // Closes the form and page whatever happened in the test.
                TestProgram.Stop(form, page);
            }
        }

        [Fact]
        public void ReportsArchive_HoldsEverySignedReportAndThePackageDescription()
        {
            MainForm form;
            TestPage page;
            var reports = TestProgram.StartWithReports(Wsrt.Code, 2, false, out form, out page);
            try
            {
                // Each report is signed and saved into the page's session, then SaveChanges
                // commits them all before the archive reads them.
                foreach (var report in reports)
                {
                    report.ChangeState(ReportState.Signed);
                    report.Save(page.Context.Session);
                }
                page.Context.SaveChanges();
                var folder = NewFolder();

                // The folder given, as CreateReportsArchive passes the one chosen in its dialog.
                var packets = ReportArchiveCreator.CreateZipPackets(reports, folder, page.Context);

                // Both reports must land in one packet; its Key is the zip path and its Value the
                // reports it holds.
                var packet = packets.Single();
                Assert.Equal(reports, packet.Value);
                using (var zip = new ZipFile(packet.Key))
                {
                    // The package description entry is parsed to check its transaction type,
                    // sender and document count.
                    var description = PackageDescription.Create(zip.GetInputStream(zip.GetEntry("packageDescription.xml")));
                    Assert.Equal("отчет ЕССО", description.TransactionType);
                    Assert.Equal(reports[0].Organization.Okpo, description.Sender.SubjectId);
                    Assert.Equal(2, description.Documents.Length);
                    foreach (var report in reports)
                    {
                        // Each document is matched by DocumentId equal to the report's file name,
                        // and its content entry must equal the stored report body byte for byte.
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
                TestProgram.Stop(form, page);
            }
        }

        /// <summary>
        /// Reads a zip held in memory and returns the one entry whose name matches the regex.
        /// SingleOrDefault throws if several names match; if none matches, the assertion message
        /// lists every entry name.
        /// </summary>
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
            TestPage page;
            var reports = TestProgram.StartWithReports(Wsrt.Code, 2, false, out form, out page);
            try
            {
                foreach (var report in reports)
                {
                    // Correct is the state this unload takes, and it is saved so the query for
                    // reports to unload sees it.
                    report.ChangeState(ReportState.Correct);
                    report.Save(page.Context.Session);
                }
                page.Context.SaveChanges();
                // Fetched by name and reached only by reflection; the helper below finds its
                // private instance fields.
                var action = ActionsManager.Instance["SaveReportsByTeplates"];
                var type = action.GetType();
                Func<string, FieldInfo> field = name => type.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
                var folder = NewFolder();
                // What Do takes from the settings and the dialogs: the statistics office number, the first quarter of
                // the template chosen in TemplatesSelectorPart and the folder chosen for the archive.
                OfflineConfiguration.Default.TogsNumber = "71";
                // The office number is copied from the settings into the action, as Do would do.
                field("_togsNumber").SetValue(action, OfflineConfiguration.Default.TogsNumber);
                // One template entry with its year, quarter number and quarterly period type,
                // standing for the pick made in the selector.
                var templates = new List<TemplateDataToUnload>
                {
                    new TemplateDataToUnload { Id = reports[0].TemplateId, Code = Wsrt.Code, Okud = Wsrt.Okud.ToString(), Year = "2024", PeriodNumber = "1", PeriodType = WsrtPeriodType.Quarterly }
                };
                field("_selectedTemplates").SetValue(action, templates);
                // The job's own query picks the reports for the chosen templates and period, and
                // its result becomes the selection.
                field("_selectedReports").SetValue(action, TestProgram.Call(action, type, "GetReportDocumentsForUnload", templates));
                field("_unloadedFolder").SetValue(action, folder);
                // The archive name is built by the job itself inside the chosen folder.
                field("_unloadZipFileName").SetValue(action, TestProgram.Call(action, type, "CreateResultFileName", folder));
                // Left null, so only one archive is written and the folder holds a single file.
                field("_unloadSuperSecretZipFileName").SetValue(action, null);
                string done = null;
                ActionProgressDoneEventHandler onDone = (sender, e) => done = e.Text;
                ((IProgressAction)action).Done += onDone;
                TestProgram.Call(action, type, "UnloadToFiles", null, new DoWorkEventArgs(null));
                ((IProgressAction)action).Done -= onDone;

                // Only one of the two Correct reports is counted, which matches the period chosen
                // above.
                Assert.Contains("- выгружено отчётов: 1", done);
                var result = File.ReadAllBytes(Directory.GetFiles(folder).Single());
                // The outer archive holds a per-template zip whose name starts with the office
                // number "71" and the template code with a leading zero.
                var okudZip = Unzip(result, "^71_0610013_.*\\.zip$");
                // Three levels: per-template zip, then the reports zip, then the report's XML
                // named by its formatted file name followed by "__".
                var reportXml = Unzip(Unzip(okudZip, "^71_otchet_0610013_.*\\.zip$"), "^" + reports[0].GetReportFileNameFormatted(true) + "__.*\\.xml$");
                Assert.Equal("101.5", Total(reportXml));
                // The same per-template zip also holds a respondents zip; its CSV must name the
                // report's organization by Okpo.
                var respondents = Unzip(okudZip, "^71_resp_0610013_.*\\.zip$");
                Assert.Contains(reports[0].Organization.Okpo, Encoding.UTF8.GetString(Unzip(respondents, "^71_resp_.*\\.csv$")));
            }
            finally
            {
                // Cleared in the finally block so the office number set above does not leak into
                // other tests.
                OfflineConfiguration.Default.TogsNumber = string.Empty;
                TestProgram.Stop(form, page);
            }
        }

        /// <summary>
        /// A receipt package as the statistics office sends it: description, receipt, its signature by the office's
        /// certificate and the certificate itself; <paramref name="change"/> alters the receipt after signing.
        /// </summary>
        private static string MakeReceiptZip(string folder, string reportFileName, Func<byte[], byte[]> change)
        {
            // The signer comes from the server assembly reached through the extern alias and is
            // given the folder to work in.
            var signer = new server::IntegrationServer.TogsSigner(folder);
            var receipt = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<квитанция>\n  <Text>Отчёт принят</Text>\n</квитанция>\n");
            // The signature covers the original receipt bytes, while the zip stores change's
            // output, so a test can alter the receipt after it was signed.
            var signature = signer.Sign(receipt);

            var description = new PackageDescription("1.0", "сдача отчетности ЕССО", reportFileName);
            description.SetTransactionType("квитанция ЕССО");
            // The certificate goes in as a binary document, and the receipt as an XML document
            // that names its signature file.
            description.AddBinaryDocument("togs.cer", "togs.cer", "сертификат", false, false);
            description.AddXmlDocument("receipt.xml", "receipt.xml", "квитанция", false, false).AddSignature("receipt.sig.xml", "Представитель ТОГС");
            var descriptionXml = new MemoryStream();
            // The description is serialized into memory so it can be written as the first zip
            // entry.
            new XmlSerializer(typeof(PackageDescription)).Serialize(descriptionXml, description);

            // A GUID name keeps the two packages built in one test from overwriting each other.
            var file = Path.Combine(folder, Guid.NewGuid().ToString("N") + ".zip");
            using (var zip = new ZipOutputStream(File.Create(file)))
            {
                // Four entries: description, certificate, possibly changed receipt and its
                // signature, each written whole.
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
            TestPage page;
            var report = TestProgram.StartWithReports(Wsrt.Code, 1, false, out form, out page).Single();
            try
            {
                var folder = NewFolder();
                // (a declaration without encoding, which means UTF-8)
                var good = MakeReceiptZip(folder, report.ReportFileName, b => Encoding.UTF8.GetBytes(Encoding.UTF8.GetString(b).Replace(" encoding=\"utf-8\"", "")));
                // One extra character added after signing is enough to break the signature check.
                var changed = MakeReceiptZip(folder, report.ReportFileName, b => Encoding.UTF8.GetBytes(Encoding.UTF8.GetString(b).Replace("принят", "принят!")));
                var action = ActionsManager.Instance["LoadNotificationsFromFile"];

                // The files the user picks in the open dialog, then the worker's run.
                var result = (string)TestProgram.Call(action, action.GetType(), "Run", new List<string> { changed });
                // The changed package is refused with a signature error, counted as processed but
                // not loaded, and the report stays Saved.
                Assert.Contains("Некорректная ЭП квитанции!", result);
                Assert.StartsWith("Обработано 1, из них загружено 0", result);
                Assert.Equal(ReportState.Saved, TestProgram.Stored(report).TargetState);

                // The good package is loaded: the report becomes Sent and its last notification is
                // the receipt text of type Receipt.
                result = (string)TestProgram.Call(action, action.GetType(), "Run", new List<string> { good });
                Assert.StartsWith("Обработано 1, из них загружено 1", result);
                var stored = TestProgram.Stored(report);
                Assert.Equal(ReportState.Sent, stored.TargetState);
                Assert.Equal("Отчёт принят", stored.LastNotification.TextBody);
                Assert.Equal(ReportNotificationType.Receipt, stored.LastNotification.Type);

                // The same package again is not attached twice.
                result = (string)TestProgram.Call(action, action.GetType(), "Run", new List<string> { good });
                // Loading the same package a third time reports it as already loaded.
                Assert.Contains("уже загружено", result);
            }
            finally
            {
                TestProgram.Stop(form, page);
            }
        }

        [Fact]
        public void ProtocolXml_MarksItsReportCorrectOrNotCorrect()
        {
            MainForm form;
            TestPage page;
            var reports = TestProgram.StartWithReports(Wsrt.Code, 2, false, out form, out page);
            try
            {
                var folder = NewFolder();
                var files = new List<string>();
                // Paired with reports by index: the first gets an Ok protocol and the second one
                // with Errors.
                var statuses = new[] { ProtocolStatus.Ok, ProtocolStatus.Errors };
                for (int i = 0; i < reports.Count; i++)
                {
                    var file = Path.Combine(folder, "protocol" + i + ".xml");
                    // The protocol names the file the report was unloaded to.
                    using (var stream = File.Create(file))
                    {
                        // The protocol names the report's file followed by the "__" suffix the
                        // unload gives, which lets the job find the report.
                        Protocol.CreateStub(reports[i].ReportFileName + "__202405061200.xml", statuses[i], reports[i].WsrBody).WriteToStream(stream, true, false);
                    }
                    files.Add(file);
                }
                // A non-protocol XML file is counted as processed (3 in all) but not loaded (2).
                var notProtocol = Path.Combine(folder, "other.xml");
                File.WriteAllText(notProtocol, "<other/>");
                files.Add(notProtocol);
                var action = ActionsManager.Instance["LoadProtocolsFromXml"];
                // The job's argument type is a private nested class, so it is built and filled by
                // reflection.
                var argument = Activator.CreateInstance(action.GetType().GetNestedType("LoadProtocolsFromXmlContext", BindingFlags.NonPublic));
                argument.GetType().GetProperty("ProtocolFilesPaths").SetValue(argument, files.ToArray());

                var result = (string)TestProgram.Call(action, action.GetType(), "Run", argument);

                Assert.Contains("Файл \"other\" не является протоколом.", result);
                Assert.Contains("Обработано 3 файл(-а/ов), из них загружено 2.", result);
                // Ok marks the first report Correct and Errors marks the second NotCorrect.
                Assert.Equal(new[] { ReportState.Correct, ReportState.NotCorrect }, reports.Select(r => TestProgram.Stored(r).TargetState).ToArray());
                // A fresh context reads from the database rather than from the page's session, so
                // the stored protocol is what gets checked.
                using (var context = Database.Instance.CreateContext())
                {
                    var protocol = context.Session.Get<ReportDocument>(reports[1].Id).Protocols.Single();
                    Assert.Equal(ProtocolStatus.Errors, protocol.Status);
                    // Both the stored Status and the parsed protocol object must carry Errors.
                    Assert.Equal(ProtocolStatus.Errors, protocol.ProtocolObj.Status);
                }
            }
            finally
            {
                TestProgram.Stop(form, page);
            }
        }

        [Fact]
        public void OpenFolderButton_StartsExplorerWithTheFileSelected()
        {
            var folder = NewFolder();
            var file = Path.Combine(folder, "пакет 1.zip");
            // An empty file with a space in its name, to check the path is passed as one argument.
            File.WriteAllText(file, "");
            // explorer.exe as Mono finds it, on PATH: here one that writes down its arguments.
            var record = Path.Combine(folder, "args.txt");
            // A shell script named explorer.exe that writes each argument it gets on its own line
            // into args.txt.
            File.WriteAllText(Path.Combine(folder, "explorer.exe"), "#!/bin/sh\nprintf '%s\\n' \"$@\" > '" + record + "'\n");
            // The script must be executable to be started from PATH; WaitForExit makes sure chmod
            // has finished first.
            System.Diagnostics.Process.Start("chmod", "+x " + Path.Combine(folder, "explorer.exe")).WaitForExit();
            var path = Environment.GetEnvironmentVariable("PATH");
            // The folder goes first on PATH, joined with ':' as on Unix, so this script is found
            // before any other.
            Environment.SetEnvironmentVariable("PATH", folder + ":" + path);
            try
            {
                using (var progress = new ActionProgressFormWithOpenFolders(new SaveReportDocumentToFile()) { PathOpenFolderWithFile = file })
                {
                    // The private click handler is called directly with the form as sender.
                    TestProgram.Call(progress, typeof(ActionProgressFormWithOpenFolders), "buttonOpenFolder_Click", progress, EventArgs.Empty);
                }
                // Polls for up to 100 × 100 ms = 10 s, since the process is started without
                // waiting for it.
                for (int i = 0; i < 100 && !File.Exists(record); i++)
                {
                    Thread.Sleep(100);
                }
                // A further 200 ms lets the script finish writing once the file exists.
                Thread.Sleep(200);
                // The form passes "/select," and the full path as two separate arguments, and the
                // path keeps its space.
                Assert.Equal(new[] { "/select,", file }, File.ReadAllLines(record));
            }
            finally
            {
                // PATH is restored even if the assertion fails.
                Environment.SetEnvironmentVariable("PATH", path);
            }
        }
    }
}
