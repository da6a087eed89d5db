/*
 * Wraps one NHibernate session and runs the offline application's lookups of templates,
 * organizations, reports, notifications and additional field values against it.
 * Database.CreateContext builds it over a session in FlushMode.Never, so writes reach the database
 * only through SaveChanges; Database.CreateSessionContext also binds that session as the factory's
 * current session, which Dispose unbinds and closes. Report matching joins plain criteria with one
 * EXISTS subquery per extra key of the report's template. Forms looked up by template code are
 * cached per context, under a lock, until FlushActualTemplateCache removes them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NHibernate;
using NHibernate.Criterion;
using System.Globalization;
using NHibernate.Type;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Model;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Data
{
    public class OfflineDbSessionContext : IDisposable
    {
        /// <summary>
        /// Maps a template code to the Form found for it; a code with no match is stored as null,
        /// so later calls return null without querying until that entry is flushed.
        /// </summary>
        private readonly Dictionary<long, Form> _actualTemplateCache = new Dictionary<long, Form>();
        private readonly Object _actualTemplateCacheLock = new Object();
        /// <summary>
        /// A null session is rejected here, so every other member uses Session without a check.
        /// </summary>
        public OfflineDbSessionContext(ISession session)
        {
            if (session == null) { throw new ArgumentNullException("session"); }
            this.Session = session;
        }
        #region Public members

        /// <summary>
        /// Current session.
        /// </summary>
        public ISession Session { get; private set; }
        /// <summary>
        /// Creates new transaction and returns it.
        /// </summary>
        /// <param name="isolation">Isolation level. By default level of transaction isolation is READ COMMITTED, which helps avoiding reading of unsaved data.</param>
        public ITransaction BeginTransaction(System.Data.IsolationLevel isolation = System.Data.IsolationLevel.ReadCommitted)
        {
            return this.Session.BeginTransaction(isolation);
        }
        /// <summary>
        /// Flush all changes to the database.
        /// </summary>
        public void SaveChanges()
        {
            // With FlushMode.Never on sessions from Database.CreateContext, this explicit flush is
            // what writes pending saves and deletes; committing a transaction alone does not.
            this.Session.Flush();
        }

        public T GetById<T>(int id)
        {
            // Load may hand back an uninitialized proxy without querying, so a missing row shows
            // up only when the proxy is first used.
            return this.Session.Load<T>(id);
        }

        public IList<T> GetAll<T>() where T : class
        {
            return this.Session.CreateCriteria<T>().List<T>();
        }

        public void Delete<T>(T val) where T : DocumentObjectBase
        {
            // OnDelete runs once the entity is scheduled for deletion; the row itself goes only at
            // the next flush.
            Session.Delete(val);
            val.OnDelete();
        }        

        public string[] GetValuesByOrganizationId(int orgId, int fieldId)
        {
            // Projects just the Value column of rows for this field and organization; no rows give
            // an empty array.
            var list = Session.CreateCriteria<AdditionalInfoFieldValue>()
                .Add(Restrictions.Eq("Field.Id", fieldId))
                .Add(Restrictions.Eq("Organization.Id", orgId))
                .SetProjection(NHibernate.Criterion.Projections.Property("Value"))
                .List<string>();

            var result = new string[list.Count];
            list.CopyTo(result, 0);
            return result;
        }
        
        public void FlushActualTemplateCache(long? templateCode)
        {
            // A code removes one cache entry; null clears the whole cache.
            if (templateCode.HasValue)
            {
                lock (_actualTemplateCacheLock)
                {
                    _actualTemplateCache.Remove(templateCode.Value);
                }
            }
            else
            {
                lock (_actualTemplateCacheLock)
                {
                    _actualTemplateCache.Clear();
                }
            }
        }

        public Form GetActualTemplate(long templateCode)
        {
            // The lock covers only the lookup and the store, not the query, so two threads missing
            // the same code may both query and the later store wins.
            lock (_actualTemplateCacheLock)
            {
                if (_actualTemplateCache.ContainsKey(templateCode))
                {
                    return _actualTemplateCache[templateCode];
                }
            }
            // Joins through the ActualTemplate alias to find forms whose current template has this
            // code; when several match, the first listed is used.
            var forms = Session.CreateCriteria(typeof(Form))
                .CreateAlias("ActualTemplate", "tmpl")
                .Add(Restrictions.Eq("tmpl.Code", templateCode))
                .List<Form>();
            lock (_actualTemplateCacheLock)
            {
                _actualTemplateCache[templateCode] = (forms.Count == 0) ? null : forms[0];
            }


            if (forms.Count == 0) return null;
            return forms[0];
        }


        public Template GetByTemplateId(Reports.Templates.WsrtTemplateId templateId)
        {
            // A positive Id wins; otherwise the template is found by code plus version date.
            if (templateId.Id > 0)
                return GetById<Template>(templateId.Id);
            else
                return GetByTemplateCodeAndVersion(templateId.Code, templateId.Version);
        }

        public Template GetByTemplateCodeAndVersion(long code, string version)
        {
            // ParseExact throws FormatException when version does not follow
            // Template.VersionDtFormat; the parsed date must equal VersionDt exactly.
            DateTime versionDt = DateTime.ParseExact(version, Template.VersionDtFormat, CultureInfo.InvariantCulture);
            var templates = Session.CreateCriteria(typeof (Template))
                .Add(Restrictions.Eq("Code", code))
                .Add(Restrictions.Eq("VersionDt", versionDt))
                .List<Template>();

            if (templates == null || templates.Count == 0)
                return null;

            return templates[0];
        }

        public Template GetTemplate(Reports.Templates.WsrtTemplate wsrt)
        {
            var wsrtId = new Reports.Templates.WsrtTemplateId(wsrt);
            // Session.Get is used instead of GetById so that a missing row gives null rather than
            // a proxy, letting the creation below run.
            var template = wsrtId.Id > 0
                ? Session.Get<Template>(wsrtId.Id)
                : GetByTemplateId(wsrtId);
            if (template != null)
                return template;

            // Nothing stored matches, so a new Template is built from the WsrtTemplate through
            // this context.
            return Template.CreateTemplate(wsrt, this);
        }

        public Template GetByTemplateCode(Reports.Templates.WsrtTemplateId templateId)
        {
            if (templateId.Id > 0)
                return GetById<Template>(templateId.Id);
            else
            {
                // Any version with the code can match and no order is set, so which one comes back
                // is up to the database.
                var templates = Session.CreateCriteria(typeof (Template))
                    .Add(Restrictions.Eq("Code", templateId.Code))
                    .List<Template>();

                if (templates == null || templates.Count == 0)
                    return null;

                return templates[0];
            }
        }

        public Organization GetByOkpo(string okpo)
        {
            // Gives null when no organization has the normalized code.
            return GetByOkpo(new[] { okpo }).FirstOrDefault();
        }

        public IList<Organization> GetByOkpo(params string[] okpos)
        {
            // Longer lists are grouped by index / 100 and each group is queried recursively, then
            // concatenated: 250 codes give groups of 100, 100 and 50, so three queries.
            if (okpos.Length > 100)
            {
                var result = from grp in okpos.Select((okpo, i) => new { okpo, i }).GroupBy(e => e.i / 100)
                             from e in GetByOkpo(grp.Select(e => e.okpo).ToArray())
                             select e;

                return result.ToArray();
            }

            // Each code passes through Organization.GetFullLengthOkpo before the IN restriction,
            // so input is compared in the form that method returns.
            okpos = okpos.Select(okpo => Organization.GetFullLengthOkpo(okpo)).ToArray();

            return Session.CreateCriteria(typeof (Organization))
                .Add(Restrictions.In("Okpo", okpos))
                .List<Organization>();
        }

        public IList<ReportDocument> GetAllReportsByTemplate(Template template)
        {
            return Session.CreateCriteria<ReportDocument>()
                .Add(Restrictions.Eq("Template", template))
                .List<ReportDocument>();
        }

        public ReportDocument GetExistedReport(ReportDocument report, bool throwErrorIfMultipleReports = false)
        {
            return GetExistedReport(report, Session, throwErrorIfMultipleReports);
        }
        
        public static ReportDocument GetExistedReport(ReportDocument report, ISession session, bool throwErrorIfMultipleReports = false)
        {
            // Candidates share the report's template, organization, period type, number and year
            // but differ in Id, so the report itself never matches.
            var queryRep = session.CreateCriteria(typeof(ReportDocument), "rep")

                .Add(Restrictions.Eq("rep.Template", report.Template))
                .Add(Restrictions.Eq("rep.Organization", report.Organization))
                .Add(Restrictions.Eq("rep.PeriodNumber", report.PeriodNumber))
                .Add(Restrictions.Eq("rep.PeriodType", report.PeriodType))
                .Add(Restrictions.Not(Restrictions.Eq("rep.Id", report.Id)))
                .Add(Restrictions.Eq("rep.PeriodYear", report.PeriodYear));
            // Each extra key adds an EXISTS subquery needing a value row for that key, equal to
            // report[ek] and linked to the candidate, so every extra value must agree.
            foreach (var ek in report.Template.ExtraKeys)
            {

                var subQuery =
                   NHibernate.Criterion.DetachedCriteria.For(typeof(ExtraKeyValue), "ekv")
                   .SetProjection(NHibernate.Criterion.Projections.Property("ekv.Id"))
                   .Add(NHibernate.Criterion.Restrictions.Eq("ekv.ExtraKey", ek))
                   .Add(NHibernate.Criterion.Restrictions.Eq("ekv.Value", report[ek]))
                   .Add(NHibernate.Criterion.Restrictions.EqProperty("ekv.Report.Id", "rep.Id"));
                queryRep = queryRep.Add(NHibernate.Criterion.Subqueries.Exists(subQuery));
            }

            var repList = queryRep.List<ReportDocument>();
            // With the flag set, more than one match throws; otherwise the first listed match
            // comes back, or null when none.
            if (throwErrorIfMultipleReports && repList.Count > 1)
            {
                throw new Exception("Найдено более одного отчета с заданными параметрами");
            }

            if (repList.Count == 0) return null;
            return repList[0];
        }

        public ReportDocument GetReportByPeriodDifference(ReportDocument report, int diff)
        {
            return GetReportByPeriodDifference(report, diff, Session);
        }

        /// <summary>
        /// Возвращает отчет, независимый от заданного параметрами diff на число периодов.
        /// 
        /// Должен возвращать null в случае, если:
        ///  1. Форма пересматривалась
        ///  3. В прошлом периоде экстра-значения другие
        /// </summary>
        public static ReportDocument GetReportByPeriodDifference(ReportDocument report, int diff, ISession session)
        {
            // A difference of zero returns the given report itself without querying.
            if (diff == 0)
                return report;
            // The period type's integer value serves as the count of periods in a year. With 4,
            // period 1 and diff -1: -1 % 4 = -1, target 0, realPn 0 becomes 4, year + (-1 / 4)
            // keeps the year, and target ≤ 0 takes one off, giving period 4 of the previous year.
            // Period 3 and diff 6: target 5, realPn 1, year + 1 + 1.
            int periodQuant = (int)report.PeriodType;
            int targetPeriodNumber = report.PeriodNumber + diff % periodQuant;
            int realPn = targetPeriodNumber % periodQuant;
            if (realPn <= 0)
                realPn = periodQuant + realPn;

            int realYear = report.PeriodYear + diff / periodQuant;
            if (targetPeriodNumber > periodQuant)
                realYear++;
            else if (targetPeriodNumber <= 0)
                realYear--;

            // Matches on template code, not the template row, so reports made with other versions
            // of the same form are candidates; extra values are checked as in GetExistedReport.
            var queryRep = session.CreateCriteria(typeof(ReportDocument), "rep")
                .CreateAlias("Template", "tpl", NHibernate.SqlCommand.JoinType.InnerJoin)
                .Add(Restrictions.Eq("tpl.Code", report.Template.Code))
                .Add(Restrictions.Eq("rep.Organization", report.Organization))
                .Add(Restrictions.Eq("rep.PeriodType", report.PeriodType))
                .Add(Restrictions.Not(Restrictions.Eq("rep.Id", report.Id)))
                .Add(Restrictions.Eq("rep.PeriodNumber", realPn))
                .Add(Restrictions.Eq("rep.PeriodYear", realYear))
                ;
            foreach (var ek in report.Template.ExtraKeys)
            {

                var subQuery =
                   NHibernate.Criterion.DetachedCriteria.For(typeof(ExtraKeyValue), "ekv")
                   .SetProjection(NHibernate.Criterion.Projections.Property("ekv.Id"))
                   .Add(NHibernate.Criterion.Restrictions.Eq("ekv.ExtraKey", ek))
                   .Add(NHibernate.Criterion.Restrictions.Eq("ekv.Value", report[ek]))
                   .Add(NHibernate.Criterion.Restrictions.EqProperty("ekv.Report.Id", "rep.Id"));
                queryRep = queryRep.Add(NHibernate.Criterion.Subqueries.Exists(subQuery));
            }
            // Newest UpdateDateTime first, since false means descending.
            queryRep.AddOrder(new NHibernate.Criterion.Order("rep.UpdateDateTime", false));
            var results = queryRep.List<ReportDocument>();
            var result = results.Count == 0 ? null : results[0];
            // When the newest match was made with a template whose body hash differs from the
            // report's, the result is null, so a form with a changed body yields no earlier
            // report.
            var templateHash = report.Template.WsrBody.GetTemplateHash();
            if (result != null && result.Template.WsrBody.GetTemplateHash() != templateHash)
                return null;

            if (results.Count > 1)
            {
                foreach (var r in results)
                {
                    if (r.Template.WsrBody.GetTemplateHash() == templateHash)
                    {
                        result = r;
                        break;
                    }
                }

            }

            return result;
        }

        public ReportNotification GetNotificationBySsoId(Guid id)
        {
            var result = Session.CreateCriteria<ReportNotification>()
                .Add(Restrictions.Eq("SsoId", id))
                .List<ReportNotification>();

            if (result == null || result.Count == 0)
                return null;

            return result[0];
        }

        /// <summary>
        /// True when at least one notification has exactly this date and report and passes the
        /// Guid.Empty SsoId filter.
        /// </summary>
        public bool GetNotificationByReportAndDate(ReportDocument report, DateTime time)
        {
            var result = Session.CreateCriteria<ReportNotification>()
                .Add(Restrictions.Eq("NotificationDate", time))
                .Add(Restrictions.Eq("Report", report))
                .Add(Restrictions.Eq("SsoId", Guid.Empty))
                .List<ReportNotification>();
            
            return result != null && result.Count > 0;
        }


        #endregion

        #region IDisposable

        /// <summary>
        /// What gets closed is the session bound to this factory's current-session context, which
        /// is this context's own session when it came from Database.CreateSessionContext; if
        /// nothing is bound, nothing is closed.
        /// </summary>
        public void Dispose()
        {
            // Убираем из калтекста текущую сессию
            var currentSession = NHibernate.Context.CurrentSessionContext.Unbind(this.Session.SessionFactory);
            if (currentSession == null) return;

            // Закрываем сессию и освобождаем ресурсы
            if (currentSession.IsOpen)
                currentSession.Close();
            currentSession.Dispose();
        }
        #endregion
    }
}
