using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using NHibernate;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Data;
using Draveno.Cyrovel.Velbevo.Reports;
using Draveno.Cyrovel.Velbevo.Reports.Formatters;
using Draveno.Cyrovel.Velbevo.Reports.Templates;
using Draveno.Cyrovel.Velbevo.Reports.Validation.Reports;
using OfflineApplication.Business.Validation;
using BaseReportDocument = Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Model.DocumentObjectBase;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business.Protocols;
using NHibernate.Criterion;
using OfflineApplication.Business.Misc;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business
{
    /// <summary>
    /// Отчет.
    /// </summary>
    public class ReportDocument : BaseReportDocument, IValidatable
    {
        /// <summary>
        /// Сообщение о том, что такой отчет уже существует.
        /// </summary>
        public const string REPORT_NOT_UNIQUE_ERROR_MESSAGE = "Отчёт по данной форме уже существует для данной организации с заданным периодом и значениями дополнительных идентификаторов.";
        /// <summary>
        /// Сообщение о том, что не заполнено поле титула.
        /// </summary>
        public const string TITLE_FIELD_EMPTY_ERROR_MESSAGE = "Не заполнено поле титула {0}.";

        #region Fields

        private Organization _organization;
        private int _periodYear;
        private int _periodNumber;

        /// <summary>
        /// Имя свойства PeriodNumber.
        /// </summary>
        public const string PropertyNamePeriodNumber = "PeriodNumber";
        private readonly SortedList<int, ReportSection> _sections = new SortedList<int, ReportSection>();
        private WsrReport _wsrBody = null;
        /// <summary>
        /// Признак того, что данные отчета менялись.
        /// </summary>
        private bool _isModified;
        private ReportTitle _title;
        private string _packageNum;
        private byte[] _body;
        private byte[] _draft;

        /// <summary>
        /// Имя свойства PeriodType.
        /// </summary>
        public const string PropertyNamePeriodType = "PeriodType";
        #endregion

        #region Construction

        /// <summary>
        /// Создает отчет по форме.
        /// </summary>
        /// <param name="template">The template.</param>
        /// <param name="periodYear">Отчетный год</param>
        public ReportDocument(Template template, int periodYear = 0)
        {
            // A new report starts modified, so the first SaveDraft or SaveReport is not skipped.
            _isModified = true;
            Template = template;
            TargetState = ReportState.Unknown;
            // The parsed body must exist before the title and sections are built from it.
            initBodyByTemplate(template, periodYear);
            initializeTitleAndSections();
        }

        private void LoadFromBytes(byte[] reportBody, OfflineDbSessionContext context, bool checkVersion)
        {
            WsrtTemplateId templateId = new WsrtTemplateId(reportBody);
            // A version in the file is honoured even when checkVersion is false; only a
            // versionless file without the check falls back to the form's actual template.
            if (checkVersion || !string.IsNullOrEmpty(templateId.Version))
                Template = context.GetByTemplateCodeAndVersion(templateId.Code, templateId.Version);
            else
            {
                Template template = context.GetByTemplateCode(templateId);
                if (template != null)
                    Template = template.Form.ActualTemplate;
            }

            if (Template == null)
            {
                // The error text matches the lookup that failed: by code and version, or by code
                // alone.
                if (checkVersion || !string.IsNullOrEmpty(templateId.Version))
                    throw new ApplicationException(string.Format("Не найден шаблон с кодом {0} версии {1}. Возможно, необходимо обновить шаблоны форм.", templateId.Code, templateId.Version));
                throw new ApplicationException(string.Format("Не найден шаблон с кодом {0}. Возможно, необходимо обновить шаблоны форм.", templateId.Code));
            }

            // Parsing uses the stored template's body, so the template must be resolved first.
            WsrReport wsrBody = WsrReport.LoadFromBytes(reportBody, Template.WsrBody, false, false);
            if (string.IsNullOrEmpty(wsrBody.Okpo))
                throw new ApplicationException("В загружаемом отчёте не задан ОКПО организации. Загрузка невозможна.");

            // A period in a form the parser does not accept is recoded through the template
            // instead of rejecting the file.
            if (!WsrReport.IsValidPeriod(wsrBody.RawPeriod))
                wsrBody.PeriodNumber = wsrBody.Template.RecodePeriod(wsrBody.RawPeriod);

            // Organization is assigned before Body so the OKPO is written into the parsed body
            // while it still exists.
            Organization = context.GetByOkpo(wsrBody.Okpo);
            // Body is re-serialized from the parsed report rather than kept as the raw file bytes.
            Body = wsrBody.GetXmlBytes(false, false);
            PeriodNumber = wsrBody.PeriodNumber;
            PeriodYear = wsrBody.Year;
            PeriodType = wsrBody.PeriodType;
            // A loaded file counts as saved, which keeps it editable (see CanModify).
            TargetState = ReportState.Saved;
        }

        /// <summary>
        /// Для Nhibernate.
        /// </summary>
        protected ReportDocument()
        {
        }
        #endregion

        #region Properties

        /// <summary>
        /// Организация, к которой привязан документ.
        /// </summary>
        public Organization Organization
        {
            get { return _organization; }
            set
            {
                // Reassigning the same organization does nothing and leaves the parsed body
                // untouched.
                if (value == _organization)
                    return;
                _organization = value;
                // Keeps the OKPO in the parsed body in step with the chosen organization; a null
                // organization leaves the old OKPO in place.
                if (_wsrBody != null && _organization != null)
                    _wsrBody.Okpo = _organization.Okpo;
            }
        }

        /// <summary>
        /// Шаблон, по которому заполнялся документ.
        /// </summary>
        public Template Template { get; set; }

        /// <summary>
        /// Последняя пришедшая отчету нотификация
        /// </summary>
        public ReportNotification LastNotification { get; set; }

        /// <summary>
        /// Отчетный год с которым связан экземпляр отчета.
        /// </summary>
        public int PeriodYear
        {
            get
            {
                return _periodYear;
            }
            set
            {
                _periodYear = value;
                // Reading WsrBody here may parse Draft or Body on demand, so setting the year can
                // trigger a load.
                if (WsrBody != null)
                    WsrBody.Year = _periodYear;
            }
        }

        /// <summary>
        /// Отчетный период с которым связан экземпляр отчета.
        /// Номер отчетного полугодия\квартала\месяца
        /// </summary>
        public int PeriodNumber
        {
            get
            {
                return _periodNumber;
            }
            set
            {
                _periodNumber = value;
                if (WsrBody != null)
                    WsrBody.PeriodNumber = _periodNumber;
            }
        }

        /// <summary>
        /// Черновик отчета.
        /// </summary>
        public virtual byte[] Draft
        {
            get { return _draft; }
            set { _draft = value; }
        }

        ///<summary>
        /// Основное содержимое отчета (весь отчет целиком в виде XML).
        ///</summary>
        public virtual byte[] Body
        {
            get { return _body; }
            set
            {
                // The cached parse is dropped so the next read of WsrBody reparses the new bytes.
                _wsrBody = null;
                _body = value;
            }
        }

        /// <summary>
        /// Имя файла отчета.
        /// </summary>
        protected string FileName { get; set; }

        /// <summary>
        /// Исходное имя файла загруженного отчета
        /// </summary>
        public string OriginalFileName { get; protected set; }

        /// <summary>
        /// Тип доступа к отчету
        /// </summary>
        public ReportAccessType AccessType { get; set; }

        /// <summary>
        /// Сообщения, поступающие позже в процессе обработки отчета
        /// </summary>
        public ISet<ReportNotification> Notifications { get; set; }

        /// <summary>
        /// Свободные дополнительные идентификаторы, в качестве значений которых другие отчеты могут выбираться на участвующих формах 
        /// </summary>
        public ISet<ExtraKeyValue> ExtraKeyValues { get; set; }

        /// <summary>
        /// Уникальный идентификатор отчета в ССТУ
        /// </summary>
        public Guid? SsoId { get; set; }

        /// <summary>
        /// Протоколы, относящиеся к отчету
        /// </summary>
        public ISet<ProtocolEntity> Protocols { get; set; }

        /// <summary>
        /// Меняет тело отчета у oldRep на тело newRep. Нужно для подгрузки содержимого отчета
        /// свежим с сервера поверх существующего устаревшего.
        /// </summary>
        /// <param name="oldRep">Устаревший отчет.</param>
        /// <param name="newRep">Новый свежий отчет.</param>
        public static void OverrideReportBody(ReportDocument oldRep, ReportDocument newRep)
        {
            // Body is assigned while Draft is still set; the draft is cleared right after so the
            // fresh server body is what gets parsed.
            oldRep.Body = newRep.Body;
            oldRep.Draft = null;
            oldRep.TargetState = ReportState.Saved;
            oldRep.OriginalFileName = newRep.OriginalFileName;
        }


        #endregion

        #region Вычисляемые свойства
        /// <summary>
        /// Код организации.
        /// </summary>
        public int OrganizationId
        {
            get
            {
                return Organization != null ? Organization.Id : 0;
            }
        }

        /// <summary>
        /// Код формы.
        /// </summary>
        public int TemplateId
        {
            get
            {
                return Template != null ? Template.Id : 0;
            }
        }

        /// <summary>
        /// Наименование файла
        /// </summary>
        public string ReportFileName
        {
            get
            {
                Dictionary<string, string> extraKeys = new Dictionary<string, string>();
                // Only title items bound to an extra key go into the file name, so two reports
                // differing only in those values get distinct names.
                if (Template.ExtraKeys.Count > 0)
                {
                    foreach (WsrTitleItem element in WsrBody.TitleItems)
                    {
                        if (Template.GetExtraKey(element.TemplateTitleItem.FieldId) != null)
                        {
                            // Dictionary.Add throws if two title items share a name.
                            extraKeys.Add(element.Name, element.Value);
                        }
                    }
                }
                return WsrBody.CreateFileName(extraKeys, false, false);
            }
        }
		/// <summary>
        /// Наименование файла
        /// </summary>
        public string GetReportFileNameFormatted(bool useStatekPeriodFormat)
        {
            Dictionary<string, string> extraKeys = new Dictionary<string, string>();
            if (Template.ExtraKeys.Count > 0)
            {
                foreach (WsrTitleItem element in WsrBody.TitleItems)
                {
                    if (Template.GetExtraKey(element.TemplateTitleItem.FieldId) != null)
                    {
                        extraKeys.Add(element.Name, element.Value);
                    }
                }
            }
            return WsrBody.CreateFileName(extraKeys, false, useStatekPeriodFormat);
        }


        /// <summary>
        /// заполненный отчет
        /// </summary>
        public WsrReport WsrBody
        {
            get
            {
                if (_wsrBody == null)
                {
                    // The draft wins over the saved body, so an unsaved draft is what the user
                    // sees and edits.
                    byte[] repBody = Draft ?? Body;
                    if (repBody != null)
                    {
                        // An invalid template body is not used; the report is then parsed without
                        // it.
                        WsrtTemplate templ = Template.IsBodyValid ? Template.WsrBody : null;
                        _wsrBody = WsrReport.LoadFromBytes(repBody, templ, false, true);
                        // Edits made through the parsed body raise Changed, which marks the report
                        // modified.
                        _wsrBody.Changed += OnWsrBodyChanged;
                        // Sections are reused by code, so existing ReportSection objects bound in
                        // the UI get the new parsed sections.
                        initializeTitleAndSections();
                    }
                }
                return _wsrBody;
            }
        }

        /// <summary>
        /// Находится ли отчет в процессе редактирования? Если данные отчета менялись,
        /// но ещё не сохранялись - то true.
        /// </summary>
        public bool IsModified
        {
            get { return _isModified; }
        }

        /// <summary>
        /// Может ли отчет быть изменен? Если отчет сохранен, то может.
        /// Если сдан - то нет.
        /// </summary>
        public bool CanModify
        {
            get
            {
                switch (TargetState)
                {
                    // Unknown falls through to true: a state that was never loaded is treated as
                    // editable.
                    case ReportState.Unknown:
                        //До загрузки было неизвестно, считаем, что можно
                    case ReportState.Saved:
                    case ReportState.Signed:
                        return true;
                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// Может ли отчет пойти в откат? Можно, если он есть в базе.
        /// Может, не все, что можно пойдет в откат - это определяется по смене статуса отчета.
        /// </summary>
        public bool CanRevert
        {
            get
            {
                // Only reports with a saved body can be reverted; a draft alone is not enough.
                return Body != null;
            }
        }

        /// <summary>
        /// Номер пакета
        /// </summary>
        public string PackageNum
        {
            get { return _packageNum; }
            set { _packageNum = value; }
        }

        /// <summary>
        /// Тип периода для загруженного отчета. Кэшированное значение.
        /// Используется для подсветки соответствующей кнопки в интерфейсе.
        /// </summary>
        public WsrtPeriodType PeriodType { get; private set; }

        /// <summary>
        /// Целевое состояние, в которое отчет переходит при сохранении.
        /// </summary>
        public ReportState TargetState { get; protected set; }
        /// <summary>
        /// Состояние отчета до набора на сервере
        /// </summary>
        public ReportState PreviousState { get; set; }

        /// <summary>
        /// Дата отправки отчета на сервер
        /// </summary>
        public DateTime? SendDate { get; set; }
        
        
        /// <summary>
        /// Титульник отчета. Используется только для привязки из XAML.
        /// </summary>
        public ReportTitle Title
        {
            get { return _title; }
        }

        /// <summary>
        /// Количество разделов в отчете.
        /// </summary>
        public int Count
        {
            get
            {
                return _sections.Count;
            }
        }


        /// <summary>
        /// Получает раздел отчета по его коду.
        /// </summary>
        /// <param name="code">Код раздела.</param>
        /// <returns>Раздел.</returns>
        public ReportSection this[int code]
        {
            get
            {
                // Throws KeyNotFoundException for a code the report has no section for.
                return _sections[code];
            }
        }

        /// <summary>
        /// Результат последней попытки проверки отчета, результат последней проверки контролей использовался для определения конечного состояния
        /// </summary>
        public ReportValidationResult ValidationLastResult { get; private set; }

        #endregion

        #region Enumerator stuff

        /// <summary>
        /// Возвращает перечислитель, который осуществляет перебор разделов отчета.
        /// </summary>
        public IEnumerator<ReportSection> GetEnumerator()
        {
            return _sections.Values.GetEnumerator();
        }

        #endregion

        /// <summary>
        /// Получает значение дополнительного идентификатора по ключу или задает его
        /// </summary>
        public string this[ExtraKey extraKey]
        {
            get
            {
                if (ExtraKeyValues == null)
                    return null;
                // Matches by key reference; returns null both when the key is absent and when no
                // values exist yet.
                foreach (ExtraKeyValue extraKeyValue in ExtraKeyValues)
                {
                    if (extraKeyValue.ExtraKey == extraKey)
                        return extraKeyValue.Value;
                }
                return null;
            }
            set
            {
                ExtraKeyValue existedKeyValue = null;
                if (ExtraKeyValues == null)
                    ExtraKeyValues = new HashSet<ExtraKeyValue>();
                foreach (ExtraKeyValue extraKeyValue in ExtraKeyValues)
                {
                    if (extraKeyValue.ExtraKey == extraKey)
                    {
                        existedKeyValue = extraKeyValue;
                        break;
                    }
                }
                if (existedKeyValue == null)
                {
                    // A new value is linked back to this report so it is persisted with it.
                    existedKeyValue = new ExtraKeyValue { ExtraKey = extraKey, Report = this };
                    ExtraKeyValues.Add(existedKeyValue);
                }
                existedKeyValue.Value = value;
            }
        }

        /// <summary>
        /// Кем был добавлен этот отчет.
        /// </summary>
        public string AddUser { get; set; }

        /// <summary>
        /// Кем был обновлена этот отчет.
        /// </summary>
        public string UpdateUser { get; set; }

        /// <summary>
        /// Когда был добавлен этот отчет.
        /// </summary>
        public DateTime? AddDateTime { get; set; }

        /// <summary>
        /// Когда был обновлен этот отчет.
        /// </summary>
        public DateTime? UpdateDateTime { get; set; }



        /// <summary>
        /// Возвращает строку с краткой информацией о документе.
        /// </summary>
        /// <returns>Информация о документе.</returns>
        public override string ToString()
        {
            try
            {
                // Building the caption may parse the body; any failure yields an empty string so
                // display never throws.
                return WsrBody != null ? WsrBody.FullCaption : String.Empty;
            }
            catch (Exception)
            {
                return String.Empty;
            }
        }

        /// <summary>
        /// Сохраняет отчет в БД.
        /// </summary>
        /// <param name="session">Сессия БД</param>
        public override void Save(ISession session)
        {
            SaveInternal(session, true);
        }

        internal void SaveInternal(ISession session, bool ignoreEmptyTitle)
        {
            // The file name and extra key values are refreshed from the title before validation,
            // which checks them.
            FileName = ReportFileName;
            RefreshExtraKeysValues();
            // Ordinary saves pass true and so allow empty title fields; false demands a full
            // check.
            var result = ValidateInternal(session, ignoreEmptyTitle ? ValidationType.IgnoreEmptyTitle : ValidationType.Full);
            if (result.Status != ValidationStatus.Valid)
                throw new ValidationFailedException(result.GetErrorMessage(), result.Status, result.Errors);
            if (Id == 0)
            {
                AddUser = Environment.UserName;
                AddDateTime = DateTime.Now;
            }
            else
            {
                UpdateDateTime = DateTime.Now;
                UpdateUser = Environment.UserName;
            }
            // Extra key values are saved one by one after the report, so they refer to a report
            // that already has an id.
            session.SaveOrUpdate(this);
            if (ExtraKeyValues != null)
            {
                foreach (ExtraKeyValue extraKeyValue in ExtraKeyValues)
                {
                    session.SaveOrUpdate(extraKeyValue);
                }
            }
            // Cleared only after a successful save; a thrown exception leaves the report marked
            // modified.
            _isModified = false;
            InvokeChanged(new Draveno.Cyrovel.Velbevo.OfflineApplication.Model.DocumentObjectChangedEventArgs());
        }

        /// <summary>
        /// Выставляет в экземпляре отчета значения дополнительных ключей согласно их привязке к содержимому формы
        /// </summary>
        public void RefreshExtraKeysValues()
        {
            foreach (ExtraKey extraKey in Template.ExtraKeys)
            {
                WsrTitleItem titleItem = WsrBody.TitleItems.GetByName(extraKey.TitledFieldKey);
                if (titleItem != null)
                    this[extraKey] = titleItem.Value;
            }
        }

        public void SaveDraft(ISession session)
        {
            // Unchanged reports are not rewritten.
            if (!_isModified)
                return;
            TargetState = ReportState.Saved;
            // Only Draft is replaced; Body keeps the last full save, which Revert falls back to.
            Draft = WsrBody.GetXmlBytes(false, false);
            Save(session);
            // Save cleared the flag; it is set again because a draft still counts as an unfinished
            // edit.
            _isModified = true;
        }

        /// <summary>
        /// Сохраняет обычный отчет (меняет состояние).
        /// </summary>
        /// <param name="session">Сессия.</param>
        public void SaveReport(ISession session)
        {
            if (!_isModified)
                return;
            // false keeps the body's ordinary content; SaveEmptyReport passes true and skips the
            // modified check.
            SaveReportInner(session, false);
        }

        public void SaveEmptyReport(ISession session)
        {
            SaveReportInner(session, true);
        }

        /// <summary>
        /// Откатывает документ к версии из базы.
        /// </summary>
        /// <param name="context">Контекст сессии.</param>
        public void Revert(OfflineDbSessionContext context)
        {
            // A report that was never stored just drops its modified flag; nothing is reloaded.
            _isModified = false;
            if (Id == 0) // для обычных отчетов производился откат к неизмененным данным
                return;
            // The cached parse is dropped so the next read reparses from the stored bytes.
            _wsrBody = null;
            if (Body == null)
            {
                // Это отчет, еще не сохранявшийся - удаляем его.
                context.Delete<ReportDocument>(this);
                return;
            }
            if (Draft != null)
            {
                // Это черновой отчет, замещаем его основной версией.
                Draft = null;
                // Clearing Draft makes WsrBody come from Body again, and the cleared draft is
                // written to the database.
                Save(context.Session);
            }
            // The organization follows the OKPO in the reverted body.
            if (Organization.Okpo != WsrBody.Okpo)
                Organization = context.GetByOkpo(WsrBody.Okpo);
            _isModified = false;
        }

        /// <summary>
        /// Сохраняет подписанный документ.
        /// </summary>
        /// <param name="signedDocument">Подписанный документ.</param>
        /// <param name="ignoreValidation">Игнорировать результаты проверки.</param>
        /// <param name="session">Сессия</param>
        public void SaveSigned(XmlDocument signedDocument, bool ignoreValidation, ISession session)
        {
            if (!ignoreValidation)
            {
                ReportValidationResult result = ValidateReport(session);
                // An Always template blocks signing on control errors; Prompt raises a
                // prompt so the caller can retry with ignoreValidation.
                if (result.Status == ReportValidationStatus.NotValid && result.TemplateValidation == WsrtValidation.Always)
                {
                    throw
                        new InvalidOperationException(
                            string.Format("Отчёт {0} не прошел проверку контролей.", this));
                }
                if (result.Status == ReportValidationStatus.NotValid && result.TemplateValidation == WsrtValidation.Prompt)
                {
                    throw new ValidationPromptException();
                }
            }
            // Signed stays editable (see CanModify); the signed XML replaces the body and any
            // draft.
            TargetState = ReportState.Signed;
            Body = getBytes(signedDocument);
            Draft = null;
            Save(session);
        }

        private void SaveReportInner(ISession session, bool isEmpty)
        {
            TargetState = ReportState.Saved;
            // Any error notification makes a saved report land in Error rather than Saved.
            if (Notifications != null)
            {
                foreach (ReportNotification notification in Notifications)
                {
                    if (notification.TargetState == ReportState.Error)
                    {
                        TargetState = ReportState.Error;
                        break;
                    }
                }
            }
            // Fields are set directly so the Body setter does not drop the parsed report that is
            // serialized on the next line.
            _draft = null;
            _body = WsrBody.GetXmlBytes(false, false, isEmpty);
            Save(session);
        }

        public void ChangeState(ReportState reportState)
        {
            if(reportState == ReportState.Sent)
                SendDate = DateTime.Now;
            // The state before the change is kept, so a server-side change can be traced back.
            PreviousState = TargetState;

            TargetState = reportState;
        }

        /// <summary>
        /// Сбрасывает разобранное содержимое отчета и помечает отчет измененным.
        /// </summary>
        public void UpdateReportBody()
        {
            // Unsubscribes before dropping the parse so the old body can no longer mark the report
            // modified.
            if (WsrBody != null)
                WsrBody.Changed -= OnWsrBodyChanged;

            _wsrBody = null;
            _isModified = true;
        }
        

        ///<param name="session">Сессия</param>
        ///<param name="skipControls">Пропустить проверку контролей</param>
        public ReportValidationResult ValidateReport(ISession session, bool skipControls = false)
        {
            // подгружем данные предыдущего периода, необходимо для работы логик
            var previousPeriodRep = OfflineDbSessionContext.GetReportByPeriodDifference(this, -1, session);
            if (previousPeriodRep != null)
                WsrBody.PreviousReport = previousPeriodRep.WsrBody;

            // Stored so later callers can see which result decided the final state.
            ValidationLastResult = WsrBody.Validate(skipControls);
            return ValidationLastResult;
        }

        /// <summary>
        /// Получает содержимое документа в виде массива байт - для сохранения.
        /// </summary>
        /// <param name="doc">Документ.</param>
        /// <returns>Байты.</returns>
        private static byte[] getBytes(XmlDocument doc)
        {
            Encoding encoding = Encoding.UTF8;
            // The declared encoding is used for the bytes so they match the XML declaration;
            // without one UTF-8 is used.
            XmlDeclaration decl = doc.ChildNodes[0] as XmlDeclaration;
            if (decl != null && !String.IsNullOrEmpty(decl.Encoding))
            {
                encoding = Encoding.GetEncoding(decl.Encoding);
            }
            return encoding.GetBytes(doc.OuterXml);
        }

        private void initBodyByTemplate(Template template, int periodYear = 0)
        {
           _wsrBody = new WsrReport(template.WsrBody);
            _wsrBody.Changed += OnWsrBodyChanged;
            // Yearly forms have one period, so it starts at 1; other forms start at 0, which
            // validation rejects until a period is chosen.
            PeriodNumber = _wsrBody.PeriodType == WsrtPeriodType.Annual ? 1 : 0;
            // 0 means the current calendar year.
            PeriodYear = periodYear == 0 ? DateTime.Now.Year : periodYear;
            PeriodType = _wsrBody.PeriodType;
        }

        private void initializeTitleAndSections()
        {
            if (_title == null)
                _title = new ReportTitle(this);

            _title.Items = WsrBody.TitleItems;
            foreach (WsrSection sect in WsrBody.Sections)
            {
                ReportSection repSect;
                if (_sections.ContainsKey(sect.Code))
                {
                    repSect = _sections[sect.Code];
                }
                else
                {
                    repSect = new ReportSection(this);
                    _sections.Add(sect.Code, repSect);
                }
                repSect.Section = sect;
            }
        }

        public string GetExtraKeysString(string splitter)
        {
            var res = new StringBuilder();
            foreach (var extraKey in Template.ExtraKeys)
            {
                // An empty value still gets a splitter, so positions stay aligned: values a,
                // empty, c with ";" give "a;;c".
                var title = WsrBody.TitleItems.GetByName(extraKey.TitledFieldKey);
                string val = title != null ? title.Value : null;
                if(!string.IsNullOrEmpty(val))
                res.Append(val);
                res.Append(splitter);
            }
            // Removes the trailing splitter; a null splitter appends nothing and is skipped here.
            if (res.Length > 0 && splitter != null)
                res.Length -= splitter.Length;
            return res.ToString();
        }

        public string ExtraKeysToString(string splitter)
        {
            var res = new StringBuilder();
            foreach (var extraKey in this.Template.ExtraKeys)
            {
                // A key whose field is missing from the title shows an empty value, as
                // RefreshExtraKeysValues skips it.
                var title = WsrBody.TitleItems.GetByName(extraKey.TitledFieldKey);
                res.AppendFormat("{0} - {1}", extraKey.TitledFieldCaption, title != null ? title.Value : null);
                res.Append(splitter);
            }
            // With no extra keys nothing is trimmed and an empty string is returned.
            if (res.Length > 0)
                res.Length -= splitter.Length;
            return res.ToString();
        }

        public void FillExtraKeysBySample(ReportDocument report)
        {
            // Templates are compared by reference, so both reports must hold the same Template
            // instance.
            if(Template != report.Template)
                throw new InvalidOperationException("Заполнение дополнительных идентификаторов по образцу возможно только для отчётов с одинаковым шаблоном");
            foreach(ExtraKey key in Template.ExtraKeys)
            {
                var keyValue = report[key];
                // Keys missing in the sample are left as they are rather than cleared.
                if (keyValue != null)
                {
                    this[key] = keyValue;
                    var titleItem = WsrBody.TitleItems.GetByName(key.TitledFieldKey);
                    if (titleItem != null)
                        titleItem.Value = keyValue;
                }
            }
        }
		/// <summary>
        /// Возвращает упрощенную структуру содержимого титула для более простого сравнения
        /// </summary>
		public Dictionary<string, string> GetTitle()
        {
            var result = new Dictionary<string, string>();
            foreach (var title in WsrBody.TitleItems)
            {
                // Throws on duplicate title item names.
                result.Add(title.Name, title.Value);
            }
            return result;
        }

        #region Обработка событий

        private void OnWsrBodyChanged(object sender, EventArgs e)
        {
            _isModified = true;
        }

        #endregion

        /// <summary>
        /// Создание отчета из файла.
        /// </summary>
        /// <param name="fileName">Полный путь к отчету.</param>
        /// <param name="context">Сессия</param>
        public static ReportDocument CreateFromFile(string fileName, OfflineDbSessionContext context, bool checkVersion = true)
        {
            byte[] reportBody = File.ReadAllBytes(fileName);
            return CreateFromFile(Path.GetFileName(fileName), reportBody, context, checkVersion);
        }

        /// <summary>
        /// Создает документ отчета из файла
        /// </summary>
        /// <param name="fileName">Имя оригинального файла</param>
        /// <param name="reportBody">Содержимое отчета</param>
        /// <param name="checkVersion">Использовать ли номер и дату версии при поиске шаблона для матчинга</param>
        public static ReportDocument CreateFromFile(string fileName, byte[] reportBody, OfflineDbSessionContext context, bool checkVersion = true)
        {
            ReportDocument result = new ReportDocument();
            // The parameterless constructor leaves the report unmodified, so it starts with no
            // parsed body, title or sections until WsrBody is read.
            result.LoadFromBytes(reportBody, context, checkVersion);
            result.OriginalFileName = fileName;
            return result;
        }

        #region IValidatable Members

        /// <summary>
        /// Проверяет документ.
        /// </summary>
        /// <param name="session">Сессия</param>
        /// <returns>Результат проверки.</returns>
        public ValidationResult Validate(ISession session)
        {
            return ValidateInternal(session, ValidationType.Full);
        }

        public ValidationResult ValidateEmptyReport(ISession session)
        {
            return ValidateInternal(session, ValidationType.EmptyReport);
        }

        internal enum ValidationType { Full, IgnoreEmptyTitle, EmptyReport}

         /// <summary>
        /// Проверяет документ.
        /// </summary>
        /// <param name="session">Сессия</param>
        ///  <param name="validationType">Тип проверки</param>
        /// <returns>Результат проверки.</returns>
        internal ValidationResult ValidateInternal(ISession session, ValidationType validationType)
        {
            var result = new ValidationResult();
            // The period type's numeric value is the largest allowed period number, e.g. 4 for
            // quarterly if so defined.
            if (PeriodNumber > (int)PeriodType)
                result.AddError(new ValidationError(PeriodFormatter.GetPeriodCaption(PeriodType, PeriodNumber), PropertyNamePeriodNumber, ValidationStatus.Error));
            if(PeriodNumber <= 0)
                result.AddError(new ValidationError("Необходимо задать период", PropertyNamePeriodNumber, ValidationStatus.Error));
            foreach (ExtraKey extraKey in Template.ExtraKeys)
            {
                if (string.IsNullOrEmpty(this[extraKey]))
                {
                    result.AddError(new ValidationError(
                        "Не заполнено поле, являющееся дополнительным идентификатором \"" + extraKey.TitledFieldCaption + "\".",
                        "ExtraKeyValues", ValidationStatus.Error));
                }
            }
            // Uniqueness is checked against other stored reports by organization, period and extra
            // key values.
            ReportDocument existedReport = OfflineDbSessionContext.GetExistedReport(this, session, false);
            if (existedReport != null)
            {
                result.AddError(new ValidationError(REPORT_NOT_UNIQUE_ERROR_MESSAGE, "",
                                                    ValidationStatus.Error));
            }
            foreach (var titleItem in WsrBody.TitleItems)
            {
                // OKPO, email and extra key fields are never reported as empty title fields here;
                // extra keys are checked above.
                if (
                    !string.Equals(titleItem.Name, "Okpo", StringComparison.InvariantCultureIgnoreCase) &&
                    !string.Equals(titleItem.Name, "email", StringComparison.InvariantCultureIgnoreCase) &&
                    string.IsNullOrEmpty(titleItem.Value) &&
                    Template.GetExtraKey(titleItem.Name) == null
                    )
                {
                    // Full requires every other field but emptyReason; EmptyReport requires only
                    // emptyReason; IgnoreEmptyTitle requires none.
                    if ((validationType == ValidationType.Full &&
                         !string.Equals(titleItem.Name, "emptyReason", StringComparison.InvariantCultureIgnoreCase))
                        || (validationType == ValidationType.EmptyReport &&
                            string.Equals(titleItem.Name, "emptyReason", StringComparison.InvariantCultureIgnoreCase))
                        )
                        result.AddError(new ValidationError(
                            string.Format(TITLE_FIELD_EMPTY_ERROR_MESSAGE, titleItem.FriendlyName),
                            "TitleItems", ValidationStatus.Error));
                }
            }
            
            return result;
        }

        #endregion

        #region Члены IValidatable

        public IValueValidator GetFieldValidator(string fieldName, object extendedKey)
        {
            //Эта валидация не используется, но раз метод сделан заглушкой, реализация тоже должна быть пустой (GetFieldValidator должен возвращать null)
            return null;
        }

        #endregion
        
        public void AddReportNotification(ReportNotification notification, Guid onlineId)
        {
            if (Notifications == null)
                Notifications = new HashSet<ReportNotification>();
            Notifications.Add(notification);
            // Every notification is kept, but only a newer one changes the state; an equal date
            // does not replace the current last one.
            if (LastNotification == null || LastNotification.NotificationDate < notification.NotificationDate)
            {
                TargetState = notification.TargetState;
                LastNotification = notification;
            }
            // An empty id leaves the known server id in place.
            if (onlineId != Guid.Empty)
                SsoId = onlineId;
        }

    }
}
