/*
 * Exports the selected report documents to XML files in a folder the user picks, and moves each
 * exported report to the Unloaded state. Do runs on the calling thread: it blocks a second run,
 * asks for confirmation, asks for a folder, shows a progress form and starts a BackgroundWorker.
 * The worker's method validates each report, asks about reports with violations and, in Sos mode,
 * offers signing, and only after all prompts does it write the files. Progress, errors and the
 * final summary are raised through the Step, Error and Done events, and the completion handler
 * clears the running flag and refreshes the current view. Derived actions can change validation,
 * the exclusion of invalid reports, file naming and the caption through the virtual members.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions.MasterDetail;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Configuration;
using Draveno.Cyrovel.Velbevo.OfflineApplication.MessageBoxEx;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Properties;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Helpers;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Windows;
using Draveno.Cyrovel.Velbevo.Reports.Validation.Reports;

// ReSharper disable CheckNamespace

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions.ReportActions
// ReSharper restore CheckNamespace
{
    /// <summary>
    /// One instance keeps one BackgroundWorker and one running flag, so each instance runs a single
    /// export at a time.
    /// </summary>
    [Action("SaveReportDocumentToFile",
            "Сохранить отчёт(ы) в xml",
            "Сохранить отчёт в xml",
            typeof(ReportDocument),
            "Draveno.Cyrovel.Velbevo.OfflineApplication.Resources.Images.Toolbar.ReportToXml.png")]
    public class SaveReportDocumentToFile : ReportDocumentsMultiActionBase, IProgressAction
    {
        /// <summary>
        /// Reused across runs, which is why Do detaches its handlers before attaching them again.
        /// </summary>
        private readonly BackgroundWorker _worker = new BackgroundWorker();
        /// <summary>
        /// Set by Do before the worker starts, and read by the work method and by
        /// DestinationMessage.
        /// </summary>
        private string _unloadedFolder = string.Empty;

        /// <summary>
        /// The {0} placeholders in these prompts are filled by string.Format with the report object
        /// itself, so its ToString text is what the user sees.
        /// </summary>
        private const string SAVE_DRAFT_MESSAGE = "Внимание! В отчёте {0} найдены нарушения правил формально-логического контроля. Продолжить сохранение отчёта?";

        private const string EXCLUDED_DRAFT_MESSAGE = "Внимание! Отчёт {0} не может быть выгружен, так как в нём найдены нарушения правил формально-логического контроля. Продолжить выполнение операции?";

        private const string SIGN_MESSAGE = "Выгружаемый отчёт {0} прошел формально-логические контроли и может быть подписан. Подписать отчёт?";

        private const string OPERATION_PENDING_MESSAGE = "Операция уже выполняется. Дождитесь завершения предыдущей операции.";

        /// <summary>
        /// Used as the title of every prompt shown by this action.
        /// </summary>
        protected virtual string WindowsCaption => "Экспорт в XML";

        /// <summary>
        /// Проверка, может ли отчет быть экспортирован
        /// </summary>
        /// <param name="report">Отчет, выбранный для выгрузки</param>
        /// <returns>Результат проверки</returns>
        protected virtual bool IsValidReport(ReportDocument report)
        {
            // The default accepts every report. An override that returns false drops that report
            // from the export without a message, and an override that throws cancels the whole
            // run.
            return true;
        }

        /// <summary>
        /// Исключать невалидные черновики из выгрузки (по умолчанию - черновики включаются в выгрузку с запросом подтверждения)
        /// </summary>
        protected virtual bool ExcludeInvalidReport => false;

        /// <summary>
        /// Выгружать не сгенерированное системой имя файла, а фактическое имя импортированного файла
        /// </summary>
        protected virtual bool WithOriginalFilename
        {
            // Even when this is true, a report with a null or empty OriginalFileName falls back to
            // the generated name from XmlFileName.
            get { return false; }
        }

        /// <summary>
        /// Set in Do, and cleared on every early return in Do and in the completion handler.
        /// </summary>
        bool _isRunning = false;
        private ActionProgressForm _progressForm;

        /// <summary>
        /// Сообщение о выгрузке отчётов в определённый каталог
        /// </summary>
        public virtual string DestinationMessage
        {
            // Stays empty until the first run has chosen a folder.
            get { return string.Format("Отчёты выгружены в {0}", _unloadedFolder); }
        }

        public override void Do()
        {
            // A second Do on the same instance while the worker is busy only shows a warning.
            if (_isRunning)
            {
                MessageBox.Show(OPERATION_PENDING_MESSAGE, WindowsCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // Set before the checks below, so each early return that follows must clear it again.
            _isRunning = true;

            if (SelectedReports.Count == 0)
            {
                UserNotifications.ShowWarningMessage("Необходимо выбрать хотя бы один отчет", "Невозможно сохранить отчёт(ы)");
                _isRunning = false;
                return;
            }

            // The user confirms the state change once, before the folder is chosen.
            if (MessageBox.Show("Выбранные отчеты будут переведены в статус \"Выгружен в xml\". Продолжить?", WindowsCaption, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
            {
                _isRunning = false;
                return;
            }

            string unloadedDirectory;
            if (!TryGetSaveFolderPathForReports(out unloadedDirectory))
            {
                _isRunning = false;
                return;
            }

            // Guards against a successful dialog that still returns no path.
            if (string.IsNullOrEmpty(unloadedDirectory))
            {
                _isRunning = false;
                return;
            }

            _unloadedFolder = unloadedDirectory;

            // Removing the handlers before adding them keeps exactly one subscription of each,
            // even though the same worker is reused across runs.
            _worker.DoWork -= UnloadToXMLFiles;
            _worker.RunWorkerCompleted -= onWorkerRunWorkerCompleted;

            _worker.DoWork += UnloadToXMLFiles;
            _worker.RunWorkerCompleted += onWorkerRunWorkerCompleted;

            // The form is given this action, and the close option is turned on for it.
            _progressForm = new ActionProgressForm(this)
            {
                IsClosable = true,
                CaptionText = "Сохранение...",
                LabelText = "Сохранение отчетов в XML"
            };

            _progressForm.Show();

            // Do returns at once. The rest of the export runs in UnloadToXMLFiles, and the end of
            // the run is handled in onWorkerRunWorkerCompleted.
            _worker.RunWorkerAsync();
        }

        /// <summary>
        /// Определение каталога для выгрузки
        /// </summary>
        /// <param name="folderPath">Полный путь к каталогу выгрузки</param>
        /// <returns>Истина - каталог выгрузки выбран, иначе - ложь</returns>
        protected virtual bool TryGetSaveFolderPathForReports(out string folderPath)
        {
            // ApplicationSettingsBase.Upgrade copies settings from the previous application
            // version. The cleared flag is stored only by the Save call below, so if the user
            // cancels the dialog the upgrade runs again next time.
            if(Settings.Default.UpgradeRequired)
            {
                Settings.Default.Upgrade();
                Settings.Default.UpgradeRequired = false;
            }

            // Stays null when the user cancels the dialog.
            folderPath = null;

            using (var fbd = new FolderBrowserDialog())
            {
                // Opens the dialog at the last folder used, which is stored again after each
                // successful choice.
                fbd.SelectedPath = Settings.Default.Folder_Path;

                if (fbd.ShowDialog() != DialogResult.OK)
                {
                    return false;
                }

                Settings.Default.Folder_Path = fbd.SelectedPath;
                Settings.Default.Save();

                folderPath = fbd.SelectedPath;

                return true;
            }
        }

        /// <summary>
        /// Отработка завершения операции выгрузки
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void onWorkerRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Only the reference is dropped here. Any closing or updating of the form happens
            // through the events it receives.
            _progressForm = null;

            _isRunning = false;

            // Cancelled is true only when the work method set e.Cancel, either after a Cancel
            // answer or after an exception from IsValidReport. In that case the worker never
            // raises Done itself, so the message is raised here.
            if (e.Cancelled)
            {
                invokeDone(new ActionProgressDoneEventArgs() {Text = "Операция выгрузки прервана."});
            }
            // The view is refreshed on every outcome, because states may have changed before a
            // failure.
            Program.MainWindow.MasterDetail.CurrentView.RefreshCollectionView();
        }

        /// <summary>
        /// Подписание и выгрузка отчётов в XML
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UnloadToXMLFiles(object sender, DoWorkEventArgs e)
        {
            // Counters used to work out the progress fraction in the validation loop and in the
            // signing loop.
            double firstStep = 1;
            double secondStep = 1;
            
            // Apply to the violation prompts. After a Yes to all or No to all answer, later
            // reports with violations are handled without asking.
            bool noForAll = false;
            bool yesToAll = false;

            // Reports with no violations go into verifiedReports. createdReports collects
            // everything that will be written to a file.
            List<ReportDocument> verifiedReports = new List<ReportDocument>();
            List<ReportDocument> createdReports = new List<ReportDocument>();

            // Kept so that the summary can report how many reports were selected.
            int selectedCount = SelectedReports.Count;

            try
            {
                foreach (ReportDocument report in SelectedReports)
                {
                    // The first half of the bar belongs to validation. With 4 selected reports,
                    // firstStep values 1 to 4 give 0.125, 0.25, 0.375 and 0.5.
                    invokeStep(new ActionProgressStepEventArgs()
                    {
                        Progress = (firstStep / SelectedReports.Count / 2),
                        Text = "Проверка правил правил формально-логического контроля"
                    });

                    try
                    {
                        if (!IsValidReport(report))
                        {
                            continue;
                        }
                    }
                    catch(Exception)
                    {
                        // Returning with e.Cancel set means no file is written, because writing
                        // happens only after both loops.
                        e.Cancel = true;
                        return;
                    }

                    // When the template body is invalid, validation is skipped and the status is
                    // taken as Valid, so the report is treated as having no violations.
                    int result = report.Template.IsBodyValid 
                        ? (int)report.ValidateReport(Master.Context.Session, false).Status 
                        : (int)ReportValidationStatus.Valid;

                    // Gives the body the template's version when it has none, before the body can
                    // be written.
                    if (string.IsNullOrEmpty(report.WsrBody.Version))
                    {
                        report.WsrBody.Version = report.Template.Version;
                    }

                    // NotValid is the status that triggers the violation prompts. Every other
                    // status counts as verified.
                    if(result == (int)ReportValidationStatus.NotValid)
                    {
                        // In the default mode the user may still include a report with violations.
                        // In exclude mode the report is never written, and the prompt only asks
                        // whether to go on.
                        if (!ExcludeInvalidReport)
                        {
                            // After a No to all answer a report with violations is skipped without
                            // asking. After Yes to all it is added without asking.
                            if (!yesToAll && !noForAll)
                            {
                                switch (MessageBoxEx.MessageBoxEx.ShowMessageBoxEx(string.Format(SAVE_DRAFT_MESSAGE, report), WindowsCaption, MessageBoxExIcon.Question, MessageBoxExButtons.YesYesToAllNoNoToAll, null))
                                {
                                    case MessageBoxExResult.YesToAll:
                                        createdReports.Add(report);
                                        yesToAll = true;
                                        break;
                                    case MessageBoxExResult.NoToAll:
                                        noForAll = true;
                                        break;
                                    case MessageBoxExResult.Yes:
                                        createdReports.Add(report);
                                        break;
                                    // Cancel at any prompt stops the run before signing or
                                    // writing, so no report changes state.
                                    case MessageBoxExResult.Cancel:
                                        e.Cancel = true;
                                        return;
                                }
                            }
                            else
                            {
                                if (yesToAll)
                                {
                                    createdReports.Add(report);
                                }
                            }
                        }
                        else
                        {
                            // Here Yes and No both just continue without the report. Yes to all
                            // only stops further prompts.
                            if (!yesToAll)
                            {
                                switch (MessageBoxEx.MessageBoxEx.ShowMessageBoxEx(string.Format(EXCLUDED_DRAFT_MESSAGE, report), WindowsCaption, MessageBoxExIcon.Warning, MessageBoxExButtons.YesNoYesToAll, null))
                                {
                                    case MessageBoxExResult.YesToAll:
                                        yesToAll = true;
                                        break;
                                    case MessageBoxExResult.Cancel:
                                        e.Cancel = true;
                                        return;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Every status other than NotValid counts as verified.
                        verifiedReports.Add(report);
                    }

                    invokeStep(new ActionProgressStepEventArgs()
                    {
                        Progress = (firstStep / SelectedReports.Count / 2) ,
                        Text = "Проверка правил правил формально-логического контроля"
                    });
                    firstStep++;
                }

                List<ReportDocument> reportsReadyForUnload = new List<ReportDocument>();
                // Taken before verified reports are merged in, so the count covers only reports
                // with violations that the user chose to export.
                int notifyAboutViolation = createdReports.Count;

                // Outside Sos mode, verified reports are written without being offered for
                // signing.
                if (OfflineConfiguration.Default.Mode != OfflineApplicationMode.Sos)
                {
                    createdReports.AddRange(verifiedReports);
                }
                else
                {
                    bool yesToAllSign = false;
                    bool noForAllSign = false;

                    foreach (ReportDocument report in verifiedReports)
                    {
                        // Reports whose target state is Rejected, Accepted or SendingAccepted, and
                        // reports already signed, are written without being offered for signing.
                        bool isExcludedFromSigning = report.TargetState == ReportState.Rejected ||
                                                     report.TargetState == ReportState.Accepted ||
                                                     report.TargetState == ReportState.SendingAccepted;
                        bool isNotSigned = report.TargetState != ReportState.Signed;

                        // Only reports that can be signed get the prompt. Every other verified
                        // report is written as it is.
                        if (!isExcludedFromSigning && isNotSigned)
                        {
                            if (!yesToAllSign && !noForAllSign)
                            {
                                switch (
                                    MessageBoxEx.MessageBoxEx.ShowMessageBoxEx(
                                        string.Format(SIGN_MESSAGE, report),
                                        WindowsCaption,
                                        MessageBoxExIcon.Question,
                                        MessageBoxExButtons.YesYesToAllNoNoToAll,
                                        null))
                                {
                                    case MessageBoxExResult.YesToAll:
                                        yesToAllSign = true;
                                        reportsReadyForUnload.Add(report);
                                        break;
                                    case MessageBoxExResult.Yes:
                                        reportsReadyForUnload.Add(report);
                                        break;
                                    // A No answer still exports the report, just without signing
                                    // it.
                                    case MessageBoxExResult.No:
                                        createdReports.Add(report);
                                        break;
                                    case MessageBoxExResult.NoToAll:
                                        createdReports.Add(report);
                                        noForAllSign = true;
                                        break;
                                    case MessageBoxExResult.Cancel:
                                        e.Cancel = true;
                                        return;
                                }
                            }
                            else
                            {
                                if (yesToAllSign)
                                {
                                    reportsReadyForUnload.Add(report);
                                }
                                else if (noForAllSign)
                                {
                                    createdReports.Add(report);
                                }
                            }
                        }
                        else
                        {
                            createdReports.Add(report);
                        }

                        // In Sos mode the bar continues from 0.4. With 2 verified reports it
                        // reaches 0.65 and then 0.9.
                        invokeStep(new ActionProgressStepEventArgs()
                        {
                            Progress = (0.4 + (secondStep / verifiedReports.Count / 2)),
                            Text = "Подписание и выгрузка отчетов в XML"
                        });
                        secondStep++;
                    }
                }

                if (reportsReadyForUnload.Count > 0)
                {
                    // Reports chosen for signing are added to the export only when this call
                    // returns a positive number. Otherwise none of them is written.
                    if (ReportSign.SignReportCollection(reportsReadyForUnload.ToArray(), Master.Context) >
                        0)
                    {
                        invokeStep(new ActionProgressStepEventArgs()
                        {
                            Progress = 0.95,
                            Text = "Подписание и выгрузка отчетов в XML"
                        });
                        createdReports.AddRange(reportsReadyForUnload);
                    }
                }

                // SaveReportsToXml runs only when there is something to write, so a run where
                // every report was skipped changes nothing.
                if (createdReports.Count > 0)
                {
                    SaveReportsToXml(createdReports, _unloadedFolder);
                    invokeStep(new ActionProgressStepEventArgs()
                    {
                        Progress = 1,
                        Text = "Подписание и выгрузка отчетов в XML"
                    });
                }

                // The numbers in the summary are formatted through NumeralsFormatter with the
                // ru-RU culture.
                NumeralsFormatter formatter = new NumeralsFormatter();
                formatter.CultureInfo = new CultureInfo("ru-RU");

                string doneMessage = string.Format(
                    formatter,
                    "Операция выгрузки завершена. Было выбрано отчётов: {0}, из них выгружено отчётов: {1}.",
                    selectedCount, createdReports.Count);

                if (createdReports.Count > 0)
                {
                    doneMessage += Environment.NewLine + DestinationMessage; 
                }

                // The violation warning appears only when something was actually exported.
                if (notifyAboutViolation > 0 && createdReports.Count > 0)
                    doneMessage += Environment.NewLine + Environment.NewLine + string.Format(formatter, "Внимание! Выгружено отчётов с нарушениями контролей: {0}", notifyAboutViolation);
                invokeDone(new ActionProgressDoneEventArgs() { Text = doneMessage});
            } catch(Exception doEx)
            {
                // An exception anywhere outside IsValidReport ends up here. It is reported through
                // both Error and Done, and the run does not count as cancelled.
                invokeError(new ActionProgressStepEventArgs() { Progress = 1, Text = string.Format(doEx.Message) });
                invokeDone(new ActionProgressDoneEventArgs() { Text = "В процессе сохранения отчетов произошла ошибка"});
            }
        }

        /// <summary>
        /// Сохранение содержимого отчёта в xml-файл формата velbevo
        /// </summary>
        /// <param name="reports">Сохраняемый отчет</param>
        /// <param name="unloadedFolder">Путь к директории для выгрузки документа</param>
        private void SaveReportsToXml(IEnumerable<ReportDocument> reports, string unloadedFolder)
        {
            // Each report is written, moved to Unloaded and saved to the session in turn. Changes
            // are committed once, at the end. An exception partway leaves the files already
            // written on disk and skips SaveChanges.
            foreach (ReportDocument report in reports)
            {
                // The original imported name is used only when the derived action asks for it and
                // the report has one.
                string fileName = WithOriginalFilename ? report.OriginalFileName : null;
                if(string.IsNullOrEmpty(fileName)) fileName =  XmlFileName(report).ToString();

                string unloadedFileName = Path.Combine(unloadedFolder, fileName);

                WriteToXML(report, unloadedFileName);

                report.ChangeState(ReportState.Unloaded);

                report.Save(Master.Context.Session);
            }

            Master.Context.SaveChanges();
        }

        /// <summary>
        /// Формирование имени xml-файла для конкретного отчета
        /// </summary>
        private static StringBuilder XmlFileName(ReportDocument report)
        {
            // The formatted base name depends on whether the application runs in Sos mode.
            bool isForSos = OfflineConfiguration.Default.Mode == OfflineApplicationMode.Sos;
            var fileName = new StringBuilder(report.GetReportFileNameFormatted(isForSos));
            // The suffix is "__" followed by twelve digits of year, month, day, hour and minute,
            // taken from the update time or, when that is null, from the time the report was
            // added. Two exports of the same report within one minute produce the same name.
            fileName.AppendFormat("__{0:yyyyMMddHHmm}", report.UpdateDateTime ?? report.AddDateTime);
            fileName.Append(".xml");
            return fileName;
        }

        /// <summary>
        /// Запись данных об отчете в файл
        /// </summary>
        /// <param name="report">Информация об отчете</param>
        /// <param name="fileName">Имя xml-файла в формате velbevo</param>
        private static void WriteToXML(ReportDocument report, string fileName)
        {         
            // Sos mode writes the XML serialized from WsrBody. Other modes write the stored Draft
            // bytes, or Body when Draft is null. FileMode.Create replaces any existing file of the
            // same name.
            byte[] bytes = OfflineConfiguration.Default.Mode == OfflineApplicationMode.Sos
                ? report.WsrBody.GetXmlBytes(true,false)
                : report.Draft ?? report.Body;

            //Создаем поток
            using (FileStream fs = new FileStream(fileName, FileMode.Create, FileAccess.Write))
            {
                //Пишем данные в файл
                fs.Write(bytes, 0, bytes.Length);
            }
        }

        #region Progress members and event invokers

        /// <summary>
        /// Raised for each progress update, with a fraction between 0 and 1 and a status text.
        /// </summary>
        public event ActionProgressStepEventHandler Step;

        private void invokeStep(ActionProgressStepEventArgs e)
        {
            // Copying the delegate to a local first means a handler removed between the null check
            // and the call cannot cause a null invocation.
            ActionProgressStepEventHandler handler = Step;
            if (handler != null) handler(this, e);
        }

        public event ActionProgressStepEventHandler Error;

        private void invokeError(ActionProgressStepEventArgs e)
        {
            ActionProgressStepEventHandler handler = Error;
            if (handler != null) handler(this, e);
        }

        public event ActionProgressDoneEventHandler Done;

        private void invokeDone(ActionProgressDoneEventArgs e)
        {
            ActionProgressDoneEventHandler handler = Done;
            if (handler != null) handler(this, e);
        }

        #endregion
    }
}
