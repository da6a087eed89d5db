/*
 * Builds identification records for the selected reports and hands them to the
 * LoadNotificationsFromInternet action, which is looked up in ActionsManager. Reports with an
 * invalid template body are skipped silently. Drafts and reports in SendingToGetNotification are
 * skipped too, and a message is shown for each group after the records are collected. Each
 * remaining report becomes a ReportIdentification with its offline id, online id, Okpo, template
 * code and version, period and title pairs.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Draveno.Cyrovel.Velbevo.OfflineApplication.IntegrationClient;
using Draveno.Cyrovel.Velbevo.OfflineApplication.IntegrationClient.OnlineIntegrationService;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions.FileActions;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions.ReportActions
{
    /// <summary>
    /// Действие "Загрузить уведомления для отчета(ов)".
    /// </summary>
    [Action(
        "LoadNotificationsFromInternetForReport",
        "Загрузить уведомления для отчета(ов)",
        "Загрузить уведомления для отчета(ов)",
        typeof(ReportDocument),
        true
        )]
    public class LoadNotificationsFromInternetForReport : ReportDocumentsMultiActionBase
    {
        /// <summary>
        /// Выполняет действие.
        /// </summary>
        public override void Do()
        {
            // The registered action is fetched by name and cast to its concrete type. It is the
            // one that does the download.
            LoadNotificationsFromInternet loadNotification = (LoadNotificationsFromInternet)ActionsManager.Instance["LoadNotificationsFromInternet"];

            //  Собираем список отчётов для загрузки уведомлений.
            List<ReportIdentification> reportsId = new List<ReportIdentification>();

            bool hasDraft = false;
            bool hasUploaded = false;
            foreach (ReportDocument reportDocument in SelectedReports)
            {
                // Reports skipped here set no flag, so no message ever mentions them.
                if (!reportDocument.Template.IsBodyValid)
                    continue;

                // Drafts only set the flag, and the message about them is shown after the loop.
                if (reportDocument.TargetState == ReportState.Editing)
                {
                    hasDraft = true;
                    continue;
                }
                // The same pattern applies to reports in SendingToGetNotification.
                if (reportDocument.TargetState == ReportState.SendingToGetNotification)
                {
                    hasUploaded = true;
                    continue;
                }

                ReportIdentification reportIdentification = new ReportIdentification() { 
                    OfflineId = reportDocument.Id,
                };

                // Идентификатор отчёта на сервере ТОГС (пустой, если он ещё не известен).
                reportIdentification.OnlineId = (reportDocument.SsoId ?? System.Guid.Empty).ToString();  
  
                reportIdentification.Okpo = reportDocument.Organization.Okpo;

                reportIdentification.TemplateCode = reportDocument.Template.Code.ToString();
                reportIdentification.TemplateVersion = reportDocument.Template.Version;

                reportIdentification.Year = reportDocument.PeriodYear;
                reportIdentification.Period = reportDocument.PeriodNumber;
                // The title dictionary is converted into the key-value array type the service
                // expects.
                List<ArrayOfKeyValueOfstringstringKeyValueOfstringstring> listStrings = new List<ArrayOfKeyValueOfstringstringKeyValueOfstringstring>();
                foreach (KeyValuePair<string, string> strings in reportDocument.GetTitle())
                {
                    listStrings.Add(new ArrayOfKeyValueOfstringstringKeyValueOfstringstring
                                        {Key = strings.Key, Value = strings.Value});
                }
                reportIdentification.ReportTitle = listStrings.ToArray();
                reportsId.Add(reportIdentification);
            }
            // When no records remain, only this message is shown. The draft and uploaded warnings
            // are skipped, and the download action is not called.
            if (reportsId.Count == 0)
            {
                MessageBox.Show("Невозможно загрузить уведомления ни по одному из выбранных отчетов.");
                return;
            }
            // These warnings do not stop the action. The download below still runs for the
            // collected records.
            if (hasUploaded)
            {
                MessageBox.Show("Среди выбранных отчетов имеются отчеты в состоянии 'Выгружен в xml'. Загрузка уведомлений по данным отчетам производится не будет.");
            }
            if (hasDraft)
            {
                MessageBox.Show("Среди выбранных отчетов имеются отчеты в состоянии 'Черновик'. Загрузка уведомлений по данным отчетам производится не будет.");
            }
            // Only the collected records are passed on, so the skipped reports are never
            // requested.
            loadNotification.Do(reportsId);
        }
    }
}
