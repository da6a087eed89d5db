using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Data;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;
using Draveno.Cyrovel.Velbevo.Reports.Templates;
using NHibernate;
using NHibernate.Criterion;
using OfflineApplication.Business.Business;
using OfflineApplication.Business.Misc;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business
{
    /// <summary>
    /// Класс для описания шаблона, в котором содержаться сведения
    /// об отчетах, собираемых с респондентов
    /// </summary>
    public class Template : TemplateBase
    {
        #region static

        private static readonly DictionaryLoader DictionaryLoader = new DictionaryLoader();

        #endregion static

        /// <summary>
        /// Разобранный шаблон (DTO); байты — в Body
        /// </summary>
        private WsrtTemplate _body;

        #region simple properties

        public int TemplateId { get; protected set; }

        /// <summary>
        /// Форма, к которой принадлежит данный шаблон
        /// </summary>
        public Form Form { get; private set; }

        /// <summary>
        /// Массив байт - содержимое отчета для транспортировки
        /// </summary>
        public virtual byte[] Body { get; private set; }

        public virtual DateTime? CreationDateTime { get; private set; }

        public bool IsArchive { get; set; }

        #endregion simple properties

        #region первичные ключи

        public static Template GetById(int id)
        {
            return Database.Instance.Load<Template>(id);
        }

        /// <summary>
        /// Находит для DTO-шаблона соотв. доменный объект в БД. Ищет сначала по ID, если он указан.
        /// Если id не задан - поиск ведется по коду и версии
        /// </summary>
        /// <param name="templateId">DTO-класс шаблона</param>
        /// <returns>Шаблон из БД или null</returns>
        public static Template GetByTemplateId(WsrtTemplateId templateId)
        {
            // A positive Id wins; otherwise the template is looked up by code and version.
            if (templateId.Id > 0)
                return Database.Instance.Session.Get<Template>(templateId.Id);
            else
                return GetByTemplateCodeAndVersion(templateId.Code, templateId.Version);
        }

        /// <summary>
        /// Ищет по коду первую попавшуюся запись - для определения Формы.
        /// </summary>
        /// <param name="templateId"></param>
        /// <returns></returns>
        public static Template GetByTemplateCode(WsrtTemplateId templateId)
        {
            if (templateId.Id > 0)
                return Database.Instance.Session.Get<Template>(templateId.Id);

            // No ordering is given, so which template comes back first when several share the code
            // depends on the database.
            var list = Database.Instance.Session
                .CreateCriteria(typeof(Template))
                .Add(Restrictions.Eq("Code", templateId.Code))
                .List();
            
            if (list == null || list.Count == 0)
                return null;

            return (Template) list[0];
        }

        public static Template GetByTemplateCodeAndVersion(long code, string version)
        {
            var templates = Database.Instance.Session
                .CreateCriteria(typeof(Template))
                .Add(Restrictions.Eq("Code", code))
                .Add(Restrictions.Eq("Version", version))
                .List<Template>();

            // When several rows match, the first one returned is used and the rest are ignored.
            if (templates == null || templates.Count == 0)
                return null;

            return templates[0];
        }

        #endregion первичные ключи

        #region loaders

        /// <summary>
        /// Выбирает подходящий доменный класс для данного шаблона
        /// и создает либо обновляет соответствующую ему запись в БД
        /// </summary>
        /// <param name="wsrtTemplate">Шаблон из ПО-генератора</param>
        public static LoadTemplatesResult LoadTemplate(WsrtTemplate wsrtTemplate)
        {
            var loadResult = new LoadTemplatesResult();

            // Поиск существующих шаблонов
            WsrtTemplateId wsrId = new WsrtTemplateId(wsrtTemplate);
            // Null here means a new template must be created together with, if needed, a new form.
            Template tmpl = GetByTemplateId(wsrId);

            // Если такого шаблона нет - создаем близнеца DTO в виде доменного объекта и сохраняем в БД
            if (tmpl == null)
            {
                //  определение формы
                Form form = Form.GetActualTemplate(wsrId.Code);

                // The constructor already binds the template to the form holding the actual
                // template for this code, or to a new Form.
                Template template = new Template(wsrtTemplate);

                // The version is parsed for its side effect only; the result is not kept.
                WsrtTemplate.ParseVersion(template.Version);
    
                // A new form is saved first so that it has a key before the template refers to it.
                if (form == null) template.Form.Save();
                template.Form.SetActualTemplate(template);

                // The template is saved before the form again, so the form's reference to its
                // actual template points at a stored row.
                template.Save();
                template.Form.Save();

                // One call counts at most one created or one updated template, plus one form when
                // a new one was made.
                loadResult.TemplatesCreated++;
                if (form == null) 
                    loadResult.FormsCreated++;
            }
            else
            {
                // Иначе - обновляем 
                tmpl.UpdateTemplate(wsrtTemplate);
                loadResult.TemplatesUpdated++;
            }

            return loadResult;
        }

        /// <summary>
        /// Возвращает шаблон из БД, обновив его содержимое по DTO, либо создает новый шаблон
        /// </summary>
        /// <param name="wsrt">DTO шаблона</param>
        public static Template GetTemplate(WsrtTemplate wsrt)
        {
            WsrtTemplateId templateId = new WsrtTemplateId(wsrt);
            Template existing = GetByTemplateId(templateId);
            if (existing != null)
            {
                // Setting WsrBody also repacks Body, but nothing is saved here; the caller decides
                // whether to persist.
                existing.WsrBody = wsrt;
                return existing;
            }

            return new Template(wsrt);
        }

        #endregion loaders

        #region Структура для сохранения
        /// <summary>
        /// Для данного шаблона имеется DTO-объект?
        /// </summary>
        public WsrtTemplate WsrBody
        {
            get
            {
                // Ленивая инициализация DTO массивом байт
                // (важно, чтобы это не было свойством для Nhibernate)
                if (_body == null)
                {
                    string message;
                    // Body is stored zipped: it is unzipped before the XML is parsed, and any
                    // parse failure surfaces as an exception with the loader's message.
                    _body = WsrtTemplate.LoadFromBytes(DictionaryLoader.UnpackZip(this.Body), out message);
                    if (_body == null)
                        throw new Exception(message);
                }
                return _body;
            }

            private set
            {
                // The parsed object and the zipped bytes are set together so they always describe
                // the same template.
                this._body = value;

                // По DTO пересоздается массив байтов. Эти байты в дальнейшем могут быть сохранены в БД.
                Body = _body == null ? null : DictionaryLoader.PackZip(_body.GetXmlBytes());
            }
        }
        #endregion Структура для сохранения

        #region Формы и пр.

        public int FormId
        {
            get { return Form != null ? Form.FormId : 0; }
        }

        public long Code { get; private set; }

        public int Idf { get; private set; }

        public DateTime? UpdateDateTime { get; set; }

        /// <summary>
        /// Версия актуального шаблона формы
        /// </summary>
        public override string ActualVersion
        {
            get
            {
                // An empty string rather than null when there is no form or actual template yet.
                return this.Form == null || this.Form.ActualTemplate == null
                           ? String.Empty
                           : this.Form.ActualTemplate.Version;
            }
        }

        /// <summary>
        /// Список дополнительных полей отчета
        /// </summary>
        public virtual Iesi.Collections.Generic.ISet<ExtraKey> ExtraKeys { get; private set; }

        #endregion Формы и пр.

        public override string ToString()
        {
            return string.Format("<{0}>",
                                 Name);
        }

        public string ExtraKeysToString()
        {
            StringBuilder sb = new StringBuilder();
            // Throws if ExtraKeys was never initialised, as on an object built with the
            // parameterless constructor.
            foreach (var tek in ExtraKeys)
            {
                sb.AppendFormat("{0} - {1}", tek.TitledFieldKey, tek.TitledFieldCaption);
                sb.Append(Environment.NewLine);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Save or Update
        /// </summary>
        public override void Save()
        {
            var session = Database.Instance.Session;
            // The template is saved before its extra keys so that each key can refer to a stored
            // template row.
            session.SaveOrUpdate(this);
            foreach (var ek in ExtraKeys)
            {
                session.SaveOrUpdate(ek);
            }
            // Flush makes the writes reach the database before subscribers are notified of the
            // change.
            session.Flush();

            invokeChanged(new DocumentObjectChangedEventArgs());
        }

        /// <summary>
        /// Сохранить, выставить актуальным шаблоном в форме
        /// </summary>
        /// <returns>
        /// true - установлен в качестве актуального,
        /// false - никакие изменения не внесены. Перед установкой - была 
        /// осуществлена проверка, что шаблон действительно новее
        /// </returns>
        public bool SetActualAndSave()
        {
            // если естеественный ключ новой формы еще не был сохранен - сперва это делаем
            if (Form.FormId == 0)
                Form.Save();
            
            // The form decides whether this template is newer; the template and form are saved
            // even when it is not.
            var result = Form.SetActualTemplate(this);
            CreationDateTime = DateTime.Now;
            Save();
            Form.Save();
            return result;
        }

        /// <summary>
        /// Конструктор: Создает объект типа Шаблон из доменного объекта Шаблона без ExtraKeys
        /// </summary>
        /// <param name="templateBytes">Массив байт - в виде Zip-архива xml-xontent.</param>
        public Template(byte[] templateBytes)
        {
            // Body must hold the zipped XML, since InitializeFormAndSelf reads through _body.
            Body = templateBytes;
            _body = WsrBody;
            InitializeFormAndSelf();
        }

        /// <summary>
        /// Конструктор: Создает объект типа Шаблон из DTO объекта
        /// </summary>
        /// <param name="template">DTO шаблона</param>
        public Template(WsrtTemplate template)
        {
            WsrBody = template;
            CreationDateTime = DateTime.Now;
            // InitializeFormAndSelf must run after WsrBody is set, because it reads fields from
            // _body.
            InitializeFormAndSelf();

            //  Если в системе уже есть актуальная версия шаблона - копируем её доп. поля
            if (Form.ActualTemplate != null)
                foreach (var ek in Form.ActualTemplate.ExtraKeys)
                    ExtraKeys.Add(new ExtraKey 
                                  {
                                      TitledFieldKey = ek.TitledFieldKey, 
                                      TitledFieldCaption = ek.TitledFieldCaption,
                                      OrderIndex = ek.OrderIndex, 
                                      Template = this
                                  });
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        public Template() { }

        private void InitializeFormAndSelf()
        {
            // The byte constructor fills _body from Body before this runs, so _body is set on
            // both constructor paths.
            Version = _body.Version;
            Code = _body.Code;
            Name = _body.Name;
            Idf = _body.Idf;
            _okud = _body.Okud;
            Shifr = _body.Shifr;

            // Undefined period values leave PeriodType unset instead of storing an invalid enum.
            if (Enum.IsDefined(typeof(WsrtPeriodType), _body.PeriodType))
                PeriodType = _body.PeriodType;

            Form = Form.GetActualTemplate(_body.Code) ?? new Form();

            // A new empty set replaces any existing one; the constructor then copies keys from the
            // actual template.
            ExtraKeys = new Iesi.Collections.Generic.HashedSet<ExtraKey>();
        }

        /// <summary>
        /// Обновление шаблона
        /// </summary>
        public void UpdateTemplate(WsrtTemplate template)
        {
            WsrBody = template;
            Name = template.Name;
            CreationDateTime = DateTime.Now;
            // Save assigns TemplateId for a new row, so the id is copied into the DTO only after
            // saving.
            Save();

            //здесь важно, чтобы при добавлении нового шаблона ключ обновлялся
            //и в массиве байтов (при выгрузке в файл), и в самом шаблоне.
            WsrBody.Id = TemplateId;
        }

        #region ExtraKeys' governaning

        /// <summary>
        /// Возвращает дополнительное поле с данным ключом
        /// </summary>
        /// <param name="keyField">Ключ дополнительного поля</param>
        /// <returns>Null, если поиск неудачен</returns>
        public ExtraKey GetExtraKey(string keyField)
        {
            // Keys are compared by exact string equality; a null key is rejected instead of
            // matching a null entry.
            if (keyField == null)
                throw new ArgumentNullException("keyField");

            foreach (var tek in ExtraKeys)
                if (tek.TitledFieldKey == keyField)
                    return tek;

            return null;
        }

        /// <summary>
        /// Удаляет дополнительное поле из ExtraKeys
        /// </summary>
        /// <param name="extraKey">Удаляемое доп. поле</param>
        /// <param name="session">Сессия NHibernate (для удаления из БД)</param>
        public void RemoveExtraKey(ExtraKey extraKey, ISession session)
        {
            if (extraKey == null)
                throw new ArgumentNullException("extraKey");

            // The key is taken out of the set before the delete so that a later SaveOrUpdate of
            // the set does not bring it back.
            ExtraKeys.Remove(extraKey);

            session.Delete(extraKey);
        }

        /// <summary>
        /// Добавляет в шаблон новое дополнительное поле
        /// </summary>
        /// <param name="titleFieldKey"></param>
        /// <param name="titleFieldValue"></param>
        /// <param name="orderIndex"></param>
        public void AddExtraField(string titleFieldKey, string titleFieldValue, int orderIndex)
        {
            ExtraKeys.Add(new ExtraKey
                          {
                              TitledFieldKey = titleFieldKey,
                              TitledFieldCaption = titleFieldValue,
                              Template = this,
                              OrderIndex = orderIndex,
                          });
            Save();
        }

        /// <summary>
        /// Удаляет в шаблоне заданное дополнительное поле, если нет ни одного отчета, созданного по данному шаблону,
        /// в котором используется данное доп. поле.
        /// Выбрасывает ошибку, если у шаблона нет такого дополнительного ключа.
        /// Нельзя удалить дополнительное поле TemplateExtraKey
        /// </summary>
        /// <param name="titleFieldKey">Ключ дополнительного поля</param>
        /// <param name="session">Сессия NHibernate (для удаления из БД)</param>
        /// <returns>true - доп.поле удалено, false - удаление не удалось Т.к. ИМЕЕТСЯ
        /// Отч., с таким шаблоном и данным доп. полем</returns>
        public bool TryRemoveTemplateExtraKey(string titleFieldKey, ISession session)
        {
            // If the key is missing, ek is null and the later delete throws an
            // ArgumentNullException.
            ExtraKey ek = GetExtraKey(titleFieldKey);

            ICriteria reportsAndExtraKeys = session.CreateCriteria<ReportDocument>("rep")
                .Add(Restrictions.Eq("rep.Template", this));
            ProjectionList projectionList = Projections.ProjectionList()
                .Add(Projections.Count("rep.ReportId"), "ReportCount")
                .Add(Projections.GroupProperty("rep.Template"))
                .Add(Projections.GroupProperty("rep.Organization"))
                .Add(Projections.GroupProperty("rep.PeriodNumber"))
                .Add(Projections.GroupProperty("rep.PeriodType"))
                .Add(Projections.GroupProperty("rep.PeriodYear"));
            // Reports are grouped by template, organisation, period and the values of every other
            // extra key; a group counting more than one means removing this key would leave two
            // reports that cannot be told apart.
            foreach (var extraKey in ExtraKeys)
                if (extraKey != ek)
                    projectionList
                        .Add(Projections.SqlGroupProjection(
                             "1 as x1",
                             String.Format("(select ekv.\"VALUE\" from EXTRAKEYVALUES ekv where ekv.REPORTID = this_.REPORTID and ekv.EXTRAKEYID={0})", extraKey.ExtraKeyID),
                             new[] { "x1" },
                             new NHibernate.Type.NullableType[] { NHibernate.NHibernateUtil.Int32 }));

            var reportsCountList = reportsAndExtraKeys
                .SetProjection(projectionList)
                .Add(Restrictions.Gt(Projections.Count("rep.ReportId"), 1))
                .List();

            //если есть отчет с таким же шаблон и доп. полем - удаление невозможно
            if (reportsCountList.Count > 0)
                return false;

            var extraKeyValues = session.CreateCriteria(typeof(ExtraKeyValue))
                .Add(Restrictions.Eq("ExtraKey", ek))
                .List<ExtraKeyValue>();

            // Each value is unlinked from its report's collection before deletion so that the
            // report does not hold a deleted entity.
            foreach (var extraKeyValue in extraKeyValues)
            {
                extraKeyValue.Report.ExtraKeyValues.Remove(extraKeyValue);
                session.Delete(extraKeyValue);
            }

            // Values are deleted before the key itself, so no stored value is left pointing at a
            // deleted key.
            RemoveExtraKey(ek, session);

            Save();

            return true;
        }

        #endregion
    }
}
