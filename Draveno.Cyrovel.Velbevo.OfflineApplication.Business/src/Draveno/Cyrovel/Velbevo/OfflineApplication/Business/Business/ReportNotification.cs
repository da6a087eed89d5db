using System;
using System_Data = System.Data;
using OfflineApplication.Business.Misc;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business
{
    /// <summary>
    /// Сведения о прохождении отчета на сервере, придут с откликами из ССТУ
    /// </summary>
    public class ReportNotification : Model.DocumentObjectBase
    {
        /// <summary>
        /// Тип сообщения
        /// </summary>
        public ReportNotificationType Type { get; set; }
        /// <summary>
        /// Текст сообщения файла, если указан
        /// </summary>
        public virtual string TextBody { get; set; }
        /// <summary>
        /// Момент получения уведомления на онлайн сервере
        /// </summary>
        public virtual DateTime LoadDate { get; set; }
        /// <summary>
        /// Дата создания уведомления на стороне сервера
        /// </summary>
        public virtual DateTime NotificationDate { get; set; }

        /// <summary>
        /// Соответствующий уведомлению отчет, если уведомление не общее
        /// </summary>
        public ReportDocument Report { get; set; }
        /// <summary>
        /// Состояние, в которое перейдет отчет после получения клиентом
        /// </summary>
        public ReportState TargetState { get; set; }
        /// <summary>
        /// Сетевой идентификатор отчета
        /// </summary>
        public Guid SsoId { get; set; }
        /// <summary>
        /// Соответствующий файл (например, реестра).
        /// </summary>
        public virtual byte[] Body { get; set; }

        /// <summary>
        /// Идентификатор отчета, если он указан
        /// </summary>
        public int ReportId { get { return Report != null ? Report.Id : 0; } }
        /// <summary>
        /// Идентификатор организации отчета, если отчет указан
        /// </summary>
        public int OrganizationId { get { return Report != null ? Report.OrganizationId : 0; } }

        /// <summary>
        /// Название состояния, в которое перейдет отчет.
        /// </summary>
        public string StatusText
        {
            get
            {
                // The name is derived from the target state, so it changes with it.
                return ReportStateFormatter.GetReportStateName(TargetState);
            }
        }

        public override string ToString()
        {
            return string.Format("<{0}: {1}>", Type, TextBody);
        }

        /// <summary>
        /// Type, dates and server id are left at their defaults and must be set by the caller.
        /// </summary>
        public ReportNotification(ReportDocument report, ReportState targetState, string bodyText)
        {
            Report = report;
            TargetState = targetState;
            TextBody = bodyText;
        }

        public ReportNotification()
        {

        }
    }
}
