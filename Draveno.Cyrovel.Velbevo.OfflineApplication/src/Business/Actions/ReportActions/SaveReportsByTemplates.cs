/*
 * Exports completed reports for the templates the user picks into zip archives, kept apart by
 * access type. Do runs on the UI thread: it reads the TOGS number, asks for templates, queries
 * matching reports, asks for one or two target folders and fixes the archive names in fields, then
 * starts the BackgroundWorker. UnloadToFiles runs on the worker, validates each report, checks
 * respondents, and calls SaveValidReportsToZip once per access kind. For each OKUD code that call
 * builds a nested archive through SaveReportsAndRespondentsToXmlByOkud. Progress and results go
 * out through the Step, Error and Done events, and _isRunning blocks a second run until
 * OnWorkerRunWorkerCompleted clears it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions.MasterDetail;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Configuration;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Misc;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model.ViewModel;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Properties;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Helpers;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Windows;
using Draveno.Cyrovel.Velbevo.Reports;
using Draveno.Cyrovel.Velbevo.Reports.Templates;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using Draveno.Cyrovel.Velbevo.Reports.Validation.Reports;
using System.Windows.Threading;
using Draveno.Cyrovel.Velbevo.OfflineApplication.MessageBoxEx;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions.ReportActions
{
    /// <summary>
    /// Implements IProgressAction, so a progress window can follow the export through the Step,
    /// Error and Done events declared at the end of the class.
    /// </summary>
    [ActionAttribute(
        "SaveReportsByTeplates",
        "Выгрузка отчетов по указанным шаблонам",
        "Выгрузка отчетов по указанным шаблонам",
        null,
        "Draveno.Cyrovel.Velbevo.OfflineApplication.Resources.Images.Toolbar.ReportToXml.png")]
    public class SaveReportsByTemplates : ReportDocumentsMultiActionBase, IProgressAction
    {
        /// <summary>
        /// Limit checked against the bare names of the nested archives before they are combined
        /// with a folder, so the full paths can still be longer.
        /// </summary>
        private const int MaxLenghtOfFileName = 260;
        private const string OperationPendingMessage = "Операция уже выполняется. Дождитесь завершения предыдущей операции.";
        /// <summary>
        /// Filled by Do and read on the worker thread through SelectedReports; it is null until the
        /// first run reaches the query.
        /// </summary>
        private IList<ReportDocument> _selectedReports;
        /// <summary>
        /// Set only after every dialog in Do has passed, reset on each early return there, and
        /// otherwise cleared by the completion handler.
        /// </summary>
        private bool _isRunning;
        private ActionProgressForm _progressForm;
        /// <summary>
        /// Kept for the whole run because SaveRespondentsToXml reads it again on the worker thread
        /// for each OKUD it packs.
        /// </summary>
        private List<TemplateDataToUnload> _selectedTemplates;
        /// <summary>
        /// One worker serves every run; Do detaches and reattaches its handlers before each start.
        /// </summary>
        private readonly BackgroundWorker _worker = new BackgroundWorker();
        private string _unloadedFolder = string.Empty;
        private string _unloadedSuperSecretFolder = string.Empty;
        /// <summary>
        /// The two archive names are null when no report of that kind was found, and UnloadToFiles
        /// and GetSaveReportsResultMsg test them with IsNullOrEmpty to skip that kind.
        /// </summary>
        private string _unloadZipFileName = string.Empty;
        private string _unloadSuperSecretZipFileName = string.Empty;
        /// <summary>
        /// Copied from the configuration at the start of Do and used as the prefix of every file
        /// and archive name the export writes.
        /// </summary>
        private string _togsNumber = string.Empty;

        public override void CheckCanDo(MasterDetailActionContext context)
        {
            // The action is enabled no matter what the context holds; the real checks happen in
            // Do.
            CanDo = true;
        }

        protected virtual string WindowsCaption
        {
            get
            {
                return "Экспорт в XML";
            }
        }

        /// <summary>
        /// Exposes the reports found by the last Do, not the rows selected in the grid.
        /// </summary>
        protected override IList<ReportDocument> SelectedReports
        {
            get
            {
                return _selectedReports;
            }
        }

        /// <summary>
        /// Returns null when the dialog is closed with anything but OK, and Do treats that as a
        /// silent abort.
        /// </summary>
        private List<TemplateDataToUnload> SelectedTemplates()
        {
            using (var dialog = new TemplatesSelectorPart())
            {
                if (dialog.ShowDialog() != DialogResult.OK)
                {
                    return null;
                }

                return dialog.SelectedTemplates;
            }
        }

        /// <summary>
        /// Joins the TOGS number, the two-digit year and month, and "00", then cuts the result to 8
        /// characters. A four-character TOGS number gives 4+4+2 = 10 characters, cut to 8, which
        /// drops the trailing "00". A two-character number gives exactly 8. The standard and
        /// special archives get the same name and differ only by folder.
        /// </summary>
        private string CreateResultFileName(string rootFolder)
        {
            var fileName = string.Format("{0}{1}00", _togsNumber, DateTime.Now.ToString("yyMM"));
            if (fileName.Length > 8)
            {
                fileName = fileName.Substring(0, 8);
            }

            return System.IO.Path.Combine(rootFolder, Path.ChangeExtension(fileName, ".zip"));
        }

        /// <summary>
        /// Runs on the UI thread and prepares all the fields the worker reads. Any failed step
        /// returns before the worker starts and resets _isRunning. The step that fails may be a
        /// missing TOGS number, a cancelled dialog, an empty query or a folder dialog.
        /// </summary>
        public override void Do()
        {
            _togsNumber = OfflineConfiguration.Default.TogsNumber;
            if (string.IsNullOrEmpty(_togsNumber))
            {
                UserNotifications.ShowErrorMessage("Для выполнения операции необходимо заполнить поле \"Номер ТОГС (код НСИ)\" в общих настройках приложения.", "Выгрузка отчетов и респондентов");
                return;
            }
            // Templates are asked for before the running check, so a second start still shows the
            // template dialog before the warning.
            // The choice is kept apart until the running check passes, so a second start does not
            // replace the templates that a running export reads.
            var selectedTemplates = this.SelectedTemplates();
            if (selectedTemplates == null)
            {
                return;
            }

            if (_isRunning)
            {
                MessageBox.Show(OperationPendingMessage, this.WindowsCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            _isRunning = true;
            _selectedTemplates = selectedTemplates;
            //получаем отчёты 
            _selectedReports = this.GetReportDocumentsForUnload(_selectedTemplates);
            // An empty result ends the run here with a warning. No folder is asked for and no file
            // is written.
            if (_selectedReports.Count == 0)
            {
                MessageBox.Show("Для заданных шаблонов отсутствуют отчеты", "Предупреждение", MessageBoxButtons.OK);
                _isRunning = false;
                return;
            }

            bool isStandardReportExist = false; // есть ли отчет обычного типа
            bool isSpecialReportExist = false; // есть ли отчет секретного или совершенно секретного доступа
            // After the loop each flag says whether at least one report of that kind exists. For
            // example, one Special report and one of any other type set both flags, so both folder
            // dialogs are shown.
            foreach (var report in _selectedReports)
            {
                isStandardReportExist = isStandardReportExist || report.AccessType != ReportAccessType.Special;
                isSpecialReportExist = isSpecialReportExist || report.AccessType == ReportAccessType.Special;
            }

            //если есть отчеты обычного типа, то выбираем каталог
            if (isStandardReportExist && !this.TryGetSaveFolderPathForReports(out _unloadedFolder))
            {
                _isRunning = false;
                return;
            }
            //если есть отчеты секретного типа, то выбираем каталог
            if (isSpecialReportExist && !this.TryGetSaveSuperSecretFolderPathForReports(out _unloadedSuperSecretFolder))
            {
                _isRunning = false;
                return;
            }

            // A null name marks a kind with no reports. The worker, the progress form and the
            // result message all skip that kind.
            _unloadZipFileName = isStandardReportExist ? this.CreateResultFileName(_unloadedFolder) : null;
            _unloadSuperSecretZipFileName = isSpecialReportExist ? this.CreateResultFileName(_unloadedSuperSecretFolder) : null;

            // Removing first keeps handlers from stacking when Do runs again on the same instance;
            // removing a handler that is not attached does nothing.
            _worker.DoWork -= this.UnloadToFiles;
            _worker.RunWorkerCompleted -= this.OnWorkerRunWorkerCompleted;
            _worker.DoWork += this.UnloadToFiles;
            _worker.RunWorkerCompleted += this.OnWorkerRunWorkerCompleted;

            // Both archive paths are handed to the form, and one of them may be null when only one
            // kind of report is exported.
            _progressForm = new ActionProgressFormWithOpenFolders(this) { IsClosable = true, CaptionText = "Сохранение...", LabelText = "Сохранение отчетов в XML", PathOpenFolderWithFile = _unloadZipFileName, PathOpenSuperSecretFolderWithFile = _unloadSuperSecretZipFileName };
            _progressForm.Show();
            // Do returns at once; UnloadToFiles continues on a thread-pool thread while _isRunning
            // stays true.
            _worker.RunWorkerAsync();
        }

        /// <summary>
        /// Попробовать получить каталог для сохранения отчетов
        /// </summary>
        /// <param name="folderPath">каталог, в который будут сохранены отчеты</param>
        /// <returns>возвращает истину в случае успешного выбора каталога</returns>
        protected virtual bool TryGetSaveFolderPathForReports(out string folderPath)
        {
            folderPath = null;
            //запрашиваем путь к каталогу
            using (var dialog = new FolderBrowserDialog())
            {
                dialog.Description = "Каталог для выгрузки секретных данных";
                dialog.SelectedPath = Settings.Default.Folder_Path;
                if (dialog.ShowDialog() != DialogResult.OK)
                {
                    return false;
                }

                Settings.Default.Folder_Path = dialog.SelectedPath;
                Settings.Default.Save();
                folderPath = dialog.SelectedPath;
                return true;
            }
        }

        /// <summary>
        /// Попробовать получить каталог для сохранения отчетов совершенно секретного типа
        /// </summary>
        /// <param name="folderPath">каталог, в который будут сохранены отчеты</param>
        /// <returns>возвращает истину в случае успешного выбора каталога</returns>
        protected virtual bool TryGetSaveSuperSecretFolderPathForReports(out string folderPath)
        {
            folderPath = null;
            //запрашиваем путь к каталогу
            using (var dialog = new FolderBrowserDialog())
            {
                dialog.Description = "Каталог для выгрузки совершенно секретных данных";
                dialog.SelectedPath = Settings.Default.SuperSecretFolder_Path;
                if (dialog.ShowDialog() != DialogResult.OK)
                {
                    return false;
                }

                Settings.Default.SuperSecretFolder_Path = dialog.SelectedPath;
                Settings.Default.Save();
                folderPath = dialog.SelectedPath;
                return true;
            }
        }

        /// <summary>
        /// BackgroundWorker raises this on the thread that started it, here the UI thread. Done is
        /// raised here only on cancellation, because the success and error paths already raise Done
        /// from inside UnloadToFiles.
        /// </summary>
        private void OnWorkerRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            _progressForm = null;
            _isRunning = false;

            if (e.Cancelled)
            {
                this.invokeDone(new ActionProgressDoneEventArgs { Text = "Операция выгрузки прервана." });
            }

            // The grid is refreshed after every finished run, whether it succeeded, failed or was
            // cancelled.
            Program.MainWindow.MasterDetail.CurrentView.RefreshCollectionView();
        }

        /// <summary>
        /// Сохранить отчеты с одинаковым оттиском в Zip
        /// </summary>
        /// <param name="uniqOkudCollection"></param>
        /// <param name="validReportCollection"></param>
        /// <param name="superSecret"></param>
        private void SaveValidReportsToZip(List<string> uniqOkudCollection, List<ReportDocument> validReportCollection, bool superSecret)
        {
            // FileMode.Create replaces an archive with the same name left by an earlier run.
            using (var outStream = new FileStream(superSecret ? _unloadSuperSecretZipFileName : _unloadZipFileName, System.IO.FileMode.Create))
            using (var zipStream = new ZipOutputStream(outStream))
            {
                foreach (var okud in uniqOkudCollection)
                {
                    var localReports = new List<ReportDocument>();
                    foreach (var rep in validReportCollection)
                    {
                        // выбираем отчеты с одинаковыми ОКУД и уровнем доступа
                        if (rep.Template.Okud == okud && superSecret == (rep.AccessType == ReportAccessType.Special))
                        {
                            localReports.Add(rep);
                        }
                    }

                    // отчеты необходимо сохранить в zip и добавить в страт. пакет.
                    if (localReports.Count > 0)
                    {
                        if (localReports.Count > 0)
                        {
                            //по окуду 
                            var outFileName = this.SaveReportsAndRespondentsToXmlByOkud(okud, localReports, superSecret ? _unloadedSuperSecretFolder : _unloadedFolder);
                            // The nested archive is written into the same target folder and
                            // deleted right after it is copied in, so only the outer archive
                            // remains there.
                            CompressFiles(new[] { outFileName }, zipStream);
                            File.Delete(outFileName);
                        }

                        // Each OKUD written sends a step with Progress 1, unlike the fractions
                        // sent during validation.
                        invokeStep(new ActionProgressStepEventArgs { Progress = 1, Text = "Выгрузка отчетов в XML" });
                    }
                }
            }
        }

        /// <summary>
        /// Получить сообщение с результатами выгрузки
        /// </summary>
        /// <param name="validReportCollection"></param>
        /// <returns></returns>
        private string GetSaveReportsResultMsg(List<ReportDocument> validReportCollection)
        {
            var result = new StringBuilder("Операция выгрузки завершена.");
            result.AppendLine();
            result.AppendFormat("- выгружено отчётов: {0}", validReportCollection.Count);
            result.AppendLine();
            result.AppendFormat("- выгруженно респондентов: {0}", CountRespondentsOfReports(validReportCollection));
            result.AppendLine();

            if (!string.IsNullOrEmpty(_unloadZipFileName))
            {
                result.AppendFormat("- имя архива выгруженных секретных отчетов: {0}", Path.GetFileName(_unloadZipFileName));             
                result.AppendLine();
                result.AppendFormat("- полный путь к каталогу, содержащему архив выгруженных секретных отчетов и архивы с каталогом респондентов :'{0}'", _unloadedFolder);
                result.AppendLine();
            }

            if (!string.IsNullOrEmpty(_unloadSuperSecretZipFileName))
            {
                result.AppendFormat("- имя архива выгруженных совершенно секретных отчетов: {0}", Path.GetFileName(_unloadSuperSecretZipFileName));
                result.AppendLine();
                result.AppendFormat("- полный путь к каталогу, содержащему архив выгруженных совершенно секретных отчетов и архивы с каталогом респондентов: '{0}'", _unloadedSuperSecretFolder);
                result.AppendLine();
            }

            return result.ToString();
        }

        /// <summary>
        /// Runs on the worker thread in two phases. First it validates every selected report and
        /// asks the user about invalid ones. It then checks respondents and writes the archives.
        /// Done is raised here on success and on error. On cancel, the completion handler raises it
        /// instead.
        /// </summary>
        private void UnloadToFiles(object sender, DoWorkEventArgs e)
        {
            // Starts at 1 and is a double, so the validation phase climbs to one half in floating
            // point. With 4 reports the steps are 0.125, 0.25, 0.375 and 0.5.
            double checkedCount = 1;

            try
            {
                bool skipToAll = false;
                // валидные отчеты
                List<ReportDocument> validReportCollection = new List<ReportDocument>();
                List<OrganizationViewModel> organizationViewModelCollectsion = new List<OrganizationViewModel>();
                foreach (var report in SelectedReports)
                {
                    // проверка отчетов на формконтроль                         
                    ReportValidationStatus validationResult = report.ValidateReport(Master.Context.Session, false).Status;

                    //если не задана версия отчета(пустая строка), то версия берётся из шаблона  
                    if (String.IsNullOrEmpty(report.WsrBody.Version))
                    {
                        report.WsrBody.Version = report.Template.Version;
                    }

                    // Only the else branch adds to validReportCollection, so a report found
                    // NotValid is never exported. The answer only decides whether later invalid
                    // reports are asked about again or the whole run stops.
                    if (validationResult == ReportValidationStatus.NotValid)
                    {
                        if (!skipToAll)
                        {
                            MessageBoxExResult result = MessageBoxEx.MessageBoxEx.ShowMessageBoxEx(String.Format("Внимание! В отчёте {0} найдены нарушения правил формально-логического контроля. Исключить отчет из выгрузки?", report),
                            this.WindowsCaption, MessageBoxExIcon.Question, MessageBoxExButtons.YesNoToAll);

                            switch (result)
                            {
                                // ToAll stops the question for the rest of the loop.
                                case MessageBoxExResult.ToAll:
                                    {
                                        skipToAll = true;
                                    } break;
                                // Cancel marks the worker result as cancelled, so the completion
                                // handler shows the interruption message.
                                case MessageBoxExResult.Cancel:
                                    {
                                        e.Cancel = true;
                                        return;
                                    }
                            }
                        }
                    }
                    else
                    {
                        // если и это все ок => добавляем в выгружаемый
                        validReportCollection.Add(report);
                    }

                    // The organization of every selected report is collected, valid or not and
                    // with repeats, for the respondent check below.
                    organizationViewModelCollectsion.Add(OrganizationViewModel.CovertToOrganizationViewModel(report.Organization));

                    invokeStep(new ActionProgressStepEventArgs { Progress = checkedCount / SelectedReports.Count / 2, Text = "Проверка правил правил формально-логического контроля" });
                    checkedCount += 1;
                }

                // A failed check returns without raising Done and without setting e.Cancel, so the
                // completion handler raises nothing either.
                if (!UnloadRespondents.ValidateRespondents(organizationViewModelCollectsion))
                {
                    return;
                }

                // список ОКУДов отчетов, в которых содержатся сведения ограниченного доступа
                List<string> uniqOkudCollection = new List<string>();
                foreach (var validRep in validReportCollection)
                {
                    if (!uniqOkudCollection.Contains(validRep.Template.Okud))
                    {
                        uniqOkudCollection.Add(validRep.Template.Okud);
                    }
                }

                // The standard archive is written before the special one. An exception in the
                // first stops the second.
                if (!string.IsNullOrEmpty(_unloadZipFileName))
                {
                    SaveValidReportsToZip(uniqOkudCollection, validReportCollection, false);
                }

                if (!string.IsNullOrEmpty(_unloadSuperSecretZipFileName))
                {
                    SaveValidReportsToZip(uniqOkudCollection, validReportCollection, true);
                }

                // выводим сообщение о завершении сохранения
                var endSaveMsg = GetSaveReportsResultMsg(validReportCollection);
                invokeDone(new ActionProgressDoneEventArgs { Text = endSaveMsg });
            }
            catch (Exception ex)
            {

                invokeError(new ActionProgressStepEventArgs { Progress = 1, Text = string.Format(ex.Message) });
                invokeDone(new ActionProgressDoneEventArgs { Text = "В процессе сохранения отчетов произошла ошибка" });
            }
        }

        /// <summary>
        /// Counts distinct organizations by the Organization type's own equality, keeping the first
        /// of each.
        /// </summary>
        private int CountRespondentsOfReports(List<ReportDocument> reportsList)
        {
            var organizationsList = new List<Organization>();
            foreach (ReportDocument report in reportsList)
            {
                if (!organizationsList.Contains(report.Organization))
                {
                    organizationsList.Add(report.Organization);
                }
            }
            return organizationsList.Count;
        }

        //сжатие выбранных файлов
        private void CompressFiles(IEnumerable<string> files, ZipOutputStream zipStream)
        {
            foreach (var file in files)
            {
                FileInfo fi = new FileInfo(file);
                ZipEntry newEntry = new ZipEntry(Path.GetFileName(file));
                newEntry.DateTime = fi.LastWriteTime;           // Note the zip format stores 2 second granularity
                newEntry.Size = fi.Length;

                zipStream.PutNextEntry(newEntry);

                // Zip the file in buffered chunks
                // the "using" will close the stream even if an exception occurs
                var buffer = new byte[4096];
                using (var streamReader = File.OpenRead(file))
                {
                    StreamUtils.Copy(streamReader, zipStream, buffer);
                }

                zipStream.CloseEntry();
            }
        }

        /// <summary>
        /// Runs one NHibernate criteria query per template entry and joins the results. Year and
        /// period number are parsed from strings, so a non-numeric value throws FormatException.
        /// Only reports whose target state is Completed or CompletedDifferentMethod are returned.
        /// </summary>
        private List<ReportDocument> GetReportDocumentsForUnload(List<TemplateDataToUnload> templatesData)
        {
            List<ReportDocument> outReports = new List<ReportDocument>();
            foreach (TemplateDataToUnload templateData in templatesData)
            {
                //отчеты по заданным шаблонам и типу отчета
                var reports = Master.Context.Session.CreateCriteria<ReportDocument>("report").
                            CreateAlias("Template", "template").
                            Add(NHibernate.Criterion.Restrictions.Eq("report.PeriodYear", int.Parse(templateData.Year))).
                            Add(NHibernate.Criterion.Restrictions.Eq("report.PeriodNumber", int.Parse(templateData.PeriodNumber))).
                            Add(NHibernate.Criterion.Restrictions.Eq("template.Id", templateData.Id)).
                            Add(NHibernate.Criterion.Restrictions.Or(
                            NHibernate.Criterion.Restrictions.Eq("report.TargetState", ReportState.Completed),
                            NHibernate.Criterion.Restrictions.Eq("report.TargetState", ReportState.CompletedDifferentMethod))).List<ReportDocument>();

                outReports.AddRange(reports);
            }

            return outReports;
        }

        /// <summary>
        /// Same filter as above but without the state condition, so respondents are taken from
        /// reports in any state.
        /// </summary>
        private IEnumerable<ReportDocument> GetReportDocumentsForTemplate(TemplateDataToUnload templateData)
        {
            //отчеты по заданным шаблонам и типу отчета
            return Master.Context.Session.CreateCriteria<ReportDocument>("report").
                            CreateAlias("Template", "template").
                            Add(NHibernate.Criterion.Restrictions.Eq("report.PeriodYear", int.Parse(templateData.Year))).
                            Add(NHibernate.Criterion.Restrictions.Eq("report.PeriodNumber", int.Parse(templateData.PeriodNumber))).
                            Add(NHibernate.Criterion.Restrictions.Eq("template.Id", templateData.Id)).
                            List<ReportDocument>();
        }

        /// <summary>
        /// Сохранить респондентов и отчеты в одной ZIP директории.
        /// </summary>
        /// <param name="okud">Код ОКУД шаблона, к которому относятся отчеты</param>
        /// <param name="reports">Список отчетов шаблона</param>
        /// <param name="destinationFolder"> Папка, куда выгружаются отчеты.</param>
        private string SaveReportsAndRespondentsToXmlByOkud(string okud, IList<ReportDocument> reports, string destinationFolder)
        {
            // 1. Сохранить всех респондентов в папку.
            string tempDirPath = Path.Combine(destinationFolder, Path.GetRandomFileName());
            string nowDate = DateTime.Now.ToString("ddMMyyyy");

            Directory.CreateDirectory(tempDirPath);
            SaveRespondentsToXml(okud, tempDirPath);

            //собираем список уникальных параметров учета по всем выбранным отчетам
            List<string> periodsCollection = new List<string>();
            //отчеты шаблона разницу из разных периодов
            string periodsName = string.Empty;
            // Distinct period names are joined with "_" in order of first appearance. Periods P1,
            // P2, P1 give "P1_P2" once the trailing underscore is trimmed; an empty list leaves an
            // empty string.
            foreach (var report in reports)
            {
                var period = new PeriodViewModel() { PeriodNumber = report.PeriodNumber, PeriodType = report.PeriodType, Year = report.PeriodYear };
                string periodName = period.PeriodName;
                if (!periodsCollection.Contains(periodName))
                {
                    periodsCollection.Add(periodName);
                    periodsName += periodName + "_";
                }
            }
            periodsName = periodsName.TrimEnd(new char[] { '_' });

            //создание ZIP архива с выгружаемыми файлами
            string outZipFileNameLocal = string.Format("{0}_otchet_{1}_{2}_{3}.zip", _togsNumber, okud, periodsName, nowDate);
            //если длина наименования превышает допустимую для файловой системы, то обрезаем длину каталогов, входящих в архив
            if (outZipFileNameLocal.Length>MaxLenghtOfFileName)
            {
                    //если имя превышает длину, то отрезаем до предела и снова наименование
                    int fileNameLenghtDifference = outZipFileNameLocal.Length - MaxLenghtOfFileName;
                    outZipFileNameLocal = string.Format("{0}_otchet_{1}_{2}_{3}.zip", _togsNumber, okud, periodsName.Substring(0, periodsName.Length - fileNameLenghtDifference), nowDate);
            }
            outZipFileNameLocal = Path.Combine(tempDirPath, outZipFileNameLocal);

            // Упаковываем отчеты.
            using (var resultOutStream = new FileStream(outZipFileNameLocal, System.IO.FileMode.Create))
            using (var outStream = new ZipOutputStream(resultOutStream))
            {
                // Each report is written as its own XML file, zipped and deleted. The finally
                // block removes the file even when writing or compressing fails.
                foreach (var report in reports)
                {
                    //отчеты сохраняем в xml
                    string xmlFileOutPath = Path.Combine(tempDirPath, XmlFileName(report).ToString());
                    try
                    {
                        WriteToXML(report, xmlFileOutPath);
                        CompressFiles(new[] { xmlFileOutPath }, outStream);
                    }
                    finally
                    {
                        File.Delete(xmlFileOutPath);
                    }
                }
            }

            // Упаковываем папку респондентов с каждым tmpl.
            string[] files = Directory.GetFiles(tempDirPath, string.Format("{0}_resp_*", _togsNumber));
            //создание ZIP архива с выгружаемыми файлами
            string outZipFileNameRespondent = string.Format("{0}_resp_{1}_{2}_{3}.zip", _togsNumber, okud, periodsName, nowDate);
            if (outZipFileNameRespondent.Length > MaxLenghtOfFileName)
            {
                //если имя превышает длину, то отрезаем до предела и снова наименование
                int fileNameLenghtDifference = outZipFileNameRespondent.Length - MaxLenghtOfFileName;
                outZipFileNameRespondent = string.Format("{0}_resp_{1}_{2}_{3}.zip", _togsNumber, okud, periodsName.Substring(0, periodsName.Length - fileNameLenghtDifference), nowDate);
            }
            outZipFileNameRespondent = Path.Combine(tempDirPath, outZipFileNameRespondent);

            try
            {
                using (var respOutStream = new FileStream(outZipFileNameRespondent, System.IO.FileMode.Create))
                using (var respZipStream = new ZipOutputStream(respOutStream))
                {
                    CompressFiles(files, respZipStream);
                }
            }
            finally
            {
                // The loose respondent files are removed whether or not packing succeeded.
                foreach (var f in files)
                {
                    File.Delete(f);
                }
            }

            
            //создание ZIP архива с выгружаемыми файлами
            string outZipFileName = string.Format("{0}_{1}_{2}_{3}.zip", _togsNumber, okud, periodsName, nowDate);
            if (outZipFileName.Length > MaxLenghtOfFileName)
            {
                //если имя превышает длину, то отрезаем до предела и снова наименование
                int fileNameLenghtDifference = outZipFileName.Length - MaxLenghtOfFileName;
                outZipFileName = string.Format("{0}_{1}_{2}_{3}.zip", _togsNumber, okud, periodsName.Substring(0, periodsName.Length - fileNameLenghtDifference), nowDate);
            }
            string resultFilePath;
            try
            {
                // 5. Скомпресить папку, и файл.
                using (var resultOut = new FileStream(Path.Combine(destinationFolder, outZipFileName), System.IO.FileMode.Create))
                using (var resultStream = new ZipOutputStream(resultOut))
                {
                    CompressFiles(new[] { outZipFileNameLocal, outZipFileNameRespondent }, resultStream);
                    // The FileStream name is read while the stream is still open and is returned
                    // to the caller.
                    resultFilePath = resultOut.Name;
                }
            }
            finally
            {
                //удаляем все
                Directory.Delete(tempDirPath, true);
            }
            return resultFilePath;
        }

        //сохранение респов для ОКУДа
        private void SaveRespondentsToXml(string okud, string destinationFolder)
        {

            foreach (var templateData in _selectedTemplates)
            {
                if (templateData.Okud != okud)
                {
                    continue;
                }

                var reports = GetReportDocumentsForTemplate(templateData);
                var respondents = GetOrganizationsOfReports(reports);
                if (respondents != null && respondents.Count > 0)
                {
                    var period = new PeriodViewModel { PeriodNumber = int.Parse(templateData.PeriodNumber), PeriodType = templateData.PeriodType, Year = int.Parse(templateData.Year) };

                    UnloadRespondents.UnloadRespondentsToFile(Master.Context, respondents, destinationFolder, this._togsNumber, okud, templateData.Code.ToString(), period);
                }
            }
        }

        /// <summary>
        /// The name is internal unless the application runs in Togs or TogsSpec mode. "__", the
        /// update time as yyyyMMddHHmm and ".xml" are appended, so two saves of one report in the
        /// same minute produce the same name.
        /// </summary>
        private static StringBuilder XmlFileName(ReportDocument report)
        {
            var isInternal = OfflineConfiguration.Default.Mode != OfflineApplicationMode.Togs && OfflineConfiguration.Default.Mode != OfflineApplicationMode.TogsSpec;
            StringBuilder result = new StringBuilder(report.GetReportFileNameFormatted(isInternal));
            result.AppendFormat("__{0:yyyyMMddHHmm}", report.UpdateDateTime);
            result.Append(".xml");

            return result;
        }

        /// <summary>
        /// The draft is written in preference to the body, byte for byte and without conversion. If
        /// both are null, reading Length throws.
        /// </summary>
        private static void WriteToXML(ReportDocument report, string fileName)
        {
            var byteArr = report.Draft ?? report.Body;
            using (var fs = new FileStream(fileName, System.IO.FileMode.Create, FileAccess.Write))
            {
                fs.Write(byteArr, 0, byteArr.Length);
            }
        }

        /// <summary>
        /// Deduplicates by OrganizationId and converts the first report's organization for each id.
        /// The list keeps first-seen order and is empty, not null, when there are no reports.
        /// </summary>
        private List<OrganizationViewModel> GetOrganizationsOfReports(IEnumerable<ReportDocument> reports)
        {
            List<OrganizationViewModel> organziationList = new List<OrganizationViewModel>();
            List<int> uniqueIds = new List<int>();

            foreach (ReportDocument report in reports)
            {
                if (!uniqueIds.Contains(report.OrganizationId))
                {
                    organziationList.Add(OrganizationViewModel.CovertToOrganizationViewModel(report.Organization));
                    uniqueIds.Add(report.OrganizationId);
                }
            }

            return organziationList;
        }

        //получить отчеты за период
        private IEnumerable<ReportDocument> GetReportsForTemplatePeriod(Template tmplt, int year, WsrtPeriodType periodType, int periodNumber)
        {
            var outList = new List<ReportDocument>();
            if (tmplt.Reports == null)
            {
                return outList;
            }

            foreach (var report in tmplt.Reports)
            {
                if (report.PeriodYear == year &&
                    report.PeriodType == periodType &&
                    report.PeriodNumber == periodNumber)
                {
                    outList.Add(report);
                }
            }

            return outList;
        }

        #region Private класс TemplateAndPeriod
        /// <summary>
        /// Pairs a template with a period and compares by value, so it can serve as a key in hashed
        /// collections.
        /// </summary>
        private class TemplateAndPeriod
        {
            public Template Template { get; set; }

            public PeriodViewModel Period { get; set; }

            #region Переопределенные операторы
            /// <summary>
            /// The two-argument object.Equals returns true for the same reference or two nulls and
            /// false when only one side is null. Otherwise it calls the override below.
            /// </summary>
            public static bool operator ==(TemplateAndPeriod left, TemplateAndPeriod right)
            {
                return Equals(left, right);
            }

            public static bool operator !=(TemplateAndPeriod left, TemplateAndPeriod right)
            {
                return !Equals(left, right);
            }

            public override bool Equals(object obj)
            {
                if (ReferenceEquals(null, obj))
                {
                    return false;
                }

                if (ReferenceEquals(this, obj))
                {
                    return true;
                }

                if (obj.GetType() != this.GetType())
                {
                    return false;
                }

                // Type equality is checked first, so the cast always succeeds and the typed
                // comparison runs.
                return Equals((TemplateAndPeriod)obj);
            }

            protected bool Equals(TemplateAndPeriod other)
            {
                // Template uses its own equality; the period is compared field by field and must
                // not be null on either side.
                return Equals(this.Template, other.Template) &&
                    this.Period.Year == other.Period.Year &&
                    this.Period.PeriodType == other.Period.PeriodType &&
                    this.Period.PeriodNumber == other.Period.PeriodNumber;
            }

            /// <summary>
            /// Combines the template code and the period fields with the factor 397. With no
            /// template the hash starts at 0, so after the year it equals the year itself. In the
            /// default unchecked context the multiplications wrap instead of throwing.
            /// </summary>
            public override int GetHashCode()
            {
                int hashCode = this.Template != null ? this.Template.Code.GetHashCode() : 0;
                hashCode = (hashCode * 397) ^ this.Period.Year;
                hashCode = (hashCode * 397) ^ (int)this.Period.PeriodType;
                hashCode = (hashCode * 397) ^ this.Period.PeriodNumber;

                return hashCode;
            }
            #endregion
        }
        #endregion

        #region реализация IProgressAction
        #region Реализация IProgressAction.Step
        /// <summary>
        /// Raised from the worker thread, so handlers that touch controls must marshal to the UI
        /// thread themselves.
        /// </summary>
        public event ActionProgressStepEventHandler Step;
        private void invokeStep(ActionProgressStepEventArgs e)
        {
            if (Step != null)
            {
                Step(this, e);
            }
        }
        #endregion

        #region Реализация IProgressAction.Error
        /// <summary>
        /// Raised only from the catch block of UnloadToFiles, on the worker thread, just before
        /// Done.
        /// </summary>
        public event ActionProgressStepEventHandler Error;
        private void invokeError(ActionProgressStepEventArgs e)
        {
            if (Error != null)
            {
                Error(this, e);
            }
        }
        #endregion

        #region Реализация IProgressAction.Done
        /// <summary>
        /// Raised on the worker thread after success or failure, and on the UI thread by the
        /// completion handler after cancellation.
        /// </summary>
        public event ActionProgressDoneEventHandler Done;
        private void invokeDone(ActionProgressDoneEventArgs e)
        {
            if (Done != null)
            {
                Done(this, e);
            }
        }
        #endregion
        #endregion
    }
}
