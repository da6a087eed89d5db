using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Data;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Misc;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;
using Draveno.Cyrovel.Velbevo.Reports;
using Draveno.Cyrovel.Velbevo.Reports.Formatters;
using Draveno.Cyrovel.Velbevo.Reports.Templates;
using Draveno.Cyrovel.Velbevo.Reports.Validation.Reports;
using Iesi.Collections.Generic;
using NHibernate;
using NHibernate.Criterion;
using Expression=NHibernate.Criterion.Expression;
using OfflineApplication.Business.Validation;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business
{
    /// <summary>
    /// Отчеты с титулом
    /// </summary>
    public class ReportDocument : DocumentObjectBase, IValidatable
    {
        public const string REPORT_NOT_UNIQUE_ERROR_MESSAGE =
           "Отчёт по данной форме уже существует для данной организации с заданным периодом и значениями дополнительных идентификаторов.";
        public const string TITLE_FIELD_EMPTY_ERROR_MESSAGE = "Не заполнено поле титула {0}.";

        #region Поля

        Organization _organization;
        int _periodYear;
        int _periodNumber;
        readonly SortedList<int, ReportSection> _sections = new SortedList<int, ReportSection>();
        WsrReport _body;
        bool _isModified;
        bool _isSaveRevertInProcess;
        ReportTitle _title;

        #endregion Поля

        #region Конструкторы

        /// <summary>
        /// Создаёт пустой отчёт с титулом на основе заданного шаблона
        /// </summary>
        public ReportDocument(Template template)
        {
            _isModified = true;
            Template = template;
            TargetState = ReportState.Unknown;
            initBodyByTemplate(template);
            initializeTitleAndSections();
        }

        /// <summary>
        /// Создаёт отчёт из файла на диске
        /// </summary>
        /// <param name="fileName">Полный путь к файлу с отчетом</param>
        public ReportDocument(string fileName)
            : this(fileName, true)
        {
        }

        /// <summary>
        /// Создаёт отчёт из файла на диске
        /// </summary>
        /// <param name="fileName">Полный путь к файлу с отчетом</param>
        /// <param name="checkVersion">true - полное совпадение кода и версии; false - только по коду</param>
        public ReportDocument(string fileName, bool checkVersion)
        {
            byte[] reportBody = System.IO.File.ReadAllBytes(fileName);
            LoadFromBytes(checkVersion, reportBody);
        }

        /// <summary>
        /// Создает отчет из XML-документа
        /// </summary>
        /// <param name="reportBody">XML-док. с телом отчета</param>
        /// <param name="checkVersion">true - полное совпадение кода и версии; false - только по коду</param>
        public ReportDocument(byte[] reportBody, bool checkVersion)
        {
            LoadFromBytes(checkVersion, reportBody);
        }

        /// <summary>
        /// Инициализация из массива байтов
        /// </summary>
        private void LoadFromBytes(bool checkVersion, byte[] reportBody)
        {
            WsrtTemplateId templateId = new WsrtTemplateId(reportBody);
            // найдём шаблон для формы, указанной в отчёте
            Template template;
            // An exact code-and-version lookup is used when the caller asks for it or when the
            // file names a version; only an unversioned file with checkVersion false falls back to
            // the form's current template.
            if (checkVersion || !string.IsNullOrEmpty(templateId.Version))
            {
                Template = Template.GetByTemplateCodeAndVersion(templateId.Code, templateId.Version);
            }
            else
            {
                template = Template.GetByTemplateCode(templateId);
                if (template != null)
                    Template = template.Form.ActualTemplate;
            }
            if (Template == null)
            {
                // The error text names the version only when a version lookup was made, so the
                // message matches the search that failed.
                if (checkVersion || !string.IsNullOrEmpty(templateId.Version))
                {
                    throw new
                        ApplicationException(
                        string.Format(
                            "Не найден шаблон с кодом {0} версии {1}. Возможно, необходимо обновить шаблоны форм.",
                            templateId.Code, templateId.Version));
                }
                throw new ApplicationException(
                    string.Format("Не найден шаблон с кодом {0}. Возможно, необходимо обновить шаблоны форм.",
                                     templateId.Code));
            }
            // Загрузим отчёт по найденному шаблону
            WsrReport wsreport = WsrReport.LoadFromBytes(reportBody, Template.WsrBody, false);
            // The organisation is resolved by OKPO, so a file without it cannot be bound to an
            // organisation and is rejected before anything is assigned.
            if (string.IsNullOrEmpty(wsreport.Okpo))
                throw new ApplicationException(
                    "В загружаемом отчёте не задан ОКПО организации. Загрузка невозможна.");
            // найдём соответствующую указанному ОКПО организацию
            Organization = Organization.GetByOkpo(wsreport.Okpo);
            // The body is rewritten from the parsed report, not copied from the input bytes, so it
            // is stored in the template's form.
            Body = wsreport.GetXmlBytes(false, false);
            PeriodNumber = wsreport.PeriodNumber;
            PeriodYear = wsreport.Year;
            PeriodType = wsreport.PeriodType;
            // A loaded file counts as saved, which keeps it editable through CanModify.
            TargetState = ReportState.Saved;
        }

        /// <summary>
        /// Для NHibernate
        /// </summary>
        protected ReportDocument() { }
        #endregion Конструкторы

        #region Свойства

        /// <summary>
        /// Все отчёты
        /// </summary>
        public static IList<ReportDocument> All
        {
            get
            {
                return Database.Instance.GetAll<ReportDocument>();
            }
        }

        /// <summary>
        /// Получить все отчеты по заданному шаблону
        /// </summary>
        public static IList<ReportDocument> AllByTemplate(Template template)
        {
            return
                Database.Instance.Session.CreateCriteria<ReportDocument>()
                    .Add(Restrictions.Eq("Template", template))
                    .List<ReportDocument>();
        }

        /// <summary>
        /// Загрузить отчёт по идентификатору из базы
        /// </summary>
        /// <param name="id">Идентификатор отчета</param>
        /// <returns>Отчет из базы, соответствующий id. Null, если отчета нету.</returns>
        public static ReportDocument GetById(int id)
        {
            return Database.Instance.Load<ReportDocument>(id);
        }

        /// <summary>
        /// Получить отчет по имени файла
        /// </summary>
        public static ReportDocument GetByFileName(string fileName)
        {
            IList<ReportDocument> list =
                Database.Instance.Session.CreateCriteria(typeof (ReportDocument)).Add(
                    Restrictions.Eq("FileName", fileName))
                    .List<ReportDocument>();
            if (list.Count > 0)
                return list[0];
            return null; // не нашли отчёт с заданными параметрами в базе
        }

        /// <summary>
        /// Getter: идентификатор организации, сдавшей отчет.
        /// </summary>
        public int OrganizationId
        {
            get
            {
                return Organization != null ? Organization.OrganizationId : 0;
            }
        }

        /// <summary>
        /// Getter: идентификатор шаблона отчета.
        /// </summary>
        public int TemplateId
        {
            get
            {
                return Template != null ? Template.TemplateId : 0;
            }
        }

        /// <summary>
        /// Возвращает имя файла для отчёта
        /// </summary>
        public string ReportFileName
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                WsrtTemplate wsrTemplate = Template.WsrBody;
                // The name is built from fixed-width parts, e.g. Okud 609, Idf 1, period type 4,
                // year 2014, period 3 gives "0000609_001_004_<okpo>_2014_0003". Extra-key values
                // are then appended in title order.
                sb.AppendFormat("{0:0000000}", wsrTemplate.Okud);
                sb.AppendFormat("_{0:000}", wsrTemplate.Idf);
                sb.AppendFormat("_{0:000}", (int) wsrTemplate.PeriodType);
                sb.AppendFormat("_{0}", WsrBody.Okpo);
                sb.AppendFormat("_{0:0000}_{1:0000}", WsrBody.Year, WsrBody.Period);
                // добавим все значения полей титула, объявленных дополнительными идентификаторами
                if (Template.ExtraKeys.Count > 0)
                    foreach (var title in WsrBody.TitleItems)
                    {
                        // Only title fields declared as extra identifiers go into the name, so two
                        // reports that differ only in such a field get different names.
                        if (Template.GetExtraKey(title.TemplateTitleItem.FieldId) != null)
                            sb.AppendFormat("_{0}", title.Value);
                    }
                return sb.ToString();
            }
        }

        /// <summary>
        /// Отчёт. Если еще не загружен, то загружает.
        /// Если не получается загрузить, то возвращает null.
        /// </summary>
        public WsrReport WsrBody
        {
            get
            {
                if (_body == null)
                {
                    // A pending draft takes priority over the saved body, so an open report shows
                    // the unsaved edits.
                    byte[] bytes = Draft ?? Body;
                    if (bytes != null)
                    {
                        _body = WsrReport.LoadFromBytes(bytes, Template.WsrBody, /*checkOkud=*/false);
                        // The handler marks the document modified on any body edit;
                        // UpdateReportBody detaches it before dropping the body.
                        _body.Changed += onBodyChanged;
                        // Sections are rebuilt against the freshly loaded body. Existing
                        // ReportSection objects are kept per code and only repointed.
                        initializeTitleAndSections();
                    }
                }
                return _body;
            }
        }

        /// <summary>
        /// Отчет еще не сохранен в базу, значит либо его надо сохранить, либо можно не сохраняя выйти
        /// </summary>
        public bool IsModified { get { return _isModified; } }

        /// <summary>
        /// Можно ли редактировать отчет?
        /// </summary>
        public bool CanModify
        {
            get
            {
                // Only states before sending allow edits; Sent, Ok, Error and Obsolete are
                // read-only.
                switch (TargetState)
                {
                    case ReportState.Unknown:
                    case ReportState.Saved:
                    case ReportState.Signed:
                        return true;
                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// Можно ли откатить отчёт до сохранённого состояния
        /// </summary>
        public bool CanRevert { get { return Body != null; } }

        /// <summary>
        /// Тип периода. Виден только на чтение (т.к. зависит от шаблона)
        /// </summary>
        public WsrtPeriodType PeriodType { get; private set; }

        public ReportState TargetState { get; set; }

        public ReportState PreviousState { get; set; }

        public DateTime? SendDate { get; set; }

        public ReportTitle Title { get { return _title; } }

        public int Count { get { return _sections.Count; } }

        public ReportSection this[int code] { get { return _sections[code]; } }

        #endregion Свойства

        /// <summary>
        /// Результат последней проверки корректности отчёта.
        /// </summary>
        public ReportValidationResult ValidationLastResult { get; private set; }

        /// <summary>
        /// Для удобства:
        /// instead of ((ExtraKey)o).Key == extraKey
        /// write o[extraKey]
        /// </summary>
        public string this[ExtraKey extraKey]
        {
            get
            {
                if (ExtraKeyValues == null)
                    return null;
                foreach (ExtraKeyValue o in ExtraKeyValues)
                    if (o.ExtraKey == extraKey)
                        return o.Value;
                return null;
            }
            set
            {
                ExtraKeyValue extraKeyValue = null;
                // The set is created on first write, so a report with no stored values can still
                // be given one.
                if (ExtraKeyValues == null)
                    ExtraKeyValues = new HashedSet<ExtraKeyValue>();
                foreach (ExtraKeyValue o in ExtraKeyValues)
                {
                    if (o.ExtraKey == extraKey)
                    {
                        extraKeyValue = o;
                        break;
                    }
                }
                // A missing key gets a new value bound to this report. Each ExtraKey therefore has
                // at most one entry in the set.
                if (extraKeyValue == null)
                    /* не нашли */
                    ExtraKeyValues
                        .Add(
                            extraKeyValue =
                            new ExtraKeyValue
                                {
                                    ExtraKey = extraKey,
                                    Report = this
                                });
                extraKeyValue.Value = value;
            }
        }

        #region IEnumerable<GettersSetters>

        public IEnumerator<ReportSection> GetEnumerator()
        {
            return _sections.Values.GetEnumerator();
        }

        #endregion IEnumerable<GettersSetters>

        /// <summary>
        /// Возвращает имя отчёта
        /// </summary>
        public override string ToString()
        {
            if (WsrBody == null)
                return "";
            return WsrBody.FullCaption;
        }

        /// <summary>
        /// Сохраняет отчёт в БД.
        /// </summary>
        /// <exception cref="ValidationFailedException">Не выполняются бины для сохранения.</exception>
        public override void Save()
        {
            // The file name is taken from the current body before validation, so it reflects the
            // latest title values.
            FileName = ReportFileName;

            // Перед сохранением заполняем/проверяем заполнение дополнительных идентификаторов,
            // если это не делалось ранее (напр. при редактировании титула через визуальный редактор)
            RefreshExtraKeysValues();

            ISession session = Database.Instance.Session;
            ValidationResult validationResult = Validate(session);
            // Nothing is written when validation fails; the exception carries all collected
            // errors.
            if (validationResult.Status != ValidationStatus.Valid)
                throw new ValidationFailedException(validationResult.GetErrorMessage(), validationResult.Status,
                                                    validationResult.Errors);
            // изменим дату обновления
            UpdateDateTime = DateTime.Now;

            // так как save revert delete возбуждает события связанные с реплицированием бинов
            // то делается этот единственный save или update в базу только для этого объекта
            _isSaveRevertInProcess = true;
            session.SaveOrUpdate(this);
            _isSaveRevertInProcess = false;

            // The extra-key values are saved one by one after the report, so they refer to a
            // report that already has its identifier.
            if (ExtraKeyValues != null)
                foreach (ExtraKeyValue keyValue in ExtraKeyValues)
                {
                    session.SaveOrUpdate(keyValue);
                }
            // то что теперь все это сохраняется в базу, можно считать что отчёт больше не модифицирован
            session.Flush();
            _isModified = false;
            invokeChanged(new DocumentObjectChangedEventArgs());
        }

        /// <summary>
        /// Обновляет дополнительные идентификаторы по действующим значениям полей титула
        /// </summary>
        public void RefreshExtraKeysValues()
        {
            foreach (var key in Template.ExtraKeys)
            {
                // Title fields missing from the body leave the stored key value as it was.
                var title = WsrBody.TitleItems.GetByName(key.TitledFieldKey);
                if (title != null)
                    this[key] = title.Value;
            }
        }

        /// <summary>
        /// Сохранение черновика
        /// </summary>
        public void SaveDraft()
        {
            // Nothing is written when there are no unsaved changes.
            if (!_isModified)
                return;
            TargetState = ReportState.Saved;
            Draft = WsrBody.GetXmlBytes(false, false);
            Save();
            // Save clears the modified flag. It is set again because a draft is not a final save,
            // so the user is still prompted and SaveReport still runs.
            _isModified = true;
        }

        /// <summary>
        /// Сохранение отчета
        /// </summary>
        public void SaveReport()
        {
            if (!_isModified)
                return;
            TargetState = ReportState.Saved;
            // Any notification in the Error state keeps the report in Error after a resave.
            if (Notifications != null)
                foreach (ReportNotification notification in Notifications)
                    if (notification.TargetState == ReportState.Error)
                    {
                        TargetState = ReportState.Error;
                        break;
                    }
            // The draft is cleared so WsrBody later loads the saved body instead of the old draft.
            Draft = null;
            Body = WsrBody.GetXmlBytes(false, false);
            Save();
        }

        /// <summary>
        /// Отменить все изменения, вернуться к сохраненному состоянию отчета
        /// </summary>
        public void Revert()
        {
            _isModified = false;
            // A report that was never stored has nothing to return to; only the flag is reset.
            if (ReportId == 0)
                return;
            // A stored report with no saved body exists only as a draft, so reverting removes it
            // from the database.
            if (Body == null)
            {
                /* нету сохранённого состояния - удаляем из базы */
                Database.Instance.Session.Delete(this);
                Database.Instance.Session.Flush();
                return;
            }
            // The refresh reloads persisted properties, including Organization, without the setter
            // rewriting the body.
            _isSaveRevertInProcess = true;
            Database.Instance.Session.Refresh(this);
            _isSaveRevertInProcess = false;
            // The cached body is dropped so the next access reloads it from the refreshed
            // Draft/Body. This sets the modified flag again, hence the reset below.
            UpdateReportBody();
            _isModified = false;
        }

        /// <summary>
        /// Сохранить подписанный отчёт, после вызова этого метода объект помечается как неизменённый.
        /// </summary>
        /// <exception cref="InvalidOperationException">Отчёт не прошел проверку контролей.</exception>
        /// <exception cref="ValidationPromptException">Отчет подписан, значит должен быть нормативно верным (но это не так).</exception>
        public void SaveSigned(XmlDocument signedDocument, bool ignoreValidation)
        {
            if (!ignoreValidation)
            {
                ReportValidationResult validationResult = ValidateReport();
                // A verification failure is a hard stop. A failed normative check raises a prompt
                // exception so the caller can ask and retry with ignoreValidation.
                if (validationResult.Status == ReportValidationStatus.Error
                    && validationResult.TemplateValidation == WsrtValidation.Verification)
                {
                    throw new InvalidOperationException(string.Format("Отчёт {0} не прошел проверку контролей.", this));
                }
                else if (validationResult.Status == ReportValidationStatus.Error
                         && validationResult.TemplateValidation == WsrtValidation.Normative)
                {
                    //нормативный контроль не прошел
                    throw new ValidationPromptException();
                }
            }
            TargetState = ReportState.Signed;
            // The signed XML replaces the body as-is; the draft is cleared so the signed content
            // is what loads next.
            Body = getBytes(signedDocument);
            Draft = null;
            Save();
        }

        /// <summary>
        /// Changes report machine state
        /// </summary>
        /// <param name="reportState">State</param>
        public void ChangeState(ReportState reportState)
        {
            // The send date is stamped only on the transition to Sent; other transitions keep the
            // previous date.
            if (reportState == ReportState.Sent)
            {
                SendDate = DateTime.Now;
            }
            // The state before the change is kept so it can be read back after this call.
            PreviousState = TargetState;
            TargetState = reportState;
            Save();
        }

        /// <summary>
        /// Обновляет тело отчета в памяти, выкидывая все выбранные и загруженные данные в других титуле и разделах.
        /// Следует вызвать когда были изменены идентификаторы отчета, например, выбран другой заказчик.
        /// </summary>
        public void UpdateReportBody()
        {
            // The handler is detached before the body is dropped, so the old body cannot mark the
            // document modified.
            if (WsrBody != null)
                WsrBody.Changed -= onBodyChanged;
            _body = null;
            _isModified = true;
        }

        /// <summary>
        /// Проверяет отчёт и возвращает результат проверки
        /// </summary>
        /// <returns>Результат проверки отчёта</returns>
        public ReportValidationResult ValidateReport()
        {
            // The report one period earlier, if any, is attached so cross-period checks can
            // compare against it.
            ReportDocument prevReport = GetReportByPeriodDifference(this, -1);
            if (prevReport != null)
                WsrBody.PreviousReport = prevReport.WsrBody;
            ValidationLastResult = WsrBody.Validate();
            return ValidationLastResult;
        }

        #region Статические методы.

        /// <summary>
        /// Возвращает массив байтов, представляющий документ
        /// </summary>
        /// <param name="doc">Документ</param>
        /// <returns>Массив байтов, представляющий документ</returns>
        private static byte[] getBytes(XmlDocument doc)
        {
            Encoding encoding = Encoding.UTF8;
            // Bytes are encoded in the encoding named by the XML declaration, so they match what
            // the document claims. UTF-8 is used when no declaration or encoding is present.
            XmlDeclaration xmldecl = doc.ChildNodes[0] as XmlDeclaration;
            if (xmldecl != null && !string.IsNullOrEmpty(xmldecl.Encoding))
                encoding = Encoding.GetEncoding(xmldecl.Encoding);
            return encoding.GetBytes(doc.OuterXml);
        }

        #endregion Статические методы.

        #region Методы

        private void initBodyByTemplate(Template template)
        {
            _body = new WsrReport(template.WsrBody);
            _body.Changed += onBodyChanged;
            PeriodType = _body.PeriodType;

            // пытаемся сразу проиницализировать номером периода для удобства пользователя
            // берём 1-й код из периодического справочника с типом=id
            WsrtDictionary dictionary = template.WsrBody.GetPeriodDictionary();
            // If the first term id does not parse, TryParse leaves code at 0, so it is reset to 1.
            int code = 1;
            if (dictionary != null && dictionary.Terms.Count > 0 && !int.TryParse((dictionary.Terms[0].Id).ToString(), out code))
                code = 1;
            // доп.проверка для квартальных отчётов - если в справочнике есть коды больше 4, то код делится на 4
            if (PeriodType == WsrtPeriodType.Quarter && dictionary != null)
            {
                foreach (WsrtDictionaryTerm t in dictionary.Terms)
                {
                    if (Convert.ToInt32(t.Id.ToString()) > 4)
                    {
                        code = code/4 + 1;
                        break;
                    }
                }
            }
            // The number of periods in the type bounds the period number; anything outside 1..that
            // count falls back to 1.
            if (code < 1 || code > (int) PeriodType)
                code = 1;
            PeriodNumber = code;
            // A new report starts in the current calendar year.
            PeriodYear = DateTime.Now.Year;
        }

        private void initializeTitleAndSections()
        {
            if (_title == null)
                _title = new ReportTitle(this);
            _title.Items = WsrBody.TitleItems;
            foreach (WsrSection section in WsrBody.Sections)
            {
                ReportSection current;
                // Section objects are reused by code, so references handed out earlier stay valid
                // after the body is reloaded.
                if (_sections.ContainsKey(section.Code))
                    current = _sections[section.Code];
                else
                {
                    current = new ReportSection(this);
                    _sections.Add(section.Code, current);
                }
                current.Section = section;
            }
        }

        /// <summary>
        /// Собирает значения всех дополнительных идентификаторов отчета с заданным разделителем
        /// </summary>
        public string GetExtraKeysString(string splitter)
        {
            StringBuilder sb = new StringBuilder();
            foreach (ExtraKey key in Template.ExtraKeys)
            {
                var title = WsrBody.TitleItems.GetByName(key.TitledFieldKey);
                string val = title != null ? title.Value : null;
                if (!string.IsNullOrEmpty(val))
                    sb.Append(val);
                sb.Append(splitter);
            }
            if (sb.Length > 0)
                sb.Length--;
            return sb.ToString();
        }

        public string ExtraKeysToString(string splitter)
        {
            StringBuilder sb = new StringBuilder();
            foreach (ExtraKey key in Template.ExtraKeys)
            {
                var title = WsrBody.TitleItems.GetByName(key.TitledFieldKey);
                sb.AppendFormat("{0} - {1}", key.TitledFieldCaption,
                                 title != null ? title.Value : null);
                sb.Append(splitter);
            }
            // The trailing splitter is removed; the result is empty when the template has no extra
            // keys.
            if (sb.Length > 0)
                sb.Length -= splitter.Length;
            return sb.ToString();
        }

        public void FillExtraKeysBySample(ReportDocument report)
        {
            // Extra keys belong to a template, so copying them between templates would not match.
            if (Template != report.Template)
                throw new InvalidOperationException("Заполнение дополнительных идентификаторов по образцу возможно только для отчётов с одинаковым шаблоном");
            foreach (ExtraKey key in Template.ExtraKeys)
            {
                string keyValue = report[key];
                // Keys that the sample report lacks keep their current values. Found values are
                // written to both the key set and the title field.
                if (keyValue != null)
                {
                    this[key] = keyValue;
                    WsrTitleItem titleItem = WsrBody.TitleItems.GetByName(key.TitledFieldKey);
                    if (titleItem != null)
                        titleItem.Value = keyValue;
                }
            }
        }

        /// <summary>
        /// Возвращает набор пар -> ключ/значение
        /// для всех титульных элементов
        /// </summary>
        /// <returns>Класс, инкапсулирующий список со значениями титула</returns>
        public Dictionary<string,string> GetTitle()
        {
            Dictionary<string,string> title = new Dictionary<string, string>();
            foreach (var item in WsrBody.TitleItems)
            {
                // Dictionary.Add throws if two title items share a name.
                title.Add(item.Name, item.Value);
            }
            return title;
        }

        private void onBodyChanged(object sender, EventArgs e)
        {
            _isModified = true;
        }

        #endregion Методы

        #region IValidatable Members

        public ValidationResult Validate(ISession session)
        {
            ValidationResult result = new ValidationResult();
            if (Organization == null)
            {
                result.AddError(new ValidationError("Организация должна быть указана", "",
                                                     ValidationStatus.Error));
            }
            // The period number must be 1..periods-per-type, the same range initBodyByTemplate
            // enforces.
            if (PeriodNumber > (int) PeriodType || PeriodNumber <= 0)
            {
                result.AddError(new ValidationError(PeriodFormatter.GetPeriodCaption(PeriodType, PeriodNumber),
                                                     "PeriodNumber", ValidationStatus.Error));
            }
            foreach (var key in Template.ExtraKeys)
            {
                if (string.IsNullOrEmpty(this[key]))
                    result.AddError(new ValidationError(
                        string.Format("Не заполнено поле, являющееся дополнительным идентификатором \"{0}\".",
                                      key.TitledFieldCaption), "ExtraKeyValues", ValidationStatus.Error)
                        );
            }

            // проверка уникальности
            if (GetExistedReport(this) != null)
                result.AddError(new ValidationError(REPORT_NOT_UNIQUE_ERROR_MESSAGE, "", ValidationStatus.Error)
                    );
            // проверка заполнения значений полей титула - не должно быть пустых, не имеющих экстра-ключей
            foreach (var titleItem in WsrBody.TitleItems)
            {
                // Empty title fields that back an extra key are skipped here because the extra-key
                // check above already reports them.
                if (string.IsNullOrEmpty(titleItem.Value) && Template.GetExtraKey(titleItem.Name)==null)
                    result.AddError(new ValidationError(string.Format(TITLE_FIELD_EMPTY_ERROR_MESSAGE,
                        titleItem.FriendlyName),"TitleItems",ValidationStatus.Error)
                    );
            }
            return result;
        }

        public IValueValidator GetFieldValidator(string fieldName, Object extendedKey)
        {
            return null;
        }

        #endregion IValidatable Members

        #region ISet<GettersSetters>

        protected string FileName { get; set; }

        public int ReportId { get; protected set; }

        /// <summary>
        /// Организация, из под которой создан отчет.
        /// </summary>
        public Organization Organization
        {
            get { return _organization; }
            set
            {
                Organization prevOrg = _organization;
                _organization = value;
                // OKPO is pushed into the body only when an existing organisation is replaced or
                // the report is not yet stored. The first assignment on a stored report, and any
                // assignment during save or revert, leave the body alone.
                if (!_isSaveRevertInProcess && (prevOrg != null || ReportId == 0))
                {
                    if (WsrBody != null)
                    {
                        // update the Okpo of WsrReport too
                        WsrBody.Okpo = _organization == null ? null : _organization.Okpo;
                    }
                }
            }
        }

        /// <summary>
        /// Получить шаблон отчета
        /// </summary>
        public Template Template { get; set; }

        public ReportNotification LastNotification { get; set; }

        public int PeriodYear
        {
            get { return _periodYear; } 
            set
            {
                _periodYear = value;
                if (WsrBody != null)
                    WsrBody.Year = _periodYear;
            }
        }

        public int PeriodNumber
        {
            get { return _periodNumber; }
            set
            {
                _periodNumber = value;
                if (WsrBody != null)
                    WsrBody.PeriodNumber = _periodNumber;
            }
        }

        public DateTime UpdateDateTime { get; set; }

        public virtual byte[] Draft { get; set; }

        public virtual byte[] Body { get; set; }

        public Iesi.Collections.Generic.ISet<ReportNotification> Notifications { get; set; }

        public Iesi.Collections.Generic.ISet<ExtraKeyValue> ExtraKeyValues { get; set; }

        public Guid? SsoId { get; set; }
        #endregion ISet<GettersSetters>

        /// <summary>
        /// Поиск отчёта с заданными параметрами - форма, организация, отчётный год-период и
        /// значения доп.идентификаторов в соответствии с шаблоном
        /// </summary>
        /// <param name="report">Заданный отчёт</param>
        /// <returns>Найденный в базе отчёт или null, если отчёт не найден</returns>
        public static ReportDocument GetExistedReport(ReportDocument report)
        {
            return GetExistedReport(report, false);
        }

        /// <summary>
        /// Поиск отчёта с заданными параметрами - форма, организация, отчётный год-период и
        /// значения доп.идентификаторов в соответствии с шаблоном
        /// </summary>
        /// <param name="report">Заданный отчёт</param>
        /// <param name="throwErrorIfMultipleReports">Признак - выдать ошибку, если найдено больше одного отчёта с заданными параметрами</param>
        /// <returns>Найденный в базе отчёт или null, если отчёт не найден</returns>
        public static ReportDocument GetExistedReport(ReportDocument report, bool throwErrorIfMultipleReports)
        {
            ICriteria criteria =
                Database.Instance.Session.CreateCriteria(typeof (ReportDocument), "rep")
                    .Add(Restrictions.Eq("rep.Template", report.Template))
                    .Add(Restrictions.Eq("rep.Organization", report.Organization))
                    .Add(Restrictions.Eq("rep.PeriodNumber", report.PeriodNumber)).Add(
                        Restrictions.Eq("rep.PeriodType", report.PeriodType)).Add(
                            Restrictions.Not(Restrictions.Eq("rep.ReportId", report.ReportId)))
                    .Add(Restrictions.Eq("rep.PeriodYear", report.PeriodYear));

            // Each extra key adds an EXISTS subquery, so a match needs equal values for every key
            // of the template.
            foreach (ExtraKey key in report.Template.ExtraKeys)
            {
                DetachedCriteria valuesCriteria =
                    DetachedCriteria.For(typeof (ExtraKeyValue), "ekv")
                        .SetProjection(Projections.Property("ekv.ExtraKeyValueId"))
                        .Add(Restrictions.Eq("ekv.ExtraKey", key))
                        .Add(Restrictions.Eq("ekv.Value", report[key]))
                        .Add(Restrictions.EqProperty("ekv.Report.ReportId", "rep.ReportId"));
                criteria = criteria.Add(Subqueries.Exists(valuesCriteria));
            }
            IList<ReportDocument> reports = criteria.List<ReportDocument>();
            // With the flag off, the first match is returned silently even if there are several.
            if (throwErrorIfMultipleReports && reports.Count > 1)
                throw new Exception("Найдено более одного отчета с заданными параметрами");
            if (reports.Count > 0)
                return reports[0];
            return null;
        }

        /// <summary>
        /// Поиск отчёта отстоящего на diff периодов относительно заданного отчёта
        /// </summary>
        /// <param name="diff">Разница периодов</param>
        public static ReportDocument GetReportByPeriodDifference(ReportDocument report, int diff)
        {
            // A zero difference returns the report itself without a query.
            if (diff == 0)
                return report;
            // The numeric value of the period type serves as the number of periods per year. For
            // example, with 4 periods, period 1 and diff -1: period = 0, resultPeriod = 4, year -
            // 1. With period 4 and diff +1: period = 5, resultPeriod = 1, year + 1.
            int periodTypeInt = (int)report.PeriodType;
            int period = report.PeriodNumber + diff%periodTypeInt;
            int resultPeriod = period%periodTypeInt;
            if (resultPeriod <= 0)
                resultPeriod = periodTypeInt + resultPeriod;
            // Whole years in diff come from the integer division. The remainder's wrap past either
            // end of the year is handled by the adjustment below.
            int resultYear = report.PeriodYear + diff/periodTypeInt;
            if (period > periodTypeInt)
                resultYear++;
            else if (period <= 0)
                resultYear--;
            // The search uses the same organisation, template and extra-key values as the
            // uniqueness search, but with the shifted period.
            ICriteria criteria =
                Database.Instance.Session.CreateCriteria(typeof(ReportDocument), "rep")
                    .Add(Restrictions.Eq("rep.Template", report.Template))
                    .Add(Restrictions.Eq("rep.Organization", report.Organization))
                    .Add(Restrictions.Eq("rep.PeriodType", report.PeriodType)).Add(
                        Restrictions.Not(Restrictions.Eq("rep.ReportId", report.ReportId)))
                    .Add(Restrictions.Eq("rep.PeriodNumber", resultPeriod))
                    .Add(Restrictions.Eq("rep.PeriodYear", resultYear));

            foreach (ExtraKey key in report.Template.ExtraKeys)
            {
                DetachedCriteria valuesCriteria =
                    DetachedCriteria.For(typeof(ExtraKeyValue), "ekv")
                        .SetProjection(Projections.Property("ekv.ExtraKeyValueId"))
                        .Add(Restrictions.Eq("ekv.ExtraKey", key))
                        .Add(Restrictions.Eq("ekv.Value", report[key]))
                        .Add(Restrictions.EqProperty("ekv.Report.ReportId", "rep.ReportId"));
                criteria = criteria.Add(Subqueries.Exists(valuesCriteria));
            }
            IList<ReportDocument> reports = criteria.List<ReportDocument>();
            if (reports.Count > 0)
                return reports[0];
            return null;
        }

        /// <summary>
        /// Подменяет тело отчёта на старое, но, добавляет информацию о доп.ключах из нового отчёта, так как
        /// пользователь мог их корректировать, пока старый отчет (title и reportId) не улетели, тогда и сохраняется
        /// состояние с новым телом. Черновик обнуляется
        /// </summary>
        /// <param name="oldRep">Старый отчет, на который подменяем тело</param>
        /// <param name="newRep">Новое заполненное тело</param>
        public static void OverrideReportBody(ReportDocument oldRep, ReportDocument newRep)
        {
            // Only persisted bytes are copied. Clearing the cached body makes the next access load
            // the new content under the old report's identity.
            oldRep.Body = newRep.Body;
            oldRep.Draft = null;
            oldRep._body = null;

            oldRep.TargetState = ReportState.Saved;
            oldRep.Save();
        }

        public void AddReportNotification(ReportNotification notification, Guid onlineId)
        {
            if (Notifications == null)
                Notifications = new HashedSet<ReportNotification>();
            Notifications.Add(notification);
            Database.Instance.Session.SaveOrUpdate(notification);
            // Only a notification newer than the last one moves the state; older arrivals are
            // stored but do not roll the state back.
            if (LastNotification == null || LastNotification.NotificationDate < notification.NotificationDate)
            {
                TargetState = notification.TargetState;
                LastNotification = notification;
            }
            // An empty guid leaves the existing SsoId unchanged.
            if (onlineId != Guid.Empty)
                SsoId = onlineId;
            Save();
        }
    }
}
