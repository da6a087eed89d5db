/*
 * Loads report notifications from one or more zip files the user picks and attaches each one to
 * its report in the local database. Prepare shows a multi-select file dialog and passes the chosen
 * paths to Run as a list of strings. Run walks the paths in order, one progress step per file, and
 * reads each file through a NotificationLoader bound to a single shared context. Each file's
 * outcome goes into a text log, and Run returns that log with a count summary at its front.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Data;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Model;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Helpers;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;
using OfflineApplication.Business.Misc;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions.FileActions
{
    [Action("LoadNotificationsFromFile", "Загрузить уведомления из файла", "Загрузить уведомления из файла")]
    public class LoadNotificationsFromFile : ProgressActionBase
    {
        #region ProgressActionBase override protected methods

        /// <summary>
        /// Returning false when the dialog is cancelled stops the action before Run is reached.
        /// </summary>
        protected override bool Prepare(ref object argument)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog
            {
                Title = "Выберите файл уведомления",
                Filter = "Уведомление (*.zip)|*.zip|Все файлы (*.*)|*.*",
                Multiselect = true
            };
            if (openFileDialog.ShowDialog() != DialogResult.OK)
                return false;

            // The paths are copied into a List<string> because Run casts its argument to
            // IList<string>.
            argument = new List<string>(openFileDialog.FileNames);
            return true;
        }

        /// <summary>
        /// All files share one database context. Each notification is saved on its own, so a
        /// failure in a later file does not undo the ones already saved.
        /// </summary>
        protected override object Run(object argument)
        {
            IList<string> files = (IList<string>) argument;
            // One step per file; the error calls below pass _currentStep divided by this count as
            // their place in the progress.
            ResetCounter(files.Count);

            StringBuilder result = new StringBuilder();
            // These counters feed only the summary built after the loop. A duplicate adds to
            // fileCount alone, and a missing file adds to none of them.
            int fileCount = 0;
            int succCount = 0;
            int warningCount = 0;
            int errorCount = 0;

            using (OfflineDbSessionContext context = Database.Instance.CreateContext())
            {
                foreach (string file in files)
                {
                    OnStep(String.Format("Загрузка уведомления в БД {0}", Path.GetFileName(file)));

                    // A file that no longer exists goes only to the error output. It is not
                    // counted in fileCount or in the summary.
                    if (!File.Exists(file))
                    {
                        OnError(String.Format("Файл {0} не найден", file), (double) _currentStep/_stepsCount);
                        continue;
                    }

                    // fileCount includes files that end up failing or duplicated, so it can be
                    // greater than the loaded count.
                    ++fileCount;

                    ReportNotification notification;
                    string resultByReport;
                    // The loader's ErrorMessage, ReportFileName and Warnings are all read inside
                    // this block, before the loader is disposed.
                    using (NotificationLoader loader = new NotificationLoader(file, context))
                    {
                        try
                        {
                            // Load can fail in two ways: it throws, which is handled here, or it
                            // returns null with the reason in ErrorMessage, which is handled
                            // below. Both give the same log text and both count as errors.
                            notification = loader.Load();
                        }
                        catch (Exception ex)
                        {
                            // {3} adds the report file name when the loader got far enough to read
                            // it.
                            result.AppendFormat("Уведомление из файла {0}{3} не было загружено.{2}\tОшибки:{1}{2}",
                                                Path.GetFileName(file), ex.Message, Environment.NewLine,
                                                !String.IsNullOrEmpty(loader.ReportFileName)
                                                    ? " (" + loader.ReportFileName + ")"
                                                    : "");
                            result.AppendLine();
                            OnError(String.Format("Ошибка в файле {0}: {1}{2}", file, ex.Message, Environment.NewLine),
                                    (double) _currentStep/_stepsCount);
                            ++errorCount;
                            continue;
                        }

                        if (notification == null)
                        {
                            result.AppendFormat("Уведомление из файла {0}{3} не было загружено.{2}\tОшибки:{1}{2}",
                                                Path.GetFileName(file), loader.ErrorMessage, Environment.NewLine,
                                                !String.IsNullOrEmpty(loader.ReportFileName)
                                                    ? " (" + loader.ReportFileName + ")"
                                                    : "");
                            result.AppendLine();
                            OnError(
                                String.Format("Ошибка в файле {0}: {1}{2}", file, loader.ErrorMessage,
                                              Environment.NewLine),
                                (double) _currentStep/_stepsCount);
                            ++errorCount;
                            continue;
                        }

                        // A notification for the same report and date is skipped. It counts as
                        // processed but not as loaded or as an error.
                        if (context.GetNotificationByReportAndDate(notification.Report, notification.NotificationDate))
                        {
                            result.AppendFormat("Уведомление из файла {0} уже загружено в систему.{1}",
                                                Path.GetFileName(file),
                                                Environment.NewLine);
                            result.AppendLine();
                            continue;
                        }

                        // Starts empty for each file, so after the loop an empty string means this
                        // file had no warnings.
                        resultByReport = string.Empty;

                        foreach (string message in loader.Warnings)
                        {
                            // Each warning adds a tab-indented line followed by a blank line. For
                            // example, two warnings give two such entries in the order the loader
                            // lists them.
                            resultByReport = String.Format("{0}\tПредупреждение: {1}{2}{2}", resultByReport, message,
                                                           Environment.NewLine);
                        }
                    }
                    // A notification with any warning is counted as a warning, not a success. The
                    // summary's loaded total is both counts added together.
                    if (resultByReport != string.Empty)
                    {
                        ++warningCount;
                    }
                    else
                    {
                        ++succCount;
                    }
                    // Turns the warning text into the end of the success line: "успешно" when
                    // there are none, otherwise a header followed by the warning lines.
                    resultByReport = resultByReport != string.Empty
                                         ? String.Format("с предупреждениями:{0}{1}", Environment.NewLine, resultByReport)
                                         : "успешно" + Environment.NewLine;

                    // Присоединение уведомления к екземпляру Отчёта
                    notification.Report.AddReportNotification(notification, Guid.Empty);
                    // Only a file that passed every check above reaches this point. The report is
                    // saved through the shared context's session, and SaveChanges runs before the
                    // next file is read.
                    notification.Report.Save(context.Session);
                    context.SaveChanges();

                    // The target state is shown by name through ReportStateFormatter, not as the
                    // raw value.
                    result.AppendFormat("Уведомление для отчёта ОКПО {0} загружено {1}Отчёт переведён в состояние '{2}'{3}",
                                        notification.Report, resultByReport,
                                        ReportStateFormatter.GetReportStateName(notification.TargetState),
                                        Environment.NewLine);
                    result.AppendLine();

                }

                // Take five files where one is missing, one fails, one is a duplicate, one has
                // warnings and one loads cleanly. That gives processed 4, loaded 2, with warnings
                // 1.
                string resultLog = String.Format("Обработано {0}, из них загружено {1}, из них с предупреждениями {2}",
                                                 fileCount, succCount + warningCount, warningCount);
                // The summary line always comes first, with a blank line before any per-file
                // details.
                if (result.Length > 0)
                {
                    result.Insert(0, Environment.NewLine + Environment.NewLine);
                }
                // Inserted at position 0 after the blank lines were, so the summary ends up in
                // front of them.
                result.Insert(0, resultLog);
                return result.ToString();
            }
        }

        #endregion ProgressActionBase override protected methods
    }
}
