/*
 * Loads report templates into the local database. AnalizeWsrtTemplate turns a WsrtTemplate into a
 * Template and rejects it if its OKUD code is too long or its XML has validation errors. For a
 * first-time form it shares one Form object between templates with the same code, then decides the
 * load type. LoadTemplatesToDatabase then saves each LoadTemplateInfo in order through
 * SaveTemplateToDb, which asks before overwriting and syncs extra keys. It then saves and commits
 * the template and updates the created and updated counters. One yes/no-to-all answer and one
 * shared forms cache carry across the templates of a run.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Data;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Model;
using Draveno.Cyrovel.Velbevo.OfflineApplication.MessageBoxEx;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Misc;
using Draveno.Cyrovel.Velbevo.Reports.Templates;
using Draveno.Cyrovel.Velbevo.Reports.Templates.FormatValidation;
using ICSharpCode.SharpZipLib.Zip;
using OfflineApplication.Business.Business;
using NHibernate.Criterion;
using System;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions.FileActions;
using OfflineApplication.Business;
using OfflineApplication.Business.Validation;
using oa = OfflineApplication.Business.Business;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions
{
    /// <summary>
    /// Keeps the analysis and save steps for template loading. Its own Prepare and Run do nothing,
    /// so the work goes through AnalizeWsrtTemplate and LoadTemplatesToDatabase rather than through
    /// Do.
    /// </summary>
    public abstract class LoadTemplateBase : ProgressActionBase
    {
        /// <summary>
        /// Maps a template code to the one unsaved Form object that every new template with that
        /// code in the batch should point to; reads and writes happen under _formsCacheLock.
        /// </summary>
        private readonly Dictionary<long, Form> _formsCache = new Dictionary<long, Form>();
        private readonly object _formsCacheLock = new object();

        protected OfflineDbSessionContext _context;
        /// <summary>
        /// Every database call in this class goes through this property, so a subclass can override
        /// it to save into a context other than _context.
        /// </summary>
        protected virtual OfflineDbSessionContext LoadContext { get { return _context; } }

        /// <summary>
        /// Сохраняет шаблон в базу
        /// </summary>
        /// <param name="templateInfo">Данные по шаблону</param>
        /// <param name="log"></param>
        /// <param name="overrideExisted">Флаг. Перетирать ли ранее загруженные шаблоны и отчеты</param>
        /// <param name="result">Количество загруженных/обновленных шаблонов/форм. Возвращается по ссылке</param>
        protected virtual void SaveTemplateToDb(LoadTemplateInfo templateInfo, StringBuilder log, ref bool? overrideExisted, oa.LoadTemplatesResult result, bool isOnlineLoad)
        {
            // Starts as Yes so that, when no dialog is shown, the skip check below never treats
            // the template as declined.
            MessageBoxExResult res = MessageBoxExResult.Yes;
            var template = templateInfo.Template as Template;
            if (template == null)
            {
                throw new Exception("Не удалось преобразование к типу Template");
            }
            var replaceTemplate = templateInfo.LoadType == oa.LoadType.Replacement;

            // запрос на перезапись подтверждения
            if (!overrideExisted.HasValue & replaceTemplate)
            {
                // Asked only for a replacement load while no to-all answer has been given; plain
                // Yes or No leave overrideExisted null, so the next replacement asks again.
                res = MessageBoxEx.MessageBoxEx.ShowMessageBoxEx(
                       string.Format("Шаблон {0} {1} версии {2} уже загружен в базу данных. Перезаписать?",
                                     templateInfo.Template.Okud,
                                     templateInfo.Template.Name,
                                     templateInfo.Template.Version),
                       "Загрузка шаблона", MessageBoxExIcon.Question, MessageBoxExButtons.YesNoToAll,
                       null);
                // Only the to-all answers are stored in the ref flag, which the caller passes back
                // for every later template in the same run.
                switch (res)
                {
                    case MessageBoxExResult.YesToAll:
                        overrideExisted = true;
                        break;

                    case MessageBoxExResult.NoToAll:
                        overrideExisted = false;
                        break;
                }
            }

            // проверка необходимости загрузки
            if (replaceTemplate)
            {
                // Skips the template, logging it as already loaded, when the user chose No to all,
                // or answered No or closed the dialog for this one; new and new-version loads
                // never reach this check.
                if (overrideExisted == false ||
                    (overrideExisted == null &&
                     (res == MessageBoxExResult.No || res == MessageBoxExResult.Cancel)))
                {
                    log.AppendFormat("Шаблон {0} {1} версии {2} уже загружен в базу данных{3}",
                            templateInfo.Template.Okud,
                            templateInfo.Template.Name,
                            templateInfo.Template.Version,
                            Environment.NewLine);
                    return;
                }
            }

            // Captured before the template is updated and saved, so the counters at the end
            // reflect whether the form and template were unsaved when this load began.
            var isNewForm = template.Form.Id == 0;
            var isNewTemplate = template.Id == 0;

            // обновление шаблона
            template.UpdateTemplate(templateInfo.NewBody);

            // Set only when a key is added to a template that already exists in the database,
            // because only then can stored reports lack values for the new key.
            bool updateExistingReps = false;

            if (templateInfo.TemplateInfo != null)
            {
                if (templateInfo.TemplateInfo.UpdateTimeSpecified)
                {
                    // An update time that is specified but left at its default is replaced by one
                    // year before now; a non-online load clears it again further down.
                    template.UpdateDateTime = templateInfo.TemplateInfo.UpdateTime == default(DateTime)
                                                  ? DateTime.Now.AddYears(-1)
                                                  : templateInfo.TemplateInfo.UpdateTime;
                }

                if (templateInfo.TemplateInfo.IsArchiveSpecified)
                {
                    template.IsArchive = templateInfo.TemplateInfo.IsArchive;
                }

                // Добавляем ключи, которых не существовало у шаблона
                foreach (var extraKeyCode in templateInfo.TemplateInfo.ExtraKeys)
                {
                    // A key is added only if the template lacks it and the new body has a title
                    // item with that code. For example, with two keys present, the added key gets
                    // OrderIndex 3.
                    if (template.GetExtraKey(extraKeyCode) == null && templateInfo.NewBody.TitleItems[extraKeyCode] != null)
                    {
                        template.ExtraKeys.Add(new ExtraKey
                        {
                            TitledFieldKey = extraKeyCode,
                            TitledFieldCaption = templateInfo.NewBody.TitleItems[extraKeyCode].Name,
                            OrderIndex = template.ExtraKeys.Count + 1,
                            Template = template
                        });
                        if (template.Id != 0)
                        {
                            updateExistingReps = true;
                        }
                    }
                }

                // Удаляем ключи, которые перестали существовать у шаблона
                var newKeySet = new List<string>();
                // Keys are collected into a separate list first, because removing them while
                // enumerating template.ExtraKeys would change the collection being walked; newly
                // added keys are in newKeySet and so are never removed.
                newKeySet.AddRange(templateInfo.TemplateInfo.ExtraKeys);
                var oldKeysSet = new List<string>();
                foreach (var extraKey in template.ExtraKeys)
                {
                    if (!newKeySet.Contains(extraKey.TitledFieldKey))
                    {
                        oldKeysSet.Add(extraKey.TitledFieldKey);
                    }
                }
                foreach (var oldKey in oldKeysSet)
                {
                    // An unsaved template has no stored reports, so the key is simply dropped; for
                    // a saved one the removal goes through the session and a refusal aborts the
                    // whole load with an exception.
                    if (template.Id == 0)
                    {
                        template.ExtraKeys.Remove(template.GetExtraKey(oldKey));
                    }
                    else
                    {
                        // если не отчет не заполнен, а шаблон загружается первый раз (ID = 0), то
                        // не будет совершена попытка удаления идентификационного признака отчета
                        // такая попытка необходима только когда шаблон загружается при обновлении
                        // отчет нужно удалить, так как нужный для него признак больше не используется
                        if (!template.TryRemoveTemplateExtraKey(oldKey, LoadContext.Session))
                            throw new Exception(string.Format(Environment.NewLine + "Причины:" + Environment.NewLine +
                                                              "Загрузка шаблона [" + template.Name +
                                                              "] невозможна, так как удален как минимум один идентификационный признак и по шаблону сданы отчеты. Увеличьте версию шаблона и повторите загрузку"));
                    }
                }
            }

            // Offline loads never keep an update time, overriding whatever the template info set
            // above.
            if( !isOnlineLoad)
            {
                template.UpdateDateTime = null;
            }

            // сохранение необходимой модели
            if (!template.IsArchive)
            {
                // A non-archive template is saved as the actual one for its form; when that call
                // returns true the cached actual template for this code is flushed.
                if (template.SetActualAndSave(LoadContext.Session))
                    LoadContext.FlushActualTemplateCache(template.Code);
            }
            else
            {
                template.Save(LoadContext.Session);
            }


            // Если були добавлены идентификационные признаки, проверим ишимеют ли существующие отчетыэти признаки
            if (updateExistingReps)
            {
                // Loads every stored report for this template so the newly added key values can be
                // filled in.
                var existingReps = LoadContext.Session.CreateCriteria(typeof(ReportDocument))
                   .Add(Restrictions.Eq("Template", templateInfo.Template))
                   .List<ReportDocument>();

                foreach (var rep in existingReps)
                {
                    // Reports currently open in a window are left alone, so an editor's in-memory
                    // copy is not changed underneath it.
                    if (Program.MainWindow.WindowsManager.FindFormContainingObject(rep) == null)
                    {
                        rep.RefreshExtraKeysValues();
                        // Unless validation reports the document as Modified, the session reloads
                        // it from the database, so the refreshed key values are kept only for
                        // documents whose status becomes Modified.
                        if (rep.Validate(LoadContext.Session).Status != ValidationStatus.Modified)
                            LoadContext.Session.Refresh(rep);
                    }
                }
                    
            }

            // увеличим счетчики
            if (isNewForm)
                result.FormsCreated++;
            else if (isNewTemplate)
                result.TemplatesCreated++;
            else result.TemplatesUpdated++;

            // A brand-new form counts only in FormsCreated, even though its template is new too;
            // otherwise the template counts as created or updated. The log line names the load
            // type.
            log.AppendLine(string.Format("Шаблон формы {0} {1} версии {2} добавлен ({3}).",
                                         templateInfo.Template.Okud,
                                         templateInfo.Template,
                                         templateInfo.Template.Version,
                                         EnumHelper.GetUiText(templateInfo.LoadType)));
            // Each template is committed on its own, so templates saved earlier in the loop stay
            // in the database if a later one throws.
            try
            {
                LoadContext.SaveChanges();
            }
            catch (Exception ex)
            {
                // For a failed insert of a template body, the session is cleared and the template
                // is saved and committed once more; a second failure propagates. Any other error
                // is rethrown with only its message.
                if (ex.Message.Contains("INSERT INTO TEMPLATES (BODY, TEMPLATEID)"))
                {
                    LoadContext.Session.Clear();
                    template.Save(LoadContext.Session);
                    LoadContext.SaveChanges(); 
                }
                else
                    throw new Exception(ex.Message);
            }
        }


        /// <summary>
        /// Анализирует обновления шаблона в базе данных
        /// </summary>
        /// <param name="wsrt">Шаблон</param>
        /// <param name="loadTemplateInfo">Информация о типе загрузки и exttt файле</param>
        /// <returns></returns>
        protected LoadTemplateInfo AnalizeWsrtTemplate(WsrtTemplate wsrt, LoadTemplateInfo loadTemplateInfo)
        {
            // The context builds or looks up the Template for this XML; its Ids show whether the
            // form and template already exist locally.
            var template = LoadContext.GetTemplate(wsrt);
            if (template == null)
            {
                throw new ApplicationException("Не удалось создать шаблон по xml данным");
            }

            // The message prints the numeric OKUD padded to seven digits, e.g. 12345 becomes
            // 0012345.
            if (template.Okud.Length > 7)
            {
                throw new Exception(Environment.NewLine + "Причины:" + Environment.NewLine +
                                    string.Format("Некорректный шаблон {0} <{1}> версии {2}. {3}", wsrt.Okud.ToString("0000000"),
                                                  wsrt.Name, wsrt.Version, "Длина ОКУД шаблона не может превышать семь знаков")
                                    );
            }

            // проверка шаблона
            var validators = WsrtTemplateValidator.ValidateTemplate(wsrt.GetXmlBytes(), false, false);
            // The first message of Error severity aborts the analysis with that message and its
            // inner exception; messages of other severities are ignored.
            foreach (var msg in validators.Messages)
            {
                if (msg.Severity == WsrtTemplateValidationSeverity.Error)
                    throw new Exception(String.Format(Environment.NewLine + "Причины:" + Environment.NewLine +
                                        "Некорректный шаблон {0} <{1}> версии {2}. {3}", wsrt.Okud.ToString("0000000"), wsrt.Name, wsrt.Version, msg),
                                        msg.Exception);
            }

            // Only forms not yet in the database are cached, so several versions of a new form
            // analysed in one batch all point to the same Form object instead of creating
            // duplicates.
            if (template.Form.Id == 0)
            {
                lock (_formsCacheLock)
                {
                    if (!_formsCache.ContainsKey(template.Code))
                    {
                        _formsCache.Add(template.Code, template.Form);
                    }
                    else
                    {
                        template.Form = _formsCache[template.Code];
                    }

                }
            }

            // анализ изменений (при этом тип загрузки уже выбран пользователем через диалог, здесь анализ не изменится)
            template.LoadType = loadTemplateInfo == null ? AnalizeTemplate(template) : loadTemplateInfo.LoadType;

            // возвращает информацию по шаблону
            return new LoadTemplateInfo(template, wsrt, template.LoadType) { TemplateInfo = loadTemplateInfo == null ? null : loadTemplateInfo.TemplateInfo };
        }

        /// <summary>
        /// Picks the load type when the user has not chosen one. A new form gives NewTemplate, and
        /// an already stored template gives Replacement. Otherwise the version is compared with the
        /// form's actual template, or with null if it has none: 1 gives NewVersionTemplate, 0
        /// Replacement, -1 OldVersionTemplate.
        /// </summary>
        private LoadType AnalizeTemplate(Template template)
        {
            // шаблона не существует в текущей базе данных
            if (template.Form.Id == 0)
            {
                WsrtTemplate.ParseVersion(template.Version);
                return LoadType.NewTemplate;
            }

            // шаблон уже загружен
            if (template.Id > 0)
            {
                return LoadType.Replacement;
            }

            // шаблон обновлен на сервере
            switch (WsrtTemplate.CheckIfCurrentVersionGreater(template.Version,
                        template.Form.ActualTemplate != null ? template.Form.ActualTemplate.Version : null))
            {
                case 1:
                    return LoadType.NewVersionTemplate;
                case 0:
                    return LoadType.Replacement;
                case -1:
                    return LoadType.OldVersionTemplate;
                default:
                    // Any other comparison result is treated as an error instead of guessing a
                    // load type.
                    throw new ApplicationException("Не удалось определить тип загрузки шаблона");
            }
        }

        /// <summary>
        /// Returning false makes the inherited Do stop before any worker thread or progress window
        /// is created.
        /// </summary>
        protected override bool Prepare(ref object argument)
        {
            return false;
        }

        protected override object Run(object argument)
        {
            return null;
        }

        internal oa.LoadTemplatesResult LoadTemplatesToDatabase(List<LoadTemplateInfo> resultUpdate, StringBuilder log, bool isOnlineLoad)
        {
            // Clearing at the start of every save run means Form objects registered by earlier
            // analysis calls are not handed to templates analysed after this point.
            lock (_formsCacheLock)
            {
                _formsCache.Clear();
            }

            var result = new oa.LoadTemplatesResult();

            // One progress step per template, so the progress reaches 1.0 exactly when the last
            // template has been saved.
            ResetCounter(resultUpdate.Count);

            // Запрос на перезапись шаблонов
            bool? overrideExisted = null;

            for (int index = 0; index < resultUpdate.Count; index++)
            {
                OnStep(String.Format("Сохранение {0} из {1}: {2} от {3} - {4}", index + 1, resultUpdate.Count,
                                     resultUpdate[index].Template.Okud, resultUpdate[index].Template.Version,
                                     resultUpdate[index].Template.Name));
                // An exception here stops the loop and leaves result unreturned, although
                // templates already committed stay saved; the blank log line separates the
                // entries.
                SaveTemplateToDb(resultUpdate[index], log, ref overrideExisted, result, isOnlineLoad);
                log.AppendLine();
            }

            return result;
        }
    }
}
