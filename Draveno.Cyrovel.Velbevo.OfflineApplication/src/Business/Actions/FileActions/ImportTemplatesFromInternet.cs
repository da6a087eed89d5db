/*
 * Downloads report templates from the online template server and loads them into the local
 * database, as one user action in three stages. Prepare checks the configured service URL and runs
 * ChooseTemplates. ChooseTemplates shows a download form that fetches the template list, and
 * CheckTemplate decides for each entry whether it is new, an update, a replacement or an archive
 * copy; the user then picks from what is left. A second download form fetches each chosen body as
 * a zip, and Run unpacks, analyses and stores them. DownLoadedIds and TemplatesInfo carry state
 * between stages, so Prepare must complete before Run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions.TemplateActions;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Model;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Configuration;
using Draveno.Cyrovel.Velbevo.OfflineApplication.IntegrationClient;
using Draveno.Cyrovel.Velbevo.OfflineApplication.IntegrationClient.PublicOnlineIntegrationService;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Helpers;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Windows;
using Draveno.Cyrovel.Velbevo.Reports.Templates;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;
using OfflineApplication.Business.Business;
using OfflineApplication.Business.Misc;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Data;
using Form = Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business.Form;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions.FileActions
{
    /// <summary>
    /// Registers the action under the id "ImportTemplatesFromInternet" with its menu and toolbar
    /// captions and an embedded toolbar image.
    /// </summary>
    [Action("ImportTemplatesFromInternet", "Загрузить шаблон(ы) из ТОГС", "Загрузить пакет форм из ТОГС", null, @"Draveno.Cyrovel.Velbevo.OfflineApplication.Resources.Images.Toolbar.LoadFromZipInternet.png")]
    public class ImportTemplatesFromInternet : LoadTemplateBase
    {
        /// <summary>
        /// Service address read from configuration in Prepare; both download steps build their
        /// integration client from it.
        /// </summary>
        protected string ServiceUri;
        /// <summary>
        /// Templates the user chose to load, keyed by the SsoIdentifier parsed from each entry's
        /// ObjectId. It is filled by ChooseTemplates and read by DownloadZipPackage and
        /// LoadTemplatesFromInternet. Prepare and Run reset it to null.
        /// </summary>
        protected Dictionary<Guid, LoadTemplateInfo> DownLoadedIds;
        /// <summary>
        /// Full template list returned by the server. Run passes it on so error messages can name a
        /// template by its GUID.
        /// </summary>
        protected TemplateInfo[] TemplatesInfo;

        /// <summary>
        /// long.Parse throws on a non-numeric code, but CheckTemplate rejects such codes with
        /// TryParse before calling this. When the server leaves the archive flag unspecified, the
        /// description is marked as archive.
        /// </summary>
        static TemplateBase CreateTemplateDescription(TemplateInfo template, string actualVersion, LoadType loadType)
        {
            return new TemplateBase(long.Parse(template.Code), template.Shifr, template.Version, template.Okud, template.PeriodType, template.Name)
                       {
                           ActualVersion = actualVersion,
                           SsoIdentifier = new Guid(template.ObjectId),
                           LoadType = loadType,
                           IsArchive = !template.IsArchiveSpecified || template.IsArchive //в старой версии ТОГС эти поля могут быть не заполнены
        };
        }

        /// <summary>
        /// When false, RequestUser skips the selection dialog and takes whatever SelectiveLoadForm
        /// reports as selected without showing it.
        /// </summary>
        protected virtual bool DoRequest
        {
            get
            {
                return true;
            }
        }

        protected virtual void AlertTemplatesNotFound()
        {
            UserNotifications.ShowWarningMessage("Нет шаблонов для загрузки.", "Внимание");
        }

        /// <summary>
        /// Passed to the list download form as both AutoRun and LockSelection, so an overriding
        /// class can fetch the list without user interaction.
        /// </summary>
        protected virtual bool Automatic
        {
            get { return false; }
        }


        #region DownloadUpdatesFromInternet private methods

        /// <summary>
        /// Turns the server list into the user's selection. Entries that CheckTemplate rejects or
        /// finds up to date are dropped. An empty candidate list only raises the warning.
        /// Cancelling the dialog also yields an empty dictionary, which ChooseTemplates treats as
        /// nothing to load.
        /// </summary>
        private Dictionary<Guid, LoadTemplateInfo> RequestUser(TemplateInfo[] templates)
        {
            var ret = new List<LoadTemplateInfo>();
            foreach (TemplateInfo info in templates)
            {
                var templateDescription = CheckTemplate(info);
                if (templateDescription != null)
                {
                    ret.Add(templateDescription);
                }
            }

            var resultUpdate = new Dictionary<Guid, LoadTemplateInfo>();

            if (ret.Count == 0)
                AlertTemplatesNotFound();

            #region Выбор шаблонов
            else
            {
                using (var frmSelectTemplates = new SelectiveLoadForm(ret))
                {
                    if (DoRequest)
                    {
                        OnStep("Выбор шаблонов...");

                        if (frmSelectTemplates.ShowDialog() == DialogResult.OK)
                        {
                            foreach (var item in frmSelectTemplates.SelectedTemplates)
                            {
                                // Dictionary.Add throws if two selected entries share the same
                                // SsoIdentifier.
                                resultUpdate.Add(item.Template.SsoIdentifier, item);
                            }
                            ret.Clear();
                        }
                    }
                    else
                    {
                        frmSelectTemplates.SelectedTemplates.ForEach(x => resultUpdate.Add(x.Template.SsoIdentifier, x));
                    }
                }
            }
            #endregion //Выбор шаблонов

            return resultUpdate;
        }

        /// <summary>
        /// Returns null for entries that must be skipped: an unparsable version, a non-numeric
        /// code, or a template already up to date.
        /// </summary>
        private static LoadTemplateInfo CheckTemplate(TemplateInfo templateInfo)
        {
            try
            {
                // Used only as a validity check: any exception from parsing rejects the entry, and
                // the parsed value is discarded.
                WsrtTemplate.ParseVersion(templateInfo.Version);
            }
            catch
            {
                return null;
            }
            long code;
            if (!long.TryParse(templateInfo.Code, out code))
            {
                return null;
            }


            // Identifies the exact template (code, version, OKUD and period type) so it can be
            // compared with what is stored locally.
            WsrtTemplateId id =
                new WsrtTemplateId(code,
                                    templateInfo.Version)
                {
                    Okud = templateInfo.Okud,
                    PeriodType = (WsrtPeriodType) templateInfo.PeriodType
                };

            Template sharedTemplate = null;
            Template actualTemplate = null;
            using (OfflineDbSessionContext context = Database.Instance.CreateContext())
            {
                // sharedTemplate is the stored template with exactly this identity. actualTemplate
                // is the current template of the form with this code; without such a form it falls
                // back to sharedTemplate.
                sharedTemplate = context.GetByTemplateId(id);
                Form form = context.GetActualTemplate(id.Code);
                actualTemplate = sharedTemplate;
                if (form != null)
                {
                    actualTemplate = form.ActualTemplate;  
                }
            }

            // Copies the server's archive flag onto the loaded entity, but only when the server
            // actually reported it.
            if (sharedTemplate != null && templateInfo.IsArchiveSpecified)
            {
                // в старой версии ТОГС Архив этот флаг не возвращался
                sharedTemplate.IsArchive = templateInfo.IsArchive;
            }

            // Version recorded as ActualVersion in the description: the form's current template
            // first, then the exact match, otherwise an empty string.
            string versionOfTemplateInSystem = actualTemplate != null
                                                   ? actualTemplate.Version
                                                   : (sharedTemplate != null
                                                          ? sharedTemplate.Version
                                                          : string.Empty);


            LoadType? loadType = null;

            // The first branch runs when nothing is stored for this code. The second runs when the
            // form has a current template but this exact version is absent.
            if (sharedTemplate == null && actualTemplate == null) // таких шаблонов не существует, значит их надо создать
            {
                loadType = LoadType.New;
            }
            else if (sharedTemplate == null) // актуального шаблона не существует, значит сравниваем с версией шаблона для работы
            {
                // Only the results 1, 0 and -1 set a load type; any other value leaves loadType
                // null, so the entry is skipped. With 1, an archived server entry is still loaded
                // as Archive rather than Replace.
                switch (WsrtTemplate.CheckIfCurrentVersionGreater(templateInfo.Version, versionOfTemplateInSystem))
                {
                    case 1:
                        loadType = templateInfo.IsArchive ? LoadType.Archive : LoadType.Replace;
                        break;
                    case 0:
                        loadType = LoadType.Update;
                        break;
                    case -1:
                        loadType = LoadType.Archive;
                        break;
                }
            }
            else // просто сравниваем даты
            {
                // если в виртуальном сервере нет даты обновления, то обновляем безусловно
                if (!sharedTemplate.UpdateDateTime.HasValue
                    // если есть, то обновляем шаблон, если в ТОГС дата обновления позже, чем для шаблона в системе
                    || templateInfo.UpdateTime > sharedTemplate.UpdateDateTime.Value)
                {
                    // Overrides the earlier choice so that ActualVersion reports the matched
                    // template's own version, not the form's current one.
                    versionOfTemplateInSystem = sharedTemplate.Version;
                    loadType = LoadType.Update;
                }
            }

            if (loadType.HasValue)
            {
                return new LoadTemplateInfo(
                    CreateTemplateDescription(templateInfo, versionOfTemplateInSystem, loadType.Value),
                    null,
                    loadType.Value) {TemplateInfo = templateInfo};
            }

            return null;
        }

        /// <summary>
        /// Fetches each selected body in turn while form.onActionStep is attached to Step; the
        /// finally block detaches it on every exit. A per-template failure asks the user: Retry
        /// fetches the same GUID again, Ignore skips it, and Abort rethrows to the outer handlers.
        /// Those handlers show an error and return only the bodies fetched so far. A cancellation
        /// request after any template returns null.
        /// </summary>
        protected List<KeyValuePair<Guid, byte[]>> DownloadZipPackage(TemplatesToGetMode templatesToGet, InternetDownloadForm form)
        {
            OfflineConfiguration offline = OfflineConfiguration.Default;
            IOnlineIntegration integration = OnlineIntegrationServiceFactory.Default.GetOnlineIntegraionService(
                ServiceUri, offline.Proxy.GetProxySettings(), offline.ServiceOperationTimeout, false, offline.TogsInfo.Centralized);


            List<KeyValuePair<Guid, byte[]>> bodies = new List<KeyValuePair<Guid, byte[]>>();

            Step += form.onActionStep;
            try
            {
                ResetCounter(DownLoadedIds.Keys.Count);

                int i = 1;

                foreach (Guid key in DownLoadedIds.Keys)
                {
                    bool retry;
                    do
                    {
                    retry = false;
                    // i++ here numbers the attempt shown to the user; Retry decrements it so the
                    // same number appears again, e.g. "3 of 5" stays "3 of 5".
                    OnStep(String.Format("Получение {0} из {1}", i++, DownLoadedIds.Keys.Count));

                    try
                    {
                        bodies.Add(new KeyValuePair<Guid, byte[]>(key, integration.GetTemplateBody(key)));
                    }
                    catch (Exception ex)
                    {
                        string message = ex.Message;
                        var wex = ex as WebException;
                        if (wex != null)
                        {
                            // A 417 response while the proxy's Expect100Continue option is off is
                            // not offered for retry. It is rethrown to the outer WebException
                            // handler, which suggests enabling legacy proxy support in the
                            // connection settings.
                            if (wex.Is417CodeException() && !offline.Proxy.Expect100Continue)
                            {
                                throw;
                            }
                            else
                            {
                                if (wex.InnerException != null)
                                {
                                    message = wex.InnerException.Message;
                                }
                            }
                        }
                        else if (ex.InnerException != null)
                        {
                            message = ex.InnerException.Message;
                        }
                        switch (MessageBox.Show(String.Format("При получении шаблона произошла ошибка: {0}. Повторить получение шаблона?", message), "Не удалось получить шаблон", MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Error))
                        {
                            case DialogResult.Abort:
                                // A bare throw keeps the original exception and stack, so the
                                // outer catch clauses choose the message by its type.
                                throw;
                            case DialogResult.Retry:
                                // Retry steps the displayed counter back and fetches the same
                                // template again.
                                i--;
                                retry = true;
                                break;
                            case DialogResult.Ignore:
                                break;
                        }

                    }
                    } while (retry);
                    // Checked once per template after its retry loop, so cancellation takes effect
                    // between downloads, not during one.
                    if (form.CancellationPending())
                    {
                        return null;
                    }

                }
                return bodies;
            }
            catch (WebException webException)
            {
                if (webException.Is417CodeException() && !offline.Proxy.Expect100Continue)
                {
                    UserNotifications.ShowErrorMessage(String.Format("Не удалось установить соединение с сайтом-источником обновлений {0}. Попробуйте установить галочку \"Поддержка работы устаревших прокси\" в настройках соединения с сайтом онлайн.{1}Подробнее:{2}", ServiceUri, Environment.NewLine, webException.Message), "Ошибка", webException);
                }
                else
                {
                    UserNotifications.ShowErrorMessage(String.Format("Не удалось установить соединение с сайтом-источником обновлений {0}, проверьте работоспособность подключения к Интернет и правильность адреса.{1}Подробнее:{2}", ServiceUri, Environment.NewLine, webException.Message), "Ошибка", webException);
                }
            }
            catch (Exception exception)
            {
                UserNotifications.ShowErrorMessage(String.Format("Произошла ошибка при получении файлов шаблонов: {0}", exception.InnerException != null ? exception.InnerException.Message + " (" + exception.Message + ")" : exception.Message), "Ошибка", exception);
            }
            finally
            {
                Step -= form.onActionStep;
            }
            return bodies;
        }

        /// <summary>
        /// Work method for the list form: fetches the server list for the chosen mode and the
        /// configured OKPO. On any failure it shows the error and returns null.
        /// </summary>
        protected TemplateInfo[] DownloadTemplateInfo(TemplatesToGetMode templatesToGet, InternetDownloadForm form)
        {
            OfflineConfiguration offline = OfflineConfiguration.Default;
            IOnlineIntegration integration = OnlineIntegrationServiceFactory.Default.GetOnlineIntegraionService(
                ServiceUri, offline.Proxy.GetProxySettings(), offline.ServiceOperationTimeout, false, offline.TogsInfo.Centralized);

            Step += form.onActionStep;
            try
            {
                OnStep("Получение списка шаблонов...");
                return integration.GetTemplatesInfo(templatesToGet, offline.TogsInfo.Okpo);
            }
            catch (WebException webException)
            {
                UserNotifications.ShowErrorMessage(String.Format("Не удалось установить соединение с сайтом-источником обновлений {0}, проверьте работоспособность подключения к Интернет и правильность адреса.{1}Подробнее:{2}", ServiceUri, Environment.NewLine, webException.Message), "Ошибка", webException);
            }
            catch (Exception exception)
            {
                UserNotifications.ShowErrorMessage(String.Format("Произошла ошибка при получении списка актуальных шаблонов: {0}", exception.Message), "Ошибка", exception);
            }
            finally
            {
                Step -= form.onActionStep;
            }
            return null;
        }

        #endregion DownloadUpdatesFromInternet private methods

        #region LoadFile override protected methods

        /// <summary>
        /// Clears state left from a previous run before asking anything, so a failed or cancelled
        /// attempt cannot leak its selection into this one. It returns true only after the body
        /// download form closes with OK; its DownloadedResult becomes the argument handed to Run.
        /// </summary>
        protected override bool Prepare(ref object argument)
        {
            TemplatesInfo = null;
            DownLoadedIds = null;

            ServiceUri = OfflineConfiguration.Default.UnsecureServiceUrl;
            Uri urlSSO;
            // Only an absolute URI is accepted. An empty or relative configuration value stops the
            // action with an error message.
            if (!Uri.TryCreate(ServiceUri, UriKind.Absolute, out urlSSO))
            {
                UserNotifications.ShowErrorMessage("Не задан, либо неверно задан URL для доступа к серверу ТОГС", "Не задан адрес ТОГС");
                return false;
            }

            TemplatesToGetMode templatesToGetMode = ChooseTemplates();
            // The null check also stops an overriding ChooseTemplates that returns a mode without
            // filling DownLoadedIds.
            if (templatesToGetMode == TemplatesToGetMode.Error || DownLoadedIds == null)
            {
                return false;
            }

            InternetDownloadForm form
                = new InternetDownloadForm
                {
                    WorkMethodDelegate = DownloadZipPackage,
                    TemplatesToGetMode = templatesToGetMode,
                    LockSelection = true,
                    AutoRun = true
                };

            using (form)
            {
                //при запуске формы загрузки прогрузки начнется автоматически
                form.ResetCounter(DownLoadedIds.Count);
                if (form.ShowDialog() != DialogResult.OK)
                {
                    return false;
                }

                argument = form.DownloadedResult;
                return true;
            }
        }

        /// <summary>
        /// Returns TemplatesToGetMode.Error both when the list dialog is not confirmed and when no
        /// template ends up selected. Otherwise it returns the mode chosen in the form, which is
        /// then reused for the body download.
        /// </summary>
        protected virtual TemplatesToGetMode ChooseTemplates()
        {
            // Listing templates is reported as a single progress step.
            ResetCounter(1);
            InternetDownloadForm form
                = new InternetDownloadForm
                {
                    WorkMethodDelegate = DownloadTemplateInfo,
                    AutoRun = Automatic,
                    LockSelection = Automatic
                };

            using (form)
            {
                if (form.ShowDialog() != DialogResult.OK)
                {
                    return TemplatesToGetMode.Error;
                }

                TemplatesInfo = (TemplateInfo[]) form.DownloadedResult;

                DownLoadedIds = RequestUser(TemplatesInfo);
                if (DownLoadedIds.Count <= 0)
                {
                    // нет шаблонов для загрузки
                    return TemplatesToGetMode.Error;
                }
                return form.TemplatesToGetMode;
            }
        }

        /// <summary>
        /// The inherited _context holds a fresh database session only while the templates are
        /// loaded, and it is disposed afterwards. Any failure other than a thread abort is shown as
        /// a file format error rather than propagated. The finally block clears the selection state
        /// whatever the outcome. Returns the load log text.
        /// </summary>
        protected override object Run(object argument)
        {
            StringBuilder result = new StringBuilder();
            try
            {
                LoadTemplatesResult resultUpdate;
                using (_context = Database.Instance.CreateContext())
                {
                    resultUpdate = LoadTemplatesFromInternet((List<KeyValuePair<Guid, byte[]>>)argument, result, TemplatesInfo);
                }

                string msg = "Загрузка пакета форм завершена:{0}" +
                             "Добавлено новых форм статистической отчётности: {1}{0}" +
                             "Обновлено шаблонов: {2}{0}" +
                             "Перезаписано шаблонов: {3}";

                UserNotifications.ShowInformationMessage(String.Format(msg, Environment.NewLine, resultUpdate.FormsCreated, resultUpdate.TemplatesCreated, resultUpdate.TemplatesUpdated), "Загрузка пакета форм завершена");
            }
            catch (System.Threading.ThreadAbortException)
            {
                // Rethrown so that aborting the worker thread is not reported to the user as a bad
                // file.
                throw;
            }
            catch (Exception ex)
            {
                UserNotifications.ShowErrorMessage(String.Format("Неверный формат файла.\n\rОшибка:{0}", ex.Message), "Ошибка", ex);
            }
            finally
            {
                DownLoadedIds = null;
                TemplatesInfo = null;
            }

            return result.ToString();
        }

        /// <summary>
        /// One loader instance is shared by all calls; here it is used only to unpack zip bodies.
        /// </summary>
        private static readonly DictionaryLoader DictionaryLoader = new DictionaryLoader();

        /// <summary>
        /// Загрузка содержимого шаблонов, полученных из интернета, в локальную базу.
        /// </summary>
        /// <param name="bodies">Коллекция шаблонов для загрузки</param>
        /// <param name="log">Результат загрузки</param>
        /// <param name="info">Сведения о шаблонах</param>
        public LoadTemplatesResult LoadTemplatesFromInternet(List<KeyValuePair<Guid, byte[]>> bodies, StringBuilder log, TemplateInfo[] info)
        {
            // Requires DownLoadedIds to hold an entry for every key in bodies; a missing key
            // throws KeyNotFoundException, which is reported as a faulty template. A failure on
            // one template is logged through OnError with the current progress fraction, and the
            // loop goes on. Every body that parsed is then written in one LoadTemplatesToDatabase
            // call.
            List<LoadTemplateInfo> loadTemplatesInfo = new List<LoadTemplateInfo>();
            ResetCounter(bodies.Count);

            for (int i = 0; i < bodies.Count; i++)
            {
                try
                {
                    OnStep(String.Format("Анализ шаблона {0} из {1}", i + 1, bodies.Count));
                    using (MemoryStream bodyStream = new MemoryStream(DictionaryLoader.UnpackZip(bodies[i].Value)))
                    {
                        loadTemplatesInfo.Add(AnalizeWsrtTemplate(WsrtTemplate.LoadFromStream(bodyStream), DownLoadedIds[bodies[i].Key]));
                    }
                }
                catch (Exception ex)
                {
                    string templateInfo = "";
                    // The template's code, name and version are added to the error text only when
                    // its GUID is found in the server list; otherwise the message names no
                    // template.
                    TemplateInfo ti = SearchByGuid(info, bodies[i].Key);
                    if (ti != null)
                    {
                        templateInfo = string.Format("{0} \"{1}\" версии {2}", ti.Code, ti.Name, ti.Version);
                    }
                    string message = ex.Message;
                    if (ex.InnerException != null)
                    {
                        message += " (" + ex.InnerException.Message + ")";
                    }
                    OnError(string.Format(Environment.NewLine + "Файл шаблона {0} некорректен: {1}" + Environment.NewLine, templateInfo, message), (double)_currentStep / _stepsCount);
                }
            }

            return LoadTemplatesToDatabase(loadTemplatesInfo, log, true);
        }

        /// <summary>
        /// Linear scan that returns the first entry whose ObjectId parses to the given GUID, or
        /// null when none matches.
        /// </summary>
        private TemplateInfo SearchByGuid(TemplateInfo[] templateInfoMass, System.Guid searchGuid)
        {
            foreach (TemplateInfo t in templateInfoMass)
            {
                if (new Guid(t.ObjectId) == searchGuid)
                {
                    return t;
                }
            }
            return null;
        }

        #endregion LoadFile override protected methods
    }

}
