/*
 * Packages the selected reports into zip archives, uploads them to the server through an
 * integration service and reports progress through the Step, Error and Done events. Do runs on the
 * UI thread: it blocks re-entry with _isRunning, checks the configured URL, asks for credentials,
 * builds the service, wires the BackgroundWorker handlers and shows a progress form that is given
 * this action. createPacketsAndSendThem then runs on the worker: it creates a unique temp folder,
 * builds the archives, sends each one with sendArchive and updates the matching reports through
 * updateUploadedReport. The finally block deletes the folder and disposes the service, and the
 * completion handler clears the running flag and refreshes the report list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Windows.Forms;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Configuration;
using Draveno.Cyrovel.Velbevo.OfflineApplication.IntegrationClient;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Windows;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions.ReportActions
{
    /// <summary>
    /// Действие "Создать пакет отчётов и передать в ТОГС".
    /// </summary>
    [Action(
        "CreateReportZipAndSend",
        "Отправить отчёты",
        "Создать пакеты отчётов, зашифровать и передать в ТОГС",
        typeof (ReportDocument),
        true,
        @"Draveno.Cyrovel.Velbevo.OfflineApplication.Resources.Images.Toolbar.ReportCreateSendZip.png")]
    public class CreateReportZipAndSend : ReportDocumentsMultiActionBase, IProgressAction
    {
        /// <summary>
        /// Сообщение "Операция уже выполняется...".
        /// </summary>
        private const string OPERATION_PENDING_MESSAGE = "Операция уже выполняется. Дождитесь завершения предыдущей операции.";

        /// <summary>
        /// Выполняется ли операция в данный момент.
        /// </summary>
        private bool _isRunning;

        /// <summary>
        /// Форма отображения прогресса.
        /// </summary>
        private ActionProgressForm _progressForm;

        /// <summary>
        /// Сервис для отправки запросов в ТОГС.
        /// </summary>
        private IOnlineIntegration _integrationService;

        /// <summary>
        /// Выполняет действие.
        /// </summary>
        public override void Do()
        {
            //  Если операция уже выполняется - диалог, сообщающий, что необходимо дождаться окончания операции.
            if (_isRunning)
            {
                // A second Do while a run is active only shows this warning. The flag is cleared
                // in the completion handler or in the early-exit branches below.
                MessageBox.Show(OPERATION_PENDING_MESSAGE, @"Дождитесь завершения операции", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            //  Операция запускается.
            _isRunning = true;

            //  Получение данных аутентификации.
            string login = OfflineConfiguration.Default.LastLogin;
            // The password always starts empty, so the dialog never pre-fills it. Only the login
            // is remembered between runs.
            string password = String.Empty;
            string url = OfflineConfiguration.Default.SecureServiceUrl;
            Uri uri;
            // A missing or relative URL stops the action before any dialog opens.
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
            {
                MessageBox.Show(@"Не задан, либо неверно задан URL для доступа к серверу ТОГС", @"Не задан адрес ТОГС", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                // The flag has to be cleared here because the worker never starts, so its
                // completion handler never runs to clear it.
                _isRunning = false;
                return;
            }

            // The using block disposes the dialog once the entered credentials have been copied
            // out.
            using (var pwdForm = new PasswordForm { Login = login, Password = password })
            {
                if (pwdForm.ShowDialog() != DialogResult.OK)
                {
                    // Without this reset, every later Do would stop at the pending-operation
                    // warning.
                    _isRunning = false;
                    return;
                }

                login = pwdForm.Login;
                password = pwdForm.Password;
                // Only the login is written back to configuration. The password lives only in the
                // local variable and in the service.
                OfflineConfiguration.Default.LastLogin = login;
            }

            OfflineConfiguration config = OfflineConfiguration.Default;
            // A new service is created for every run, because the worker method disposes it and
            // sets it to null in its finally block. It must exist before RunWorkerAsync is called.
            _integrationService = OnlineIntegrationServiceFactory.Default.GetOnlineIntegraionService(url, config.Proxy.GetProxySettings(), config.ServiceOperationTimeout, true, config.TogsInfo.Centralized);
            // Credentials are set only when both values are non-empty. Otherwise the service is
            // used without SetCredentials.
            if (!string.IsNullOrEmpty(login) && !string.IsNullOrEmpty(password))
            {
                _integrationService.SetCredentials(login, password);
            }

            // The same _worker instance is reused across runs. Without removing the handlers
            // first, each run would add another subscription and the work would run several times.
            // Removing a handler that is not attached does nothing.
            _worker.DoWork -= createPacketsAndSendThem;
            _worker.RunWorkerCompleted -= onWorkerRunWorkerCompleted;
            _worker.DoWork += createPacketsAndSendThem;
            _worker.RunWorkerCompleted += onWorkerRunWorkerCompleted;

            _progressForm = new ActionProgressForm(this)
            {
                IsClosable = true,
                CaptionText = "Отправка...",
                LabelText = "Отправка пакетов отчётов в ТОГС"
            };
            _progressForm.Show();
            // RunWorkerAsync throws InvalidOperationException if the worker is still busy, and the
            // _isRunning guard at the top keeps that from happening.
            _worker.RunWorkerAsync();
        }

        /// <summary>
        /// Обработчик окончания асинхронного выполнения.
        /// </summary>
        /// <param name="sender">Источник события.</param>
        /// <param name="e">Аргументы.</param>
        private void onWorkerRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The form reference is only dropped here. Clearing _isRunning lets the next Do start
            // a new run.
            _progressForm = null;
            _isRunning = false;
            //  Обновление списка отчётов.
            Program.MainWindow.MasterDetail.CurrentView.RefreshCollectionView();
        }

        /// <summary>
        /// Создать архивы и отправить их.
        /// </summary>
        /// <param name="sender">Источник события.</param>
        /// <param name="e">Аргументы.</param>
        private void createPacketsAndSendThem(object sender, DoWorkEventArgs e)
        {
            string tempDir;
            do
            {
                // The name is a GUID in "N" format (32 hex digits, no dashes) under the temp path.
                // The loop draws a new GUID until the folder does not exist yet.
                tempDir = Path.Combine(Path.GetTempPath(), string.Format(@"Zips_{0}", Guid.NewGuid().ToString("N")));
            } while (Directory.Exists(tempDir));

            // The folder is created before the try, so the finally block can delete it on every
            // path through the try.
            Directory.CreateDirectory(tempDir);

            try
            {
                // Progress is tracked in percent and divided by 100 for the event args. The first
                // 2 percent covers archive creation.
                double progress = 2;
                invokeStep(new ActionProgressStepEventArgs { Progress = progress / 100.0, Text = "Создание архивов для отправки..." });

                // The result maps each archive path to the reports it contains. A null result
                // means the user cancelled.
                IDictionary<string, IList<ReportDocument>> archivesAndReports = ReportArchiveCreator.CreateZipPackets(SelectedReports, tempDir, Master.Context);

                if (archivesAndReports == null)
                {
                    // This return still runs the finally block, so the temp folder is deleted and
                    // the service is disposed.
                    invokeDone(new ActionProgressDoneEventArgs { Text = "Операция отменена" });
                    return;
                }

                progress += 2;
                // The remaining share is split evenly across the archives. With 3 archives, (100 -
                // 4) / 3 = 32, so the steps start at 4, 36 and 68. An empty map gives infinity,
                // but then the loop body never runs.
                double increment = (100.0 - progress)/archivesAndReports.Count;
                foreach (KeyValuePair<string, IList<ReportDocument>> archiveAndReports in archivesAndReports)
                {
                    invokeStep(new ActionProgressStepEventArgs { Progress = progress / 100.0, Text = string.Format("Оправка {0}...", Path.GetFileName(archiveAndReports.Key)) });
                    // A connection failure comes back as an ApplicationException and jumps to the
                    // catch block, which skips all remaining archives.
                    IList<UploadedReportInfo> results = sendArchive(archiveAndReports.Key);
                    // An empty result is reported through Error, and the loop moves on to the next
                    // archive.
                    if (results.Count == 0)
                    {
                        invokeError(new ActionProgressStepEventArgs {Progress = progress/100.0, Text = string.Format("Пакет {0} не был отправлен", Path.GetFileName(archiveAndReports.Key))});
                    }
                    else
                    {
                        foreach (UploadedReportInfo uploadedReport in results)
                        {
                            // Each result is matched only against this archive's own reports. A
                            // result with no match throws, and the whole run is aborted through
                            // the catch block.
                            updateUploadedReport(progress, archiveAndReports.Value, uploadedReport);
                        }
                    }

                    // Progress advances even when an archive failed, so the bar stays proportional
                    // to the number of archives handled.
                    progress += increment;
                }

                invokeDone(new ActionProgressDoneEventArgs { Text = "Операция отправки завершена:" });
            }
            catch (Exception ex)
            {
                // One level of inner message is appended. For the ApplicationException thrown by
                // sendArchive, the inner exception is the original WebException.
                string message = ex.Message;
                if (ex.InnerException != null)
                {
                    message += " (" + ex.InnerException.Message + ")";
                }
                // A progress of 1 means a full bar, because the event args use a 0 to 1 scale.
                invokeError(new ActionProgressStepEventArgs { Progress = 1, Text = string.Format(message) });
                invokeDone(new ActionProgressDoneEventArgs { Text = "В процессе отправки отчётов произошла ошибка" });
            }
            finally
            {
                // Cleanup runs on success, on cancellation and on error. The recursive delete
                // removes the archives together with the folder.
                Directory.Delete(tempDir, true);
                // The service is disposed and set to null, so Do must create a new one for the
                // next run.
                _integrationService.Dispose();
                _integrationService = null;
            }
        }

        /// <summary>
        /// Обновить информацию о загруженном отчёте.
        /// </summary>
        /// <param name="curPercent">Процент выполнения.</param>
        /// <param name="sentReports">Отправленные отчёты.</param>
        /// <param name="info">Информация о загруженном отчёте.</param>
        private void updateUploadedReport(double curPercent, IEnumerable<ReportDocument> sentReports, UploadedReportInfo info)
        {
            ReportDocument report = null;
            // Reports are matched by comparing the server's file name without its extension to
            // ReportFileName. The first match wins.
            var reportFileName = Path.GetFileNameWithoutExtension(info.FileName);
            foreach (var item in sentReports)
            {
                if (item.ReportFileName == reportFileName)
                {
                    report = item;
                    break;
                }
            }

            if (report == null)
            {
                // This exception leaves the loop in createPacketsAndSendThem and ends up in its
                // catch block.
                throw new InvalidOperationException("Сервер вернул ответ по неотправленному отчёту (" + reportFileName + ")");
            }

            // A non-empty SsoId means the report was accepted. It is stored, the report moves to
            // ValidOnline, and the change is saved at once, so reports already updated keep their
            // new state even if a later one throws.
            if (info.SsoId != Guid.Empty)
            {
                report.SsoId = info.SsoId;
                report.ChangeState(ReportState.ValidOnline);
                report.Save(Master.Context.Session);
                Master.Context.SaveChanges();
                // Success is also reported through the Error event, the same channel used for
                // per-report failures.
                invokeError(new ActionProgressStepEventArgs { Progress = curPercent / 100.0, Text = string.Format("Загрузка отчёта {0} удалась", report) });
                return;
            }
            
            // An empty SsoId counts as a rejection. Line breaks are removed from the server
            // message, and two newlines are appended after it.
            invokeError(new ActionProgressStepEventArgs{Progress = curPercent / 100.0, Text = string.Format("Загрузка отчёта {0} не удалась: {1}{2}{2}", report, info.Message.Replace("\n", ""), Environment.NewLine)});
        }
        

        /// <summary>
        /// Отправить архив по HTTP.
        /// </summary>
        /// <param name="path">Путь к архиву.</param>
        /// <returns>Информация о загруженных отчётах.</returns>
        private IList<UploadedReportInfo> sendArchive(string path)
        {
            // The whole archive is read into memory and sent as a single byte array.
            var data = File.ReadAllBytes(path);
            try
            {
                // The result is copied into a List so the caller can check Count.
                return new List<UploadedReportInfo>(_integrationService.UploadReports(data));
            }
            catch (WebException ex)
            {
                string message;
                // A 417 response while Expect100Continue is off gets a hint about the legacy-proxy
                // setting. Any other WebException gets the general connectivity message.
                if (WebExceptionExtensions.Is417CodeException(ex) && !OfflineConfiguration.Default.Proxy.Expect100Continue)
                {
                    message = string.Format(@"Не удалось установить соединение с сайтом-источником обновлений {0}. Попробуйте установить галочку ""Поддержка работы устаревших прокси"" в настройках соединения с сайтом онлайн.{1}Подробнее:{2}",
                                                        OfflineConfiguration.Default.SecureServiceUrl, Environment.NewLine, ex.Message);
                }
                else
                {
                    message = string.Format(@"Не удалось установить соединение с сайтом {0}, проверьте работоспособность подключения к Интернет и правильность адреса.{1}Подробнее:{2}",
                        OfflineConfiguration.Default.SecureServiceUrl, Environment.NewLine, ex.Message);
                }
                // The original WebException is kept as the inner exception. Exceptions of any
                // other type pass through to the caller's catch block unchanged.
                throw new ApplicationException(message, ex);
            }
        }

        #region События IProgressAction

        /// <summary>
        /// Событие о выполнении шага.
        /// </summary>
        public event ActionProgressStepEventHandler Step;

        /// <summary>
        /// Вызвать событие о выполнении шага.
        /// </summary>
        /// <param name="e">Аргументы.</param>
        private void invokeStep(ActionProgressStepEventArgs e)
        {
            // The handler is copied to a local first, so a subscriber removed between the null
            // check and the call cannot cause a NullReferenceException. When raised from
            // createPacketsAndSendThem, the handlers run on the worker thread.
            ActionProgressStepEventHandler handler = Step;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Событие об ошибке выполнения шага.
        /// </summary>
        public event ActionProgressStepEventHandler Error;

        /// <summary>
        /// Вызвать событие об ошибке выполнения шага.
        /// </summary>
        /// <param name="e">Аргументы.</param>
        private void invokeError(ActionProgressStepEventArgs e)
        {
            // The same local-copy pattern as invokeStep. It is also called from the worker thread.
            ActionProgressStepEventHandler handler = Error;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Событие о выполнении всей операции.
        /// </summary>
        public event ActionProgressDoneEventHandler Done;

        /// <summary>
        /// Вызвать событие о выполнении всей операции.
        /// </summary>
        /// <param name="e">Аргументы.</param>
        private void invokeDone(ActionProgressDoneEventArgs e)
        {
            // Done is raised on every path through createPacketsAndSendThem except when
            // sendArchive or archive creation throws before the catch block adds its own Done.
            ActionProgressDoneEventHandler handler = Done;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        #endregion

        /// <summary>
        /// Фоновый "рабочий".
        /// </summary>
        private readonly BackgroundWorker _worker = new BackgroundWorker();
    }
}
