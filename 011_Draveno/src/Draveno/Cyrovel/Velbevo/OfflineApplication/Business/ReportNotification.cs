/*
 * A persisted notification about a report's errors or state changes. It holds the target state,
 * text, dates, an SsoId and a byte body. Static helpers query it through Database.Instance and
 * NHibernate criteria. The display properties derive report id and status text from the linked
 * report and state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Data;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;
using NHibernate.Criterion;
using OfflineApplication.Business.Misc;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business
{
    /// <summary>
    /// Класс уведомления об ошибках в и изменении статусов отчета
    /// </summary>
    public class ReportNotification : DocumentObjectBase
    {
        public int NotificationId { get; protected set; }
        public ReportNotificationType Type { get; set; }
        public virtual string TextBody { get; set; }
        public virtual DateTime LoadDate { get; set; }

        public virtual DateTime NotificationDate { get; set; }

        public ReportDocument Report { get; set; }

        public ReportState TargetState { get; set; }

        public Guid SsoId { get; set; }

        public virtual byte[] Body { get; set; }

        /// <summary>
        /// Each read runs a new query through Database.Instance; nothing is cached on this class.
        /// </summary>
        public static IList<ReportNotification> All
        {
            get { return Database.Instance.GetAll<ReportNotification>(); }
        }

        public static ReportNotification GetById(int id)
        {
            return Database.Instance.Load<ReportNotification>(id);
        }

        /// <summary>
        /// The property name is passed as a string, so renaming SsoId breaks this query only at run
        /// time. When several rows match, the first one in the list returned is used.
        /// </summary>
        public static ReportNotification GetBySsoId(Guid id)
        {
            var collection = Database.Instance.Session.CreateCriteria<ReportNotification>()
                .Add(Restrictions.Eq("SsoId", id))
                .List<ReportNotification>();

            if (collection == null || collection.Count == 0)
                return null;

            return collection[0];
        }

        /// <summary>
        /// This is an existence check rather than a fetch. It is true only if at least one row
        /// matches the exact NotificationDate, the same Report and the given SsoId restriction.
        /// </summary>
        public static bool GetByReportAndDate(ReportDocument report, DateTime time)
        {
            var collection = Database.Instance.Session.CreateCriteria<ReportNotification>()
                .Add(Restrictions.Eq("NotificationDate", time))
                .Add(Restrictions.Eq("Report", report))
                .Add(Restrictions.Eq("SsoId", Guid.Empty))
                .List<ReportNotification>();
            return collection != null && collection.Count > 0;
        }

        #region Свойства для отображения

        public int ReportId
        {
            // Returns 0 instead of throwing when no report is attached.
            get { return Report != null ? Report.ReportId : 0; }
        }

        public int OrganizationId
        {
            get { return Report.OrganizationId; }
        }


        public string StatusText
        {
            get { return ReportStateFormatter.GetReportStateName(TargetState); }
        }

        /// <summary>
        /// For example, with Type X and text "abc", the result is "&lt;X: abc&gt;".
        /// </summary>
        public override string ToString()
        {
            return string.Format("<{0}: {1}>", Type, TextBody);
        }

        #endregion


        public ReportNotification(ReportDocument report, ReportState targetState, string bodyText)
        {
            Report = report;
            TargetState = targetState;
            TextBody = bodyText;
        }

        /// <summary>
        /// This constructor lets NHibernate create instances when it materializes rows for All,
        /// GetById and the criteria queries.
        /// </summary>
        public ReportNotification()
        {
        }
    }
}
