/*
 * Base class for report actions that work on several selected documents. Its static
 * ValidateReports narrows a selection to the reports that may be signed, as the message texts
 * describe, and informs or asks the user about each doubtful report along the way. A report is
 * dropped if its template body is invalid, if it fails checks under Always validation, or if the
 * user answers No to a prompt. The reports that remain are returned in selection order.
 * SelectedReports returns the base SelectedDocuments list by default, and derived actions can
 * override it.
 */
using System.Collections.Generic;

using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions.MasterDetail;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Data;
using Draveno.Cyrovel.Velbevo.Reports.Templates;
using Draveno.Cyrovel.Velbevo.Reports.Validation.Reports;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions.ReportActions
{
    public abstract class ReportDocumentsMultiActionBase : MultiDocumentsActionBase<ReportDocument>
    {
        /// <summary>
        /// Virtual so that a derived action can supply a different list of reports; the default
        /// passes SelectedDocuments through unchanged.
        /// </summary>
        protected virtual IList<ReportDocument> SelectedReports
        {
            get
            {
                return SelectedDocuments;
            }
        }

        /// <summary>
        /// Builds and returns a new list and leaves the input sequence unchanged. Empty input gives
        /// an empty result and shows no dialogs. Because Status holds one value per report, each
        /// report triggers at most one message box.
        /// </summary>
        protected static List<ReportDocument> ValidateReports(IEnumerable<ReportDocument> selectedReports, OfflineDbSessionContext context)
        {
            var result = new List<ReportDocument>();

            foreach (var report in selectedReports)
            {
                // Checked before validation, so a report with a broken template is never
                // validated. The message shows the template's TemplateError.
                if (!report.Template.IsBodyValid)
                {
                    System.Windows.Forms.MessageBox.Show(
                        string.Format(
                            "Подписание отчёта {0} невозможно, так как шаблон содержит ошибку: {1}.",
                            report,
                            report.Template.TemplateError));
                    continue;
                }

                var validationResult = report.ValidateReport(context.Session, false);

                if (validationResult.Status == ReportValidationStatus.NotValid)
                {
                    // With Always template validation, a failed check cannot be overridden.
                    if (validationResult.TemplateValidation == WsrtValidation.Always)
                    {
                        System.Windows.Forms.MessageBox.Show(string.Format("Отчёт {0} не прошел проверку контролей, его подписание невозможно.", report));
                        continue;
                    }

                    // With Prompt template validation, the user may choose to sign despite failed
                    // checks; any other validation kind lets a failed report through with no
                    // prompt.
                    if (validationResult.TemplateValidation == WsrtValidation.Prompt)
                    {
                        if (System.Windows.Forms.MessageBox.Show(
                                string.Format(
                                    "Отчёт {0} не прошел проверку контролей. Продолжить его подписание?",
                                    report),
                                "Не выполнены обязательные контроли",
                                System.Windows.Forms.MessageBoxButtons.YesNo,
                                System.Windows.Forms.MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.No)
                        {
                            continue;
                        }
                    }
                }

                // Runs only for reports that passed without errors. A NotValid report accepted in
                // the branch above skips this test and is added directly. For example, a NotValid
                // report under Prompt with the answer Yes is added, while a ValidWithWarnings
                // report answered No is skipped.
                if (validationResult.Status == ReportValidationStatus.ValidWithWarnings)
                {
                    if (System.Windows.Forms.MessageBox.Show(
                            string.Format(
                                "У отчёта {0} не выполнены предупредительные контроли. Продолжить его подписание?",
                                report),
                                "Не выполнены предупредительные контроли",
                                System.Windows.Forms.MessageBoxButtons.YesNo,
                                System.Windows.Forms.MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.No)
                    {
                        continue;
                    }
                }

                // Reached by valid reports, by reports with warnings the user accepted, and by
                // NotValid reports that neither the Always rule nor a No answer stopped.
                result.Add(report);
            }

            return result;
        }

        /// <summary>
        /// Protected, so only derived actions can create instances.
        /// </summary>
        protected ReportDocumentsMultiActionBase()
        {
        }
    }
}
