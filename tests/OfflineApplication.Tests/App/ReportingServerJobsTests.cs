/*
 * Runs the jobs that talk to the reporting server against a server from Integration.TestServer,
 * whose _url and _folder it uses: importing templates, sending a report and loading its
 * notifications, and checking for and unpacking an application update. The constructor points the
 * three service URLs of the shared configuration at _url, and Dispose puts the saved values back
 * before the base class disposes. Helpers build an authenticated client, set private fields and
 * call each job's worker directly with what its dialogs would give. The tests then inspect the
 * database, the server's folders and the texts the jobs report.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using Draveno.Cyrovel.Velbevo.OfflineApplication;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions.FileActions;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions.ReportActions;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Data;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Configuration;
using Draveno.Cyrovel.Velbevo.OfflineApplication.IntegrationClient;
using Draveno.Cyrovel.Velbevo.OfflineApplication.IntegrationClient.OnlineIntegrationService;
using Draveno.Cyrovel.Velbevo.OfflineApplication.IntegrationClient.PublicOnlineIntegrationService;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Windows;
using Xunit;

namespace OfflineApplication.Tests.App
{
    /// <summary>
    /// The jobs that talk to the reporting server, against its stand-in started on a free local port and serving the
    /// sample folder of the README's server command; the program's configuration points at it. The jobs run past their
    /// dialogs: the login, password and picks a user would give are handed to the code the dialogs lead to.
    /// </summary>
    [Collection("Database")]
    public class ReportingServerJobsTests : Integration.TestServer
    {
        /// <summary>
        /// Saved service URLs in the order secure, public, online app; Dispose restores them by the
        /// same index.
        /// </summary>
        private readonly string[] _urls;

        public ReportingServerJobsTests()
        {
            var config = OfflineConfiguration.Default;
            _urls = new[] { config.SecureServiceUrl, config.UnsecureServiceUrl, config.UnsecureOnlineAppUrl };
            // Both services live under the server's base URL, at "/secure" and "/public".
            config.SecureServiceUrl = _url + "/secure";
            config.UnsecureServiceUrl = _url + "/public";
            config.UnsecureOnlineAppUrl = _url;
        }

        public override void Dispose()
        {
            var config = OfflineConfiguration.Default;
            config.SecureServiceUrl = _urls[0];
            config.UnsecureServiceUrl = _urls[1];
            config.UnsecureOnlineAppUrl = _urls[2];
            // The URLs are restored before the base class disposes.
            base.Dispose();
        }

        /// <summary>A file of the sample folder that the README's server command serves.</summary>
        private static string Sample(string name, [CallerFilePath] string source = null)
        {
            // CallerFilePath gives this source file's path at compile time, so the sample is found
            // three folders up from it, and the source tree must exist where the tests run.
            return Path.Combine(Path.GetDirectoryName(source), "..", "..", "..", "stubs", "IntegrationServer", "sample", name);
        }

        private static IOnlineIntegration Client(string password)
        {
            var config = OfflineConfiguration.Default;
            var client = OnlineIntegrationServiceFactory.Default.GetOnlineIntegraionService(config.SecureServiceUrl, config.Proxy.GetProxySettings(), config.ServiceOperationTimeout, true, false);
            // User "resp" is fixed; the password varies so tests can give a wrong one and see the
            // refusal.
            client.SetCredentials("resp", password);
            return client;
        }

        private static void SetField(object target, string name, object value)
        {
            // GetField returns null for a missing field, so a wrong name ends in a
            // NullReferenceException here.
            target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
        }

        /// <summary>The templates job with the selection dialog left out (its preselected templates are taken).</summary>
        [Action("ImportTemplatesFromInternetPicked", "", "")]
        private class Import : ImportTemplatesFromInternet
        {
            /// <summary>
            /// Set when the job would tell the user that no templates were found; tests read it in
            /// place of that alert.
            /// </summary>
            public bool NothingToLoad;

            protected override bool DoRequest { get { return false; } }

            protected override void AlertTemplatesNotFound()
            {
                NothingToLoad = true;
            }

            /// <summary>What the list dialog and then the selection dialog give: the templates the user would load.</summary>
            public int ListAndPick(InternetDownloadForm form)
            {
                // The service address is set before listing, as the job's normal run would set it.
                ServiceUri = OfflineConfiguration.Default.UnsecureServiceUrl;
                TemplatesInfo = DownloadTemplateInfo(TemplatesToGetMode.Actual, form);
                // RequestUser is private in the base class, so it is called by reflection; its
                // dictionary holds the templates picked for loading.
                DownLoadedIds = (Dictionary<Guid, LoadTemplateInfo>)TestProgram.Call(this, typeof(ImportTemplatesFromInternet), "RequestUser", new object[] { TemplatesInfo });
                return DownLoadedIds.Count;
            }

            /// <summary>The download dialog's work, then the worker's run into the database.</summary>
            public global::OfflineApplication.Business.Business.LoadTemplatesResult DownloadAndStore(InternetDownloadForm form, StringBuilder log)
            {
                var bodies = DownloadZipPackage(TemplatesToGetMode.Actual, form);
                // The context is put into the base class's field for the store call and disposed
                // when the using block ends.
                using (_context = Database.Instance.CreateContext())
                {
                    return LoadTemplatesFromInternet(bodies, log, TemplatesInfo);
                }
            }
        }

        [Fact]
        public void Templates_ListedPickedDownloadedCheckedAndStored_ThenUpToDate()
        {
            string served = Path.Combine(_folder, "templates", "600002.xml");
            // The sample template is copied into the server's templates folder, which is what gets
            // listed.
            File.Copy(Sample("templates/600002.xml"), served);
            // A whole second: the database keeps the time to 0.1 ms.
            File.SetLastWriteTime(served, DateTime.Today.AddHours(9));
            var form = TestProgram.Start();
            try
            {
                var import = new Import();
                var log = new StringBuilder();
                using (var download = new InternetDownloadForm())
                {
                    Assert.Equal(1, import.ListAndPick(download));
                    var result = import.DownloadAndStore(download, log);
                    // One template downloaded gives one form created.
                    Assert.Equal(1, result.FormsCreated);
                }
                using (var context = Database.Instance.CreateContext())
                {
                    var template = context.GetByTemplateCodeAndVersion(600002, "01-01-2024");
                    Assert.Equal("Сведения о производстве продукции", template.Name);
                    // The stored update time must equal the served file's write time, which is why
                    // a whole hour is set above.
                    Assert.Equal(File.GetLastWriteTime(served), template.UpdateDateTime);
                    // The actual template for the code is the very object just loaded by version.
                    Assert.Same(template, context.GetActualTemplate(600002).ActualTemplate);
                }
                Assert.False(import.NothingToLoad);

                // Listed again: the stored template is up to date and nothing is offered.
                using (var download = new InternetDownloadForm())
                {
                    // Listed again, nothing is offered and the not-found path sets NothingToLoad.
                    Assert.Equal(0, import.ListAndPick(download));
                }
                Assert.True(import.NothingToLoad);

                // A body the server sends that is not a template is reported and not stored.
                File.WriteAllText(served, "<metaForm code=\"600002\" OKUD=\"600002\" version=\"02-01-2024\" idp=\"4\" name=\"Сведения\"><broken/></metaForm>");
                // A day ahead makes the broken body newer than the stored template, so it is
                // offered again.
                File.SetLastWriteTime(served, DateTime.Now.AddDays(1));
                // A new job instance starts with NothingToLoad false and no earlier state.
                var brokenImport = new Import();
                var errors = new List<string>();
                brokenImport.Error += (sender, e) => errors.Add(e.Text);
                using (var download = new InternetDownloadForm())
                {
                    Assert.Equal(1, brokenImport.ListAndPick(download));
                    Assert.Equal(0, brokenImport.DownloadAndStore(download, log).TemplatesCreated);
                }
                // Exactly one error is raised, and it reports the body as incorrect.
                Assert.Contains("некорректен", Assert.Single(errors));
                using (var context = Database.Instance.CreateContext())
                {
                    Assert.Null(context.GetByTemplateCodeAndVersion(600002, "02-01-2024"));
                }
            }
            finally
            {
                TestProgram.Stop(form);
            }
        }

        /// <summary>The send job's worker run with the password given in its dialog; returns what it reported.</summary>
        private static List<string> Send(string password)
        {
            var send = ActionsManager.Instance["CreateReportZipAndSend"];
            var log = new List<string>();
            // Only Error texts are collected; success messages also arrive through this event, as
            // the test below relies on.
            ActionProgressStepEventHandler onError = (sender, e) => log.Add(e.Text);
            ((IProgressAction)send).Error += onError;
            // The job's service is swapped for a client carrying the given password.
            SetField(send, "_integrationService", Client(password));
            TestProgram.Call(send, send.GetType(), "createPacketsAndSendThem", null, new DoWorkEventArgs(null));
            ((IProgressAction)send).Error -= onError;
            return log;
        }

        /// <summary>The notifications job's worker run for the given reports, with the password given in its dialog; returns its result and errors.</summary>
        private static string LoadNotifications(IEnumerable<ReportDocument> reports, string password)
        {
            var errors = new StringBuilder();
            var load = (LoadNotificationsFromInternet)ActionsManager.Instance["LoadNotificationsFromInternet"];
            List<ReportIdentification> identifications;
            using (var context = Database.Instance.CreateContext())
            {
                var ids = reports.Select(r => r.Id).ToList();
                // Keeps only the ready reports among those given, and turns each into the
                // identification the job sends.
                identifications = LoadNotificationsFromInternet.GetReportsReadyForLoadNotifications(context)
                    .Where(r => ids.Contains(r.Id))
                    .Select(LoadNotificationsFromInternet.GetReportIdentificationFromReportDocument).ToList();
            }
            // Every given report must be ready for notifications, or the job would silently ask
            // for fewer.
            Assert.Equal(reports.Count(), identifications.Count);
            SetField(load, "_integrationService", Client(password));
            ActionProgressStepEventHandler onError = (sender, e) => errors.AppendLine(e.Text);
            load.Error += onError;
            var result = (string)TestProgram.Call(load, typeof(LoadNotificationsFromInternet), "Run", identifications);
            load.Error -= onError;
            // The job's result and any error texts, joined so callers can search both.
            return result + Environment.NewLine + errors;
        }

        [Fact]
        public void Report_RefusedWithWrongPassword_ThenSentAndItsNotificationLoadedBackOnce()
        {
            MainForm form;
            TestPage page;
            // One report of template 610013, signed, saved, committed and then checked so the send
            // job picks it up.
            var report = TestProgram.StartWithReports(610013, 1, false, out form, out page).Single();
            try
            {
                report.ChangeState(ReportState.Signed);
                report.Save(page.Context.Session);
                page.Context.SaveChanges();
                page.Check(new[] { report });

                // A wrong password is refused: the report stays Signed and the server's packages
                // folder stays empty.
                var refused = Send("wrong");
                Assert.Contains(refused, m => m.Contains("Неверное имя пользователя или пароль"));
                Assert.Equal(ReportState.Signed, TestProgram.Stored(report).TargetState);
                Assert.Empty(Directory.GetFiles(Path.Combine(_folder, "packages")));

                // With the right password the report is sent; the server keeps it in a folder
                // named by the report's SsoId.
                var sent = Send("secret");
                Assert.Contains(sent, m => m.StartsWith("Загрузка отчёта") && m.EndsWith("удалась"));
                var stored = TestProgram.Stored(report);
                Assert.Equal(ReportState.Sent, stored.TargetState);
                Assert.True(Directory.Exists(Path.Combine(_folder, "reports", stored.SsoId.ToString())));
                // No notification exists until one is loaded.
                Assert.Null(stored.LastNotification);

                // Loading notifications with a wrong password is refused the same way.
                Assert.Contains("Неверное имя пользователя или пароль", LoadNotifications(new[] { stored }, "wrong"));
                string result = LoadNotifications(new[] { stored }, "secret");
                Assert.StartsWith("Получено уведомлений 1, из них загружено 1", result);
                stored = TestProgram.Stored(report);
                // The text is cut at the first " " plus today's date in dd.MM.yyyy form, so only
                // the part before the date is compared.
                Assert.Equal("Отчёт " + report.ReportFileName + " принят", stored.LastNotification.TextBody.Split(new[] { " " + DateTime.Today.ToString("dd.MM.yyyy") }, StringSplitOptions.None)[0]);
                Assert.Equal(ReportNotificationType.Receipt, stored.LastNotification.Type);
                // A loaded notification carries a non-empty server id.
                Assert.NotEqual(Guid.Empty, stored.LastNotification.SsoId);
                Assert.Equal(ReportState.Sent, stored.TargetState);

                // Asked again: the notification already loaded is not attached twice.
                Assert.StartsWith("Получено уведомлений 1, из них загружено 0", LoadNotifications(new[] { stored }, "secret"));
                // A repeat request gets the notification again but loads none, so the report keeps
                // a single notification.
                Assert.Single(TestProgram.Stored(report).Notifications);
            }
            finally
            {
                TestProgram.Stop(form, page);
            }
        }

        [Fact]
        public void Update_NewerVersionFoundAndItsPackageUnpacked_SameVersionNotOffered()
        {
            // The server's update folder now offers a package named by version 1.0.1.0.
            File.Copy(Sample("update/1.0.1.0.zip"), Path.Combine(_folder, "update", "1.0.1.0.zip"));
            // The program's version as the job reads it from the program's configuration file.
            // (the file as the program starts with it: Mono's ConfigurationManager keeps the file it read first, so it is read afresh)
            OfflineConfiguration.Default.Save();
            // Reaches ConfigurationManager's private static configSystem and clears its cached
            // cfg, so the next read loads the saved file.
            var system = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            system.GetType().GetField("cfg", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(system, null);
            var update = ActionsManager.Instance["UpdateApplication"];
            // CheckUpdateAvailable is private and has a second parameter whose value comes back in
            // args[0]; the pair returned is the found info and that value.
            Func<object[]> check = () =>
            {
                var args = new object[] { null };
                var found = update.GetType().GetMethod("CheckUpdateAvailable", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(update, args);
                return new[] { found, args[0] };
            };

            var checkResult = check();
            var info = (ApplicationVersionInfo)checkResult[0];
            // The second value is null when an update is found without trouble.
            Assert.Null(checkResult[1]);
            Assert.Equal("1.0.1.0", info.Version);

            // The package downloaded from the site as the job does, then unpacked by the job.
            string package = Path.Combine(_folder, "download.zip");
            // Downloaded from the online app URL plus the relative path the check returned.
            new WebClient().DownloadFile(OfflineConfiguration.Default.UnsecureOnlineAppUrl + "/" + info.RelativeDownloadPath, package);
            string unpacked = Path.Combine(_folder, "unpacked");
            Directory.CreateDirectory(unpacked);
            // UnZipFile is invoked with a null target, so it is a public static method; it must
            // unpack the installer.
            update.GetType().GetMethod("UnZipFile").Invoke(null, new object[] { package, unpacked });
            Assert.Equal("OfflineApplication.msi", Path.GetFileName(Directory.GetFiles(unpacked, "*.msi").Single()));

            File.Delete(Path.Combine(_folder, "update", "1.0.1.0.zip"));
            File.Copy(package, Path.Combine(_folder, "update", "1.0.0.0.zip"));
            checkResult = check();
            // Both the info and the second value come back null, so no update is offered.
            Assert.Equal(new object[] { null, null }, checkResult);
        }
    }
}
