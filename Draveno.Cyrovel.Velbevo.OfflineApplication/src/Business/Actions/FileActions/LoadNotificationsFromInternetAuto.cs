using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Data;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Misc;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Configuration;
using Draveno.Cyrovel.Velbevo.OfflineApplication.IntegrationClient;
using Draveno.Cyrovel.Velbevo.OfflineApplication.IntegrationClient.OnlineIntegrationService;
using static Draveno.Cyrovel.Velbevo.OfflineApplication.Program;
using OfflineApplication.Business.Misc;
using System.Collections;
using Draveno.Cyrovel.Velbevo.Reports;
using Draveno.Cyrovel.Velbevo.Reports.Templates;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Model;


namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions.FileActions
{
#if ONLINE || OFFLINE_DEMO
    /// <summary>
    /// Класс-загрузчик уведомлений с сервера
    /// </summary>
    public class LoadNotificationsFromInternetAuto
    {
        /// <param name="userName">Имя пользователя</param>
        /// <param name="password">Пароль пользователя</param>
        public LoadNotificationsFromInternetAuto(string userName, string password)
        {
            if (String.IsNullOrEmpty(userName))
            {
                throw new ArgumentNullException("userName");
            }
            if (String.IsNullOrEmpty(password))
            {
                throw new ArgumentNullException("password");
            }

            _userName = userName;
            _password = password;
        }

        private readonly string _userName;
        private readonly string _password;

        private readonly TraceSource _trace = new TraceSource("AutoLoadNotifications");

        public void LogError(string message, params object[] args)
        {
            LogMessage(message, TraceEventType.Error, args);
        }

        public void LogInfo(string message, params object[] args)
        {
            LogMessage(message, TraceEventType.Information, args);
        }

        private void LogMessage(string message, TraceEventType type, params object[] args)
        {
            _trace.TraceEvent(type, 0, message, args);
        }

        private void LoadNotifications(List<ReportIdentification> identifiers, OfflineDbSessionContext context)
        {
            OfflineConfiguration configuration = OfflineConfiguration.Default;
            using (var serv = OnlineIntegrationServiceFactory.Default.GetOnlineIntegraionService(
                configuration.SecureServiceUrl,
                configuration.Proxy.GetProxySettings(),
                configuration.ServiceOperationTimeout, true, configuration.TogsInfo.Centralized))
            {
                serv.SetCredentials(_userName, _password);
                var fileNames = new Dictionary<NotificationProperties, string>();
                // получить свойства уведомлений
                NotificationProperties[] props;
                try
                {
                    props = serv.GetNotificationsProperties(identifiers);
                }
                catch (System.Net.WebException e)
                {
                    LogError("Ошибка при установке соединения с онлайн: {0}", e);
                    string message;
                    if (e.Is417CodeException() && !configuration.Proxy.Expect100Continue)
                    {
                        message = String.Format("Не удалось установить соединение с сайтом-источником обновлений {0}. Попробуйте установить галочку \"Поддержка работы устаревших прокси\" в настройках соединения с сайтом онлайн.{1}Подробнее:{2}", OfflineConfiguration.Default.SecureServiceUrl, Environment.NewLine, e.Message);
                    }
                    else
                    {
                        message = String.Format("Не удалось установить соединение с сайтом {0}, проверьте работоспособность подключения к Интернет и правильность адреса",
                                                   OfflineConfiguration.Default.SecureServiceUrl);
                    }
                    throw new ApplicationException(message, e);
                }
                // получить файлы уведомлений и сохранить их во временную папку
                var dir = Path.Combine(Path.GetTempPath(), String.Format("Notifs_{0}", Guid.NewGuid().ToString("N")));
                Directory.CreateDirectory(dir);
                try
                {
                    foreach (NotificationProperties prop in props)
                    {
                        Guid notifSsoId = new Guid(prop.Id);
                        var notif = context.GetNotificationBySsoId(notifSsoId);
                        if (notif == null)
                        {
                            byte[] data;
                            try
                            {
                                data = serv.GetNotification(prop.Id);
                            }
                            catch (Exception e)
                            {
                                LogError("Ошибка при обработке уведомления '{0}': {1}", prop.Id, e);
                                continue;
                            }
                            var fileName = String.Format("{0}_{1}", prop.Id, Path.GetFileName(prop.Filename));
                            fileName = Path.Combine(dir, fileName);
                            File.WriteAllBytes(fileName, data);
                            fileNames.Add(prop, fileName);
                        }
                    }
                    LoadFromFile(fileNames, context);
                    if (MainWindow.MasterDetail != null && MainWindow.MasterDetail.CurrentView != null)
                    {
                        MainWindow.MasterDetail.CurrentView.RefreshCollectionView();
                    }
                }
                finally
                {
                    Directory.Delete(dir, true);
                }
            }
        }

        private void LoadFromFile(Dictionary<NotificationProperties, string> filenames,
                                         OfflineDbSessionContext context)
        {
            foreach (var item in filenames)
            {
                
                if (!File.Exists(item.Value))
                {
                    LogError("Файл с уведомлением '{0}' не найден", item.Value);
                    continue;
                }

                
                ReportNotification notification;
                using (var loader = new NotificationLoader(item.Value, context))
                {
                    try
                    {
                        notification = loader.Load(item.Key.ReportIdentification.OfflineId);
                    }
                    catch (Exception ex)
                    {
                        LogError("Уведомление из файла {0}{3} не было загружено.{2}\tОшибки:{1}{2}",
                                                        Path.GetFileName(item.Value), ex.Message, Environment.NewLine,
                                                        !String.IsNullOrEmpty(loader.ReportFileName)
                                                            ? (" (" + loader.ReportFileName + ")")
                                                            : "");
                        continue;
                    }
                    if (notification == null)
                    {
                        LogError("Уведомление из файла {0}{3} не было загружено.{2}\tОшибки:{1}{2}",
                                                        Path.GetFileName(item.Value), loader.ErrorMessage, Environment.NewLine,
                                                        !String.IsNullOrEmpty(loader.ReportFileName)
                                                            ? (" (" + loader.ReportFileName + ")")
                                                            : "");
                        continue;
                    }
                    // устанавливаем полученный от сервера SSO ID, дату и время сборки
                    notification.SsoId = new Guid(item.Key.Id);
                    notification.NotificationDate = item.Key.CreationDate;

                    foreach (string warning in loader.Warnings)
                    {
                        LogInfo("Уведомление '{0}'. Предупреждение: {1}{2}", notification.SsoId, warning, Environment.NewLine);
                    }
                }
                
                // привязываем уведомление к отчёту
                var report = notification.Report;
                report.AddReportNotification(notification, new Guid(item.Key.ReportIdentification.OnlineId));
                report.Save(context.Session);
                // записываем загруженное уведомление в базу
                context.SaveChanges();
                LogInfo("Уведомление для отчёта ОКПО {0} загружено.", notification.Report);
                if (notification == notification.Report.LastNotification)
                {
                    LogInfo("Отчёт переведён в состояние '{0}'{1}", ReportStateFormatter.GetReportStateName(notification.TargetState), Environment.NewLine);
                }
            }
        }

        /// <summary>
        /// Производит загрузку уведомлений с ЭП-сервера
        /// </summary>
        public void Load()
        {
            Uri targetdUri;
            if (!Uri.TryCreate(OfflineConfiguration.Default.SecureServiceUrl, UriKind.Absolute, out targetdUri))
            {
                throw new ApplicationException("Не задан, либо неверно задан URL для доступа к серверу ТОГС");
            }

            LogInfo("{0} Начало автоматической загрузки уведомлений", DateTime.Now);
            using (var context = Database.Instance.CreateContext())
            {
                IList<ReportDocument> reportDocuments = LoadNotificationsFromInternet.GetReportsReadyForLoadNotifications(context);
                List<ReportIdentification> identifiers = new List<ReportIdentification>(reportDocuments.Count);
                foreach (ReportDocument reportDocument in reportDocuments)
                {
                    ReportIdentification reportIdentification = LoadNotificationsFromInternet.GetReportIdentificationFromReportDocument(reportDocument);
                    identifiers.Add(reportIdentification);
                }
                LoadNotifications(identifiers, context);
            }
            LogInfo("{0} Окончание автоматической загрузки уведомлений", DateTime.Now);
        }
     
    }

#endif
}
