/*
 * Checks the server for a newer version of the offline application, downloads its zip package,
 * unpacks it and starts the msi installer inside it. UpdateSoftware drives the sequence. It calls
 * CheckUpdateAvailable, which compares the locally configured version with the one the online
 * service reports. Depending on the update type, it then asks or informs the user, downloads to
 * the roaming application-data folder, unpacks into a fresh temp folder through UnZipFile, and
 * launches msiexec. The check and the download run under a lock on _syncObject, while unpacking
 * and installing run after the lock is released. UnZipFile relies on IsWithinFolder to skip
 * entries that resolve outside the target folder.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Windows.Forms;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions.ApplicationActions;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Configuration;
using Draveno.Cyrovel.Velbevo.OfflineApplication.IntegrationClient;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Misc;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Helpers;
using ICSharpCode.SharpZipLib.Zip;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions
{
    /// <summary>
    /// The key "UpdateApplication" registered here is the same key Instance uses to look the action
    /// up in ActionsManager.
    /// </summary>
    [ActionAttribute("UpdateApplication", "Обновить ПО", "Проверить, скачать и установить новую версию ПО")]
    internal class AppUpdateApplication : MasterDetailApplicationActionBase
    {
        /// <summary>
        /// Returns the registered action instance cast to this type, rather than a new object, so
        /// callers share its lock.
        /// </summary>
        internal static AppUpdateApplication Instance
        {
            get
            {
                return (AppUpdateApplication)ActionsManager.Instance["UpdateApplication"];
            }
        }

        /// <summary>
        /// Serialises the check-and-download phase, so concurrent calls do not interleave writes to
        /// the same download path.
        /// </summary>
        private readonly object _syncObject = new object();

        /// <summary>
        /// Invoked from the UI, the update always runs as Manual, so the user is told even when no
        /// update exists or the check fails.
        /// </summary>
        public override void Do()
        {
            this.UpdateSoftware(ApplicationUpdateType.Manual);
        }

        /// <summary>
        /// Returns the online info only when its version is strictly newer. It returns null with a
        /// null errorMessage when there is nothing newer or the server gave empty fields. It
        /// returns null with a message when the URL is invalid or a call fails.
        /// </summary>
        internal ApplicationVersionInfo CheckUpdateAvailable(out string errorMessage)
        {
            var cfg = OfflineConfiguration.Default;
            var url = cfg.UnsecureServiceUrl;

            Uri urlAdress;
            // urlAdress is also used later to build the WebException messages.
            if (!Uri.TryCreate(url, UriKind.Absolute, out urlAdress))
            {
                errorMessage = "Не задан, либо неверно задан URL для доступа к серверу ТОГС";
                return null;
            }

            var svc = OnlineIntegrationServiceFactory.Default.GetOnlineIntegraionService(
                url,
                cfg.Proxy.GetProxySettings(),
                cfg.ServiceOperationTimeout,
                false,
                cfg.TogsInfo.Centralized);

            ApplicationVersionInfo result = null;
            try
            {
                var onlineVerInfo = svc.GetActualVersion();
            
                // A missing version or download path counts as "no update", not as an error.
                if (!string.IsNullOrEmpty(onlineVerInfo.Version) && !string.IsNullOrEmpty(onlineVerInfo.RelativeDownloadPath))
                {
                    // Version compares component by component as numbers. Local "2.3.1" against
                    // online "2.10.0" compares 3 < 10, so CompareTo is negative and an update is
                    // offered. A malformed version string throws, and the general catch below
                    // turns that into errorMessage.
                    var localVersion = new Version(((OfflineConfiguration)ConfigurationManager.GetSection(OfflineConfiguration.SECTION_NAME)).Version);
                    var onlineVersion = new Version(onlineVerInfo.Version);

                    if (localVersion.CompareTo(onlineVersion) < 0)
                    {
                        result = onlineVerInfo;
                    }
                    
                }
                errorMessage = null;
                return result;
            }
            catch (WebException e)
            {
                // When Is417CodeException holds and Expect100Continue is off, the message suggests
                // enabling the legacy-proxy option. Every other web failure gets the generic
                // connectivity message.
                if (e.Is417CodeException() && !cfg.Proxy.Expect100Continue)
                {
                    errorMessage = string.Format(
                        "Не удалось установить соединение с сайтом-источником обновлений {0}. Попробуйте установить галочку \"Поддержка работы устаревших прокси\" в настройках соединения с сайтом онлайн.{1}Подробнее:{2}", urlAdress, Environment.NewLine, e.Message);
                    return null;
                }
                errorMessage = string.Format(
                        "Не удалось установить соединение с сайтом-источником обновлений {0}, проверьте работоспособность подключения к Интернет и правильность адреса.{1}Подробнее:{2}", urlAdress, Environment.NewLine, e.Message);
            }
            catch (Exception e)
            {
                // Any other failure passes its raw message through.
                errorMessage = e.Message;
            }
            return null;
        }

        /// <summary>
        /// For Manual, both errors and "no new version" are reported, and other types stay silent.
        /// Manual and AskWhenAvailable need a Yes before downloading, and any other type only shows
        /// an OK notice and proceeds.
        /// </summary>
        public void UpdateSoftware(ApplicationUpdateType updateType)
        {
            // Assigned inside the lock and used after it by the unzip and install steps.
            string downloadFile;
            lock (_syncObject)
            {
                string errorMessage;
                var onlineVerInfo = CheckUpdateAvailable(out errorMessage);
                var needUpdate = true;
                if (onlineVerInfo == null)
                {
                    if (updateType == ApplicationUpdateType.Manual)
                    {
                        if (!string.IsNullOrEmpty(errorMessage))
                        {
                            UserNotifications.ShowErrorMessage(string.Format("При проверке обновления произошла ошибка:\n{0}", errorMessage), "Обновление модуля оффлайн-заполнения", null);
                        }
                        else
                        {
                            UserNotifications.ShowInformationMessage("Новой версии модуля оффлайн-заполнения не обнаружено", "Обновление модуля оффлайн-заполнения");                            
                         }
                    }
                    // For non-manual types a failed check ends silently here.
                    needUpdate = false;

                }
                else if (updateType == ApplicationUpdateType.Manual || updateType == ApplicationUpdateType.AskWhenAvailable)
                {
                    var userResult = MessageBox.Show(Program.MainWindow, "Доступна новая версия модуля оффлайн-заполнения. Выполнить обновление?",
                                                     "Обновление модуля оффлайн-заполнения", MessageBoxButtons.YesNo);
                    if (userResult != DialogResult.Yes)
                    {
                        needUpdate = false;
                    }
                }
                else
                {
                    MessageBox.Show(Program.MainWindow, "Доступна новая версия модуля оффлайн-заполнения. Сейчас будет произведено автоматическое обновление",
                        "Обновление модуля оффлайн-заполнения", MessageBoxButtons.OK);
                }

                if (!needUpdate)
                {
                    return;
                }

                var wc = new WebClient();
                try
                {
                    downloadFile = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                    downloadFile = Path.Combine(downloadFile, "ESSO");
                    downloadFile = Path.Combine(downloadFile, "Update");
                    downloadFile = Path.Combine(downloadFile, Path.GetFileName(onlineVerInfo.RelativeDownloadPath) ?? "update.zip");

                    //Задание прокси
                    var proxySettings = OfflineConfiguration.Default.Proxy.GetProxySettings();
                    // The proxy is set only for the system default proxy or an explicit proxy URL.
                    // Otherwise the WebClient keeps its own default.
                    if (proxySettings.UseDefaultProxy || !string.IsNullOrEmpty(proxySettings.ProxyUrl))
                    {
                        IWebProxy proxy;
                        if (proxySettings.UseDefaultProxy)
                        {
                            proxy = WebRequest.DefaultWebProxy;
                        }
                        else
                        {
                            proxy = new WebProxy { Address = new Uri(proxySettings.ProxyUrl) };
                        }

                        // Default Windows credentials take precedence over a configured user name
                        // and password.
                        if (proxySettings.UseDefaultCredentials)
                        {
                            proxy.Credentials = CredentialCache.DefaultCredentials;
                        }
                        else if (!string.IsNullOrEmpty(proxySettings.UserName))
                        {
                            proxy.Credentials = new NetworkCredential(proxySettings.UserName, proxySettings.UserPwd);
                        }
                        wc.Proxy = proxy;
                    }

                    // Creates the folder, removes any earlier download and creates an empty file.
                    // Create returns an open stream, so it is disposed at once to let DownloadFile
                    // write the file.
                    var fileInfo = new FileInfo(downloadFile);
                    if (!fileInfo.Directory.Exists)
                    {
                        fileInfo.Directory.Create();
                    }
                    if (fileInfo.Exists)
                    {
                        fileInfo.Delete();
                    }
                    fileInfo.Create().Dispose();
                }
                catch (Exception ex)
                {
                    // Failures here, such as a malformed proxy URL or a file-system error, abort
                    // the update before any download.
                    UserNotifications.ShowErrorMessage(string.Format("Не удалось сформировать адрес получения обновления. Проверьте настройки прокси-сервера.\n Ошибка: {0} ", ex.Message), "Ошибка настройки получения обновления", ex);
                    return;
                }
                try
                {
                    var targetUrl = new Uri(string.Format("{0}/{1}", OfflineConfiguration.Default.UnsecureOnlineAppUrl.TrimEnd("/".ToCharArray()),
                                            onlineVerInfo.RelativeDownloadPath.TrimStart("/".ToCharArray())));

                    wc.DownloadFile(targetUrl, downloadFile);
                }
                catch (Exception ex)
                {
                    // Every download failure, not only a missing file, is reported with this "not
                    // found" text plus the exception message.
                    UserNotifications.ShowErrorMessage(string.Format("Файл обновления {0} не найден на сервере. Проверьте настройки прокси-сервера.\n Ошибка: {1} ",
                                                                     onlineVerInfo.RelativeDownloadPath, ex.Message), "Ошибка получения файла обновления.", ex);
                   
                    return;
                }
            }

            // Initialised before the try so the error message can be formatted even if building
            // the path fails.
            var unzipPath = string.Empty;
            try
            {
                // A new GUID-named folder per run keeps leftovers from earlier runs out of the
                // *.msi search below.
                unzipPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
                Directory.CreateDirectory(unzipPath);
                UnZipFile(downloadFile, unzipPath);
            }
            catch (Exception ex)
            {
                UserNotifications.ShowErrorMessage(string.Format("Не удалось распаковать файл обновления {0} в директорию {1}. .\n Ошибка: {2} ", downloadFile, unzipPath, ex.Message), "Ошибка получения файла обновления.", ex);
                return;
            }

            try
            {
                // Only the top level of the unpacked folder is searched, and if several msi files
                // exist the first returned is used.
                var msiFiles = Directory.GetFiles(unzipPath, "*.msi");
                if (msiFiles.Length == 0)
                {
                    throw new ApplicationException("Не найден msi файл для запуска обновления");
                }

                // пакет .msi открывается установщиком Windows, как его открывает оболочка Windows
                Process.Start("msiexec", "/i \"" + msiFiles[0] + "\"");
                // The main window closes right after msiexec starts, and the installer is not
                // waited on.
                Program.MainWindow.Close();
            }
            catch (Exception ex)
            {
                // This message also covers the missing-msi exception thrown above.
                UserNotifications.ShowErrorMessage("Не удалось запустить установку новой версии модуля оффлайн-заполнения. Проверьте наличие прав на запуск инсталлятора.", "Ошибка", ex);
            }
        }

        /// <summary>
        /// Does nothing if the zip file does not exist. Entries are read in archive order and files
        /// are copied in 2048-byte chunks. Files that already exist are not overwritten.
        /// </summary>
        public static void UnZipFile(string inputZipFile, string targetPath)
        {
            if (File.Exists(inputZipFile))
            {
                using (var s = new ZipInputStream(File.OpenRead(inputZipFile)))
                {
                    ZipEntry theEntry;
                    while ((theEntry = s.GetNextEntry()) != null)
                    {
                        if (theEntry.IsFile)
                        {
                            if (theEntry.Name != "")
                            {
                                // Zip entry names use "/", so they are converted to "\" before
                                // being appended to targetPath.
                                var fileName = targetPath + "\\" + theEntry.Name.Replace("/", "\\");
                                if (!IsWithinFolder(targetPath, fileName))
                                {
                                    continue;
                                }
                                // When the file exists its data is not read, and the next
                                // GetNextEntry call moves past it.
                                if (!File.Exists(fileName))
                                {
                                    Directory.CreateDirectory(Path.GetDirectoryName(fileName));
                                    using (var streamWriter = File.Create(fileName))
                                    {
                                        var size = 2048;
                                        var data = new byte[2048];
                                        while (true)
                                        {
                                            // Read returns 0 at the end of the current entry, not
                                            // of the whole archive, which ends this file.
                                            size = s.Read(data, 0, data.Length);
                                            if (size > 0)
                                            {
                                                streamWriter.Write(data, 0, size);
                                            }
                                            else
                                            {
                                                break;
                                            }
                                        }
                                        streamWriter.Close();
                                    }
                                }
                            }
                        }
                        else if (theEntry.IsDirectory)
                        {
                            // Directory names keep their "/" separators, which Windows path APIs
                            // accept.
                            var directoryName = targetPath + "\\" + theEntry.Name;
                            if (!IsWithinFolder(targetPath, directoryName))
                            {
                                continue;
                            }
                            if (!Directory.Exists(directoryName))
                            {
                                Directory.CreateDirectory(directoryName);
                            }
                        }
                    }
                    s.Close();
                }
            }
        }

        /// <summary>
        /// GetFullPath resolves ".." segments before the prefix test. Target "C:\t\g" with entry
        /// "..\x.dll" becomes "C:\t\x.dll", which does not start with "C:\t\g\", so the entry is
        /// skipped. The added trailing "\" stops "C:\t\g2" from matching "C:\t\g". The comparison
        /// ignores case.
        /// </summary>
        private static bool IsWithinFolder(string basePath, string path)
        {
            var root = Path.GetFullPath(basePath + "\\");
            var full = Path.GetFullPath(path);
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }
    }
}
