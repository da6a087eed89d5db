using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Data;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;
using Draveno.Cyrovel.Velbevo.Reports;
using Draveno.Cyrovel.Velbevo.Reports.Templates;
using NHibernate;
using NHibernate.Criterion;
using OfflineApplication.Business.Misc;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business
{
    /// <summary>
    /// A form template stored in the database. The parsed body is cached and also kept packed in a
    /// separate TemplateBody row.
    /// </summary>
    public class Template : TemplateBase
    {
        public const string PropertyNameCode = "Code";

        private static readonly DictionaryLoader DictionaryLoader = new DictionaryLoader();

        /// <summary>
        /// Форма к которой относится шаблон
        /// </summary>
        public Form Form { get; set; }

        private bool? _notEmpty;
        /// <summary>
        /// Read lazily from the body settings on first access. After that the cached value wins
        /// until it is set again.
        /// </summary>
        public bool NotEmpty
        {
            get 
            {
                if (_notEmpty != null)
                {
                    return _notEmpty.Value;
                }
                _notEmpty = WsrBody.Settings.NotEmpty;
                return _notEmpty.Value;
            }
            set
            {
                _notEmpty = value;
            }
        }

        /// <summary>
        /// Тело шаблонв в xml формате, в гипер-запросах всегда получаем null
        /// </summary>
        public virtual TemplateBody TemplateBody { get; private set; }

        /// <summary>
        /// Дата создания шаблона
        /// </summary>
        public DateTime? CreationDateTime { get; private set; }

        private WsrtTemplate _body;
        /// <summary>
        /// Отчеты по шаблону
        /// </summary>
        public ISet<ReportDocument> Reports { get; set; }

        /// <summary>
        /// Тело шаблонв в xml формате, в гипер-запросах всегда null
        /// </summary>
        public WsrtTemplate WsrBody 
        { 
            // Parsed on first access through the template storage. Any load error is thrown to the
            // caller.
            get 
            {
                if (_body == null)
                {
                    _body = WsrtTemplateStorage.GetTemplate(this);
                }

                return _body;
            }
            // Every assignment rebuilds the packed TemplateBody and refreshes the storage cache.
            // The cache entry is keyed by Id and UpdateDateTime, with DateTime.MinValue when no
            // update time is set.
            private set
            {
                _body = value;
                TemplateBody = new TemplateBody()
                {
                    Id= this.Id,
                    Body = _body == null ? null : DictionaryLoader.PackZip(_body.GetXmlBytes())
                };

                WsrtTemplateStorage.UpdateTemplateCache(Id, UpdateDateTime.HasValue ? UpdateDateTime.Value : DateTime.MinValue, _body);
            }
        }

        /// <summary>
        /// Признак корректности шаблона
        /// </summary>
        public bool IsBodyValid
        {
            get
            {
                // TemplateError is cleared first, so after a successful check it is always an
                // empty string.
                try
                {
                    TemplateError = string.Empty;
                    if (_body == null)
                    {
                        // The result is not stored in _body. The call is made only to see whether
                        // loading throws.
                        WsrtTemplateStorage.GetTemplate(this);
                    }
                    return true;
                }
                catch (Exception exc)
                {
                    TemplateError = exc.Message;
                    return false;
                }
            }
        }

        /// <summary>
        /// Ошибка при загрузке шаблона, если загрузка произошла корректно то пустая строка
        /// </summary>
        public string TemplateError { get; private set; }

        /// <summary>
        /// Ид формы
        /// </summary>
        public int FormId
        {
            get
            {
                return Form == null ? 0 : Form.Id;
            }
        }

        public int Idf { get; private set; }

        public DateTime? UpdateDateTime { get; set; }

        public override string ActualVersion 
        { 
            get
            {
                return Form == null || Form.ActualTemplate == null ? string.Empty : Form.ActualTemplate.Version;
            }
        }

        /// <summary>
        /// Доп. ключи шаблона
        /// </summary>
        /// <remarks>
        /// Собщности новых шаблонов наследуют от этой коллекции
        /// </remarks>
        public ISet<ExtraKey> ExtraKeys { get; private set; }

        public override string ToString()
        {
            return string.Format("<{0}>",Name);
        }

        /// <summary>
        /// Получить имя шаблона
        /// </summary>
        public string GetName()
        {
            return Name;
        }

        public string ExtraKeysToString()
        {
            StringBuilder result = new StringBuilder();
            foreach (var field in ExtraKeys)
            {
                result.AppendFormat("{0} - {1}", field.TitledFieldKey, field.TitledFieldCaption);
                result.Append(Environment.NewLine);
            }
            return result.ToString();
        }

			/// <summary>
			/// Saves the template, its extra keys and its body, then raises Changed.
			/// </summary>
			public override void Save(ISession session)
			{
				session.SaveOrUpdate(this);
				foreach (ExtraKey extraKey in ExtraKeys)
				{
					session.SaveOrUpdate(extraKey);
				}

				// session.Save для шаблона не вставляет/не обновляет тело шаблона, это приходится делать вручную
				TemplateBody.Id = Id;
				// Merge rather than Save, because the body row shares the template Id and may
				// already exist.
				session.Merge(TemplateBody);

				WsrBody.Id = Id;
				InvokeChanged(new DocumentObjectChangedEventArgs());
			}

        /// <summary>
        /// Создание новой формы (шаблона) в системе
        /// </summary>
        /// <returns>Существует ли более поздняя версия формы в системе</returns>
        public bool SetActualAndSave(ISession session)
        {
            // A new form must get its Id before the template is linked to it and saved.
            if (Form.Id == 0)
            {
                Form.Save(session);
            }

            bool prev = Form.SetActualTemplate(this);

            // The creation time is reset even when an existing template is saved again.
            CreationDateTime = DateTime.Now;
            Save(session);

            Form.Save(session);
            return prev;
        }

        /// <summary>
        /// Удалить шаблон из формы
        /// </summary>
        /// <remarks>
        /// Требует сохранения в БД
        /// </remarks>
        public void Remove()
        {
            Form frm = Form;
            frm.Templates.Remove(this);
            if (frm.ActualTemplate == this)
            {
                //Найти самый актульный шаблон
                Template actual = null;
                // The remaining template with the highest version becomes the form's actual one.
                // If no templates remain, ActualTemplate becomes null.
                foreach (Template template in frm.Templates)
                {
                    if (actual == null)
                    {
                        actual = template;
                    }
                    else if (WsrtTemplate.CheckIfCurrentVersionGreater(actual.Version, template.Version) == -1)
                    {
                        actual = template;
                    }
                }
                frm.ActualTemplate = actual;
            }
        }

        /// <summary>
        /// Создать шаблон из xml-пакета
        /// </summary>
        /// <param name="template">Объект пакета</param>
        /// <param name="context">Контекст БД</param>
        /// <returns>Сущность для БД</returns>
        public static Template CreateTemplate(WsrtTemplate template, OfflineDbSessionContext context)
        {
            // Templates with a code that has no matching form get a new, unsaved form.
            Form frm = context.GetActualTemplate(template.Code) ?? new Form();
            return new Template(template, frm);
        }

        /// <summary>
        /// Создать шаблон из xml-пакета и привязать его к форме
        /// </summary>
        /// <param name="template">объект пакета</param>
        /// <param name="form">Форма</param>
        public Template(WsrtTemplate template, Form form)
            : this()
        {
            // WsrBody is assigned first because InitializeFormAndSelf reads the code, version and
            // other fields from _body.
            WsrBody = template;
            NotEmpty = template.Settings.NotEmpty;
            CreationDateTime = DateTime.Now;
            InitializeFormAndSelf(form);
            // Extra keys are copied from the form's current actual template, so a new version
            // keeps the old key layout. The copies point at this template.
            if (Form.ActualTemplate != null)
            {
                foreach (var extraKey in Form.ActualTemplate.ExtraKeys)
                {
                    ExtraKeys.Add(new ExtraKey() { TitledFieldKey = extraKey.TitledFieldKey, TitledFieldCaption = extraKey.TitledFieldCaption, OrderIndex = extraKey.OrderIndex, Template = this });
                }
            }
        }

        /// <summary>
        /// Конструктор для hibernate
        /// </summary>
        public Template()
        {
            Reports = new HashSet<ReportDocument>();
        }

        /// <summary>
        /// Присвоить значения атрибутов сужности из Пакета
        /// </summary>
        /// <remarks>
        /// Устанавливает связь между формой и шаблоном
        /// </remarks>
        /// <param name="form">Форма</param>
        private void InitializeFormAndSelf(Form form)
        {
            // Throws FormatException when the body version does not match VersionDtFormat.
            VersionDt = DateTime.ParseExact(_body.Version, VersionDtFormat, CultureInfo.InvariantCulture);
            Code = _body.Code;
            Name = _body.Name;
            Idf = _body.Idf;
            // OKUD is padded with zeros to seven digits, for example 123 becomes "0000123".
            Okud = string.Format("{0:0000000}", _body.Okud);
            Shifr = _body.Shifr;
            // Period types the enum does not define are ignored and the previous value is kept.
            if (Enum.IsDefined(typeof(WsrtPeriodType), _body.PeriodType))
            {
                PeriodType = _body.PeriodType;
            }
            Form = form;

            // The extra key set is replaced here, so keys must be added after this call.
            ExtraKeys = new HashSet<ExtraKey>();
        }

        /// <summary>
        /// Обновить шаблон на основе пакета
        /// </summary>
        /// <param name="template">Пакет шаблона</param>
        /// <param name="session">Сессия</param>
        public void UpdateTemplate(WsrtTemplate template, ISession session)
        {
            UpdateTemplate(template);

            CreationDateTime = DateTime.Now;
            Save(session);
        }

        /// <summary>
        /// Code, Idf, version and period type are not changed. Only the body and the display fields
        /// are updated.
        /// </summary>
        public void UpdateTemplate(WsrtTemplate template)
        {
            WsrBody = template;
            Name = template.Name;
            Shifr = template.Shifr;
            Okud = template.Okud.ToString("0000000");
            NotEmpty = template.Settings.NotEmpty;
        }

        /// <summary>
        /// Получить ExtraKey по имени поля
        /// </summary>
        public ExtraKey GetExtraKey(string keyField)
        {
            // Returns null when no key matches. Callers below pass that null on, and
            // RemoveExtraKey then throws ArgumentNullException.
            if (keyField == null)
            {
                throw new ArgumentNullException("keyField");
            }

            foreach (var extraKey in ExtraKeys)
            {
                if (extraKey.TitledFieldKey == keyField)
                {
                    return extraKey;
                }
            }

            return null;
        }

        /// <summary>
        /// Удаление поля из метаязыка
        /// </summary>
        public void RemoveExtraKey(ExtraKey extraKey, ISession session)
        {
            // The key is removed from the set and deleted in the session. It is flushed only when
            // the session is flushed.
            if (extraKey == null)
            {
                throw new ArgumentNullException("extraKey");
            }

            ExtraKeys.Remove(extraKey);
            session.Delete(extraKey);
        }

        /// <summary>
        /// Добавление доп. ключа в шаблон
        /// </summary>
        public void AddExtraField(string titleFieldKey, string titleFieldValue, int orderIndex)
        {
            ExtraKeys.Add( new ExtraKey()
            {
                TitledFieldKey = titleFieldKey,
                TitledFieldCaption = titleFieldValue,
                Template = this,
                OrderIndex = orderIndex
            });
        }

        /// <summary>
        /// Попытаться удалить доп. ключ для шаблона. Если по шаблону есть хоть 1 отчет, удаление не произведется.
        /// </summary>
        /// <param name="titleFieldKey">Ключ доп. поля</param>
        /// <param name="session">Сессия</param>
        /// <returns>True - удаление произошло успешно, False - по шаблону есть отчеты</returns>
        public bool TryRemoveTemplateExtraKey(string titleFieldKey, ISession session)
        {
            ExtraKey extraKey = GetExtraKey(titleFieldKey);
            // Any report for this template blocks deletion, even one that has no value for this
            // key.
            if (this.Reports.Count > 0)
            {
                return false;
            }
            RemoveExtraKey(extraKey, session);
            return true;
        }

        /// <summary>
        /// Попытаться скрыть отображаемый доп. ключ для шаблона, а так же удалить значения доп. ключа для всех отчетов. Если без этого ключа отчеты станут неразличимы, удаление не произведется.
        /// </summary>
        /// <param name="titleFieldKey">Ключ доп. поля</param>
        /// <param name="session">Сессия</param>
        /// <returns>True - скрытие доп. поля произошло успешно, False - без доп. ключа отчеты совпадают</returns>
        public bool TryDisableTemplateExtraKey(string titleFieldKey, ISession session)
        {
            // Reports are grouped by template, organization, period and the values of every other
            // extra key. A group with more than one report means those reports would become
            // identical without this key.
            ExtraKey extraKey = this.GetExtraKey(titleFieldKey);

            StringBuilder query = new StringBuilder("SELECT count(rep.REPORTID), rep.TEMPLATEID, rep.ORGANIZATIONID, rep.PERIODNUMBER, rep.PERIODTYPE, rep.PERIODYEAR");
            Dictionary<int, int> unions = new Dictionary<int, int>();

            int counter = 0;
            foreach (ExtraKey ek in this.ExtraKeys)
            {
                // The key being disabled is left out of the grouping. For example, with keys A, B
                // and C and B disabled, only A and C get join aliases ekv0 and ekv1.
                if (extraKey.TitledFieldKey != ek.TitledFieldKey)
                {
                    unions.Add(counter, ek.Id);
                    query.Append(string.Format(", ekv{0}.\"VALUE\"", counter));
                    counter++;
                }
            }
            query.Append(" FROM REPORTS rep");

            // LEFT JOIN keeps reports that have no value for a key. They group under a null value.
            foreach (KeyValuePair<int, int> union in unions)
            {
                query.Append(string.Format(" LEFT JOIN EXTRAKEYVALUES ekv{0} on rep.REPORTID = ekv{0}.REPORTID and ekv{0}.EXTRAKEYID={1}", union.Key, union.Value));
            }

            query.Append(string.Format(" WHERE rep.TEMPLATEID = {0} GROUP BY rep.TEMPLATEID, rep.ORGANIZATIONID, rep.PERIODNUMBER, rep.PERIODTYPE, rep.PERIODYEAR", this.Id));

            // Every joined value column must also appear in GROUP BY, in the same order as in the
            // SELECT list.
            foreach (KeyValuePair<int, int> union in unions)
            {
                query.Append(string.Format(", ekv{0}.\"VALUE\"", union.Key));
            }
            query.Append(" HAVING count(rep.REPORTID) > 1");

            // Any duplicate group is enough to refuse, and nothing is deleted in that case.
            if (session.CreateSQLQuery(query.ToString()).List().Count > 0)
            {
                return false;
            }

            IList<ExtraKeyValue> extraKeyValues = session.CreateCriteria(typeof(ExtraKeyValue))
                .Add(Restrictions.Eq("ExtraKey", extraKey))
                .List<ExtraKeyValue>();

            // Each value is also removed from its report's collection, so the in-memory report no
            // longer holds the deleted object.
            foreach (var extraKeyValue in extraKeyValues)
            {
                extraKeyValue.Report.ExtraKeyValues.Remove(extraKeyValue);
                session.Delete(extraKeyValue);
            }

            this.RemoveExtraKey(extraKey, session);

            return true;
        }

        /// <summary>
        /// найти актуальный шаблон данной формы
        /// </summary>
        /// <param name="template">шаблон</param>
        /// <returns>актуальный шаблон</returns>
        public static Template FindActualTemplate(Template template)
        {
            Template actualTemplate = null;
            foreach (Template templateIter in template.Form.Templates)
            {
                if (templateIter != template && !templateIter.IsArchive)
                {
                    if (actualTemplate == null)
                    {
                        actualTemplate = templateIter;
                    }
                    // On the first match both sides are the same template, so this check does not
                    // replace it.
                    if (WsrtTemplate.CheckIfCurrentVersionGreater(templateIter.Version, actualTemplate.Version) == 1)
                    {
                        actualTemplate = templateIter;
                    }
                }
            }
            return actualTemplate;
        }
    }
}
