/*
 * Downloads notifications for reports sent through the server and attaches them to the local
 * report documents. Do() without arguments selects reports that have an SsoId and target state
 * Sent, converts them to ReportIdentification, and hands them to Do(list), which stores them in
 * _reports before calling the base Do. Prepare checks the configured URL, asks for login and
 * password, creates _integrationService and passes _reports on as the argument. Run casts that
 * argument back, fetches notification properties, downloads each one not yet stored into a per-run
 * temp folder, and loads and saves it. Its finally block removes the folder and disposes the
 * service, so Prepare must create the service again before the next Run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows.Forms;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Data;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Configuration;
using Draveno.Cyrovel.Velbevo.OfflineApplication.IntegrationClient;
using Draveno.Cyrovel.Velbevo.OfflineApplication.IntegrationClient.OnlineIntegrationService;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Helpers;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Windows;
using NHibernate.Criterion;
using OfflineApplication.Business.Misc;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions.FileActions
{
    /// <summary>
    /// Действие "Загрузить уведомления из ТОГС": уведомления по отправленным отчётам (или по отчётам, переданным
    /// действием "Загрузить уведомления для отчета(ов)") получаются с защищённого сервиса ТОГС и присоединяются к отчётам.
    /// </summary>
    [Action("LoadNotificationsFromInternet", "Загрузить уведомления из ТОГС", "Загрузить уведомления по отправленным отчётам из ТОГС")]
    public class LoadNotificationsFromInternet : ProgressActionBase
    {
        /// <summary>
        /// Отчёты, уведомления которых запрашиваются в этом запуске
        /// </summary>
        private List<ReportIdentification> _reports;

        /// <summary>
        /// Сервис ТОГС с именем и паролем пользователя (создаётся в Prepare, закрывается в конце Run)
        /// </summary>
        private IOnlineIntegration _integrationService;

        /// <summary>
        /// Отчёты, отправленные в ТОГС через сервер (известен их идентификатор на сервере), ожидающие уведомлений
        /// </summary>
        public static IList<ReportDocument> GetReportsReadyForLoadNotifications(OfflineDbSessionContext context)
        {
            // The criteria require both a non-null SsoId and TargetState equal to Sent; reports in
            // other states are never queried.
            return context.Session.CreateCriteria(typeof(ReportDocument))
                .Add(Restrictions.IsNotNull("SsoId"))
                .Add(Restrictions.Eq("TargetState", ReportState.Sent))
                .List<ReportDocument>();
        }

        /// <summary>
        /// Идентификация отчёта для сервера: идентификаторы, ОКПО, шаблон, период и титул
        /// </summary>
        public static ReportIdentification GetReportIdentificationFromReportDocument(ReportDocument reportDocument)
        {
            // A null SsoId becomes the Guid.Empty string. The query above excludes null values, so
            // this matters only for other callers. The title pairs are copied into the service's
            // key/value contract type.
            return new ReportIdentification
            {
                OfflineId = reportDocument.Id,
                OnlineId = (reportDocument.SsoId ?? Guid.Empty).ToString(),
                Okpo = reportDocument.Organization.Okpo,
                TemplateCode = reportDocument.Template.Code.ToString(),
                TemplateVersion = reportDocument.Template.Version,
                Year = reportDocument.PeriodYear,
                Period = reportDocument.PeriodNumber,
                ReportTitle = reportDocument.GetTitle()
                    .Select(t => new ArrayOfKeyValueOfstringstringKeyValueOfstringstring { Key = t.Key, Value = t.Value }).ToArray()
            };
        }

        /// <summary>
        /// Загружает уведомления по всем отчётам, ожидающим уведомлений
        /// </summary>
        public override void Do()
        {
            List<ReportIdentification> reports;
            // ToList inside the using builds the identifications while the session is still open,
            // so the context can be closed before any network work.
            using (OfflineDbSessionContext context = Database.Instance.CreateContext())
            {
                reports = GetReportsReadyForLoadNotifications(context).Select(GetReportIdentificationFromReportDocument).ToList();
            }
            // With no candidate reports, the user is informed and no password dialog is shown.
            if (reports.Count == 0)
            {
                UserNotifications.ShowInformationMessage("Нет отправленных в ТОГС отчётов, ожидающих уведомлений.", "Загрузка уведомлений");
                return;
            }
            Do(reports);
        }

        /// <summary>
        /// Загружает уведомления по заданным отчётам
        /// </summary>
        public void Do(List<ReportIdentification> reports)
        {
            // The list is kept in a field because Prepare hands it on as the Run argument.
            _reports = reports;
            base.Do();
        }

        protected override bool Prepare(ref object argument)
        {
            string url = OfflineConfiguration.Default.SecureServiceUrl;
            Uri uri;
            // The URL must parse as an absolute URI; an empty or relative value stops the action
            // before any dialog appears.
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
            {
                UserNotifications.ShowErrorMessage("Не задан, либо неверно задан URL для доступа к серверу ТОГС", "Не задан адрес ТОГС");
                return false;
            }

            using (var pwdForm = new PasswordForm { Login = OfflineConfiguration.Default.LastLogin })
            {
                // Cancelling the dialog returns false before any service is created.
                if (pwdForm.ShowDialog() != DialogResult.OK)
                {
                    return false;
                }
                // The entered login is stored in the configuration before the service is created,
                // so it is kept even if the later download fails.
                OfflineConfiguration.Default.LastLogin = pwdForm.Login;

                OfflineConfiguration config = OfflineConfiguration.Default;
                // The service is built with the configured proxy, operation timeout and the
                // TogsInfo Centralized flag.
                _integrationService = OnlineIntegrationServiceFactory.Default.GetOnlineIntegraionService(url, config.Proxy.GetProxySettings(), config.ServiceOperationTimeout, true, config.TogsInfo.Centralized);
                _integrationService.SetCredentials(pwdForm.Login, pwdForm.Password);
            }
            argument = _reports;
            return true;
        }

        /// <summary>
        /// Получает свойства уведомлений, затем каждое ещё не загруженное уведомление, и присоединяет его к отчёту
        /// </summary>
        protected override object Run(object argument)
        {
            var reports = (List<ReportIdentification>)argument;
            var result = new StringBuilder();
            int loaded = 0;
            // A GUID in "N" format (32 hex digits, no hyphens) makes the folder name unique per
            // run. The folder is created only after the property list arrives.
            string dir = Path.Combine(Path.GetTempPath(), String.Format("Notifs_{0}", Guid.NewGuid().ToString("N")));
            try
            {
                // Fetching the property list counts as a single progress step.
                ResetCounter(1);
                OnStep("Получение списка уведомлений...");
                NotificationProperties[] props;
                try
                {
                    // Any failure here ends the run before the temp folder is created, so the
                    // finally block only disposes the service.
                    props = _integrationService.GetNotificationsProperties(reports);
                }
                catch (WebException e)
                {
                    // A 417 response while Expect100Continue is off gets a hint to enable the
                    // legacy-proxy option; any other web error gets the general connectivity
                    // message. Both messages include the exception text.
                    string message = e.Is417CodeException() && !OfflineConfiguration.Default.Proxy.Expect100Continue
                        ? String.Format("Не удалось установить соединение с сайтом-источником обновлений {0}. Попробуйте установить галочку \"Поддержка работы устаревших прокси\" в настройках соединения с сайтом онлайн.{1}Подробнее:{2}", OfflineConfiguration.Default.SecureServiceUrl, Environment.NewLine, e.Message)
                        : String.Format("Не удалось установить соединение с сайтом {0}, проверьте работоспособность подключения к Интернет и правильность адреса.{1}Подробнее:{2}", OfflineConfiguration.Default.SecureServiceUrl, Environment.NewLine, e.Message);
                    OnError(message, 1);
                    return "Уведомления не получены";
                }
                catch (Exception e)
                {
                    OnError(e.Message, 1);
                    return "Уведомления не получены";
                }

                Directory.CreateDirectory(dir);
                // The progress total becomes the number of notifications reported by the server,
                // including ones that will be skipped.
                ResetCounter(props.Length);
                // One database context serves all notifications in this loop.
                using (OfflineDbSessionContext context = Database.Instance.CreateContext())
                {
                    foreach (NotificationProperties prop in props)
                    {
                        OnStep(String.Format("Загрузка уведомления {0}", prop.Filename));
                        // A notification already stored under this server id is skipped and not
                        // counted as loaded.
                        if (context.GetNotificationBySsoId(new Guid(prop.Id)) != null)
                        {
                            continue;
                        }

                        // Prefixing with the notification id keeps two server files with the same
                        // name from overwriting each other, and GetFileName drops any directory
                        // part of the server name.
                        string file = Path.Combine(dir, String.Format("{0}_{1}", prop.Id, Path.GetFileName(prop.Filename)));
                        ReportNotification notification;
                        string error;
                        try
                        {
                            // Download, write and load share one try block, so a failure in any of
                            // them counts as "not loaded" for this notification only.
                            File.WriteAllBytes(file, _integrationService.GetNotification(prop.Id));
                            using (var loader = new NotificationLoader(file, context))
                            {
                                // The loader is given the local report id, so the notification is
                                // loaded for that report.
                                notification = loader.Load(prop.ReportIdentification.OfflineId);
                                error = loader.ErrorMessage;
                            }
                        }
                        catch (Exception ex)
                        {
                            notification = null;
                            error = ex.Message;
                        }
                        // A failed notification is reported at the current progress fraction; the
                        // double cast avoids integer division. It is also added to the summary,
                        // and the loop moves on.
                        if (notification == null)
                        {
                            OnError(String.Format("Уведомление {0} не было загружено: {1}", prop.Filename, error), (double)_currentStep / _stepsCount);
                            result.AppendFormat("Уведомление {0} не было загружено.{1}\tОшибки:{2}{1}", prop.Filename, Environment.NewLine, error);
                            continue;
                        }

                        // уведомление получает идентификатор и дату сервера
                        notification.SsoId = new Guid(prop.Id);
                        // The date comes from the server's creation date, not from the local
                        // clock.
                        notification.NotificationDate = prop.CreationDate;
                        ReportDocument report = notification.Report;
                        // The report's server id is passed along with the notification when it is
                        // attached.
                        report.AddReportNotification(notification, new Guid(prop.ReportIdentification.OnlineId));
                        report.Save(context.Session);
                        // Saving after each notification keeps earlier ones stored even if a later
                        // one fails.
                        context.SaveChanges();
                        ++loaded;
                        result.AppendFormat("Уведомление для отчёта ОКПО {0} загружено. Отчёт в состоянии '{1}'{2}",
                                            report, ReportStateFormatter.GetReportStateName(report.TargetState), Environment.NewLine);
                    }
                }
                // The header is inserted at the front after the loop; for example, 5 received with
                // 2 skipped and 1 failed gives "Получено уведомлений 5, из них загружено 2".
                result.Insert(0, String.Format("Получено уведомлений {0}, из них загружено {1}{2}", props.Length, loaded, Environment.NewLine));
                return result.ToString();
            }
            finally
            {
                // The folder exists only if the property list was fetched; it is deleted
                // recursively with all downloaded files.
                if (Directory.Exists(dir))
                {
                    Directory.Delete(dir, true);
                }
                // The service is disposed and cleared on every exit path, including the early
                // error returns.
                _integrationService.Dispose();
                _integrationService = null;
            }
        }
    }
}
