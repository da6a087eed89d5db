/*
 * Loads one or more protocol XML files and applies each one to the matching report in the local
 * database. Prepare asks the user for files and wraps their paths in a
 * LoadProtocolsFromXmlContext. Run walks the paths and parses each file with Protocol.Load. It
 * finds the report by OKPO, template code, period and file name, sets the report's state from the
 * protocol status, and saves the report with a new ProtocolEntity. Progress goes out through
 * OnStep after every file, and the per-file results are gathered into one text that Run returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business.Protocols;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Data;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Misc;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;
using Draveno.Cyrovel.Velbevo.Reports.Protocol;
using NHibernate.Criterion;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions.ProtocolActions
{
    [Action("LoadProtocolsFromXml",
        "Загрузить протокол(ы) из xml",
        @"Загрузить протокол(ы) из xml",
        null,
        "Draveno.Cyrovel.Velbevo.OfflineApplication.Resources.Images.Toolbar.LoadProtocolsFromXml.png")]
    internal class LoadProtocolsFromXml : ProgressActionBase
    {
        #region internal class LoadProtocolsFromXmlContext

        /// <summary>
        /// Carries the chosen file paths from Prepare to Run through the untyped argument.
        /// </summary>
        internal class LoadProtocolsFromXmlContext
        {
            /// <summary>
            /// Пути к файлам протоколов
            /// </summary>
            public string[] ProtocolFilesPaths { get; set; }
        }

        #endregion internal class LoadProtocolsFromXmlContext

        #region protected methods

        /// <summary>
        /// Returning false when the dialog is not confirmed leaves the argument untouched. On OK
        /// the argument is replaced by a context holding every selected path.
        /// </summary>
        protected override bool Prepare(ref object argument)
        {
            OpenFileDialog dialog = new OpenFileDialog{
                CheckFileExists = true,
                Multiselect = true,
                Title = "Выберите протоколы",
                Filter = "xml файлы протоколов|*.xml",
                RestoreDirectory = true
            };
            if (dialog.ShowDialog() != DialogResult.OK)
            {
                return false;
            }

            argument = new LoadProtocolsFromXmlContext{ ProtocolFilesPaths = dialog.FileNames };
            return true;
        }

        protected override object Run(object argument)
        {
            // The "as" cast yields null for any other argument type, and that null is turned into
            // an InvalidCastException instead of failing later on a null reference.
            LoadProtocolsFromXmlContext context = argument as LoadProtocolsFromXmlContext;
            if (context == null)
            {
                throw new InvalidCastException("Не удалось преобразовать переданный аргумент в "
                    + typeof(LoadProtocolsFromXmlContext));
            }
            // An empty path array returns a message before any progress step, which also keeps
            // fileCount from being zero in the divisions below.
            if (context.ProtocolFilesPaths.Length == 0)
            {
                return "Не были заданы xml файлы протоколов";
            }

            // The file count, held as a double so that (errors + successes) / fileCount gives a
            // progress fraction from 0 to 1; with 4 files, after the third one it is 0.75.
            double fileCount = context.ProtocolFilesPaths.Length;
            double successCount = 0;
            double errorCount = 0;
            StringBuilder messages = new StringBuilder();
            foreach (string filePath in context.ProtocolFilesPaths)
            {
                // Each file gets its own database context and its own SaveChanges, so files
                // processed before a later failure stay saved. An exception thrown by
                // FindReportForProtocolOrNull for a protocol without a template code or period is
                // not caught here and ends the whole run.
                using (OfflineDbSessionContext dbContext = Database.Instance.CreateContext())
                {
                    string fileName = Path.GetFileNameWithoutExtension(filePath);
                    // A file that cannot be loaded counts as an error and gets a message. Progress
                    // still advances and the loop goes on with the next file.
                    Protocol protocol = TryCreateProtocol(filePath);
                    if (protocol == null)
                    {
                        errorCount++;
                        messages.AppendLine(string.Format(@"Файл ""{0}"" не является протоколом.", fileName));
                        OnStep("", (errorCount + successCount) / fileCount);
                        continue;
                    }

                    // A protocol with no matching report is logged with its title fields (OKPO,
                    // template code and name, period, file), so the user can see which report was
                    // looked for.
                    ReportDocument dbReport = FindReportForProtocolOrNull(protocol, dbContext);
                    if (dbReport == null)
                    {
                        errorCount++;
                        Title title = protocol.Title;
                        messages.AppendLine(string.Format(@"Не найден отчет [{0}, {1} – {2}, {3}, {4}] для файла протокола ""{5}"".",
                            title.Okpo, title.TemplateCode, title.TemplateName, title.Period, title.File, fileName));
                        OnStep("", (errorCount + successCount) / fileCount);
                        continue;
                    }

                    // The Ok and TimedOut statuses both mark the report Correct; any other status
                    // marks it NotCorrect.
                    dbReport.ChangeState(protocol.Status == ProtocolStatus.Ok || protocol.Status == ProtocolStatus.TimedOut
                        ? ReportState.Correct
                        : ReportState.NotCorrect);

                    // The report is saved before the protocol entity that refers to it, and
                    // SaveChanges is then called once for both.
                    dbReport.Save(dbContext.Session);
                    ProtocolEntity dbProtocolEntity = new ProtocolEntity(protocol){Report = dbReport};
                    dbProtocolEntity.Save(dbContext.Session);
                    dbContext.SaveChanges();
                    successCount++;
                    messages.AppendLine(string.Format(@"Файл ""{0}"" успешно обработан. Отчет ""{1}"" переведен в статус ""{2}"".",
                        fileName, dbReport, EnumHelper.GetUiText(dbReport.TargetState)));
                    OnStep("", (errorCount + successCount) / fileCount);
                }
            }
            // fileCount counts every selected file. For example, when one of four files fails, the
            // summary reads "Обработано 4 … загружено 3".
            messages.AppendLine(string.Format(@"Обработано {0} файл(-а/ов), из них загружено {1}.", fileCount, successCount));
            return messages.ToString();
        }

        #endregion protected methods

        /// <summary>
        /// Попытка создать протокол из файла
        /// </summary>
        /// <param name="filePath">путь к файлу протокола</param>
        /// <returns>Протокол, если файл таковым является, иначе null</returns>
        private Protocol TryCreateProtocol(string filePath)
        {
            // Any exception from reading or parsing is swallowed and null is returned, so
            // unreadable files and XML that is not a protocol are treated alike.
            Protocol protocol = null;
            try
            {
                protocol = Protocol.Load(File.ReadAllBytes(filePath));
            }
            catch (Exception) { /* файл не является генерируемым протоколом */ }
            return protocol;
        }

        /// <summary>
        /// Попытка найти созданный в приложении отчет, соответствующий загруженному протоколу
        /// </summary>
        /// <param name="protocol">загруженный протокол</param>
        /// <param name="context">сессия БД</param>
        /// <returns>Созданный отчет, если таковой существует, иначе null</returns>
        private ReportDocument FindReportForProtocolOrNull(Protocol protocol, OfflineDbSessionContext context)
        {
            // The report is matched in four steps. The method picks the template for the
            // protocol's code, recodes the period for that template, queries reports by period,
            // OKPO and template code, and finally chooses among them by file-name prefix.
            ReportDocument report = null;
            string okpo = protocol.Title.Okpo;
            // A missing template code or period throws instead of returning null, so the caller's
            // not-found branch does not cover these cases.
            if (!protocol.Title.TemplateCode.HasValue)
            {
                throw new InvalidOperationException("У протокола не задан код шаблона");
            }
            long templateCode = protocol.Title.TemplateCode.Value;
            if (!protocol.Title.Period.HasValue)
            {
                throw new InvalidOperationException("У протокола не задан период");
            }
            int period = protocol.Title.Period.Value;

            var templateList = context.Session.CreateCriteria<Template>()
                .Add(Restrictions.Eq("Code", templateCode)).List<Template>();
            Template template = null;
            // When several templates share the code, the first one is kept unless its Version
            // parses as a date. In that case the template with the latest parsable Version date
            // wins, and templates whose Version does not parse are skipped.
            if (templateList.Count > 0)
            {
                template = templateList[0];
                DateTime maxVersionDateTime;
                if (DateTime.TryParse(template.Version, out maxVersionDateTime))
                {
                    foreach (Template tmpl in templateList)
                    {
                        DateTime tmplVersion;
                        if (DateTime.TryParse(tmpl.Version, out tmplVersion))
                        {
                            if (tmplVersion > maxVersionDateTime)
                            {
                                template = tmpl;
                                maxVersionDateTime = tmplVersion;
                            }
                        }
                    }
                }
            }

            if (template != null) //Перекодировка периода с десятилетнего значения (2007-2017) к 2017 при соответствующем типе шаблона
            {
                if (template.PeriodType.HasValue)
                {
                    // Recoding happens only when the period is above the int value of the
                    // template's PeriodType. The result of RecodePeriod is used if it differs from
                    // the period. Otherwise a period from 0 to 9999 keeps only its last two
                    // digits, so 2017 becomes 17, while a period of five or more digits is left as
                    // is.
                    if (period > (int) template.PeriodType.Value)
                    {
                        int recodePeriod = template.WsrBody.RecodePeriod(period);
                        if (recodePeriod != period)
                        {
                            period = recodePeriod;
                        }
                        else
                        {
                            string periodStr = period.ToString("0000");
                            if (periodStr.Length == 4)
                            {
                                period = Int32.Parse(periodStr.Substring(2, 2));
                            }
                        }
                    }
                }
            }

            // The query matches on the possibly recoded period but on the protocol's original OKPO
            // and template code, across all templates that have that code.
            IList<ReportDocument> reports = context.Session.CreateCriteria<ReportDocument>("report")
                .CreateAlias("Template", "template")
                .CreateAlias("Organization", "org")
                .Add(Restrictions.Eq("report.PeriodNumber", period))
                .Add(Restrictions.Eq("org.Okpo", okpo))
                .Add(Restrictions.Eq("template.Code", templateCode))
                .List<ReportDocument>();

            if (reports.Count >= 1)
            {
                string file = protocol.Title.File;
                // Everything from the first "__" on is dropped. A protocol file "abc__2" therefore
                // matches a report whose file name starts with "abc".
                if (file.Contains("__"))
                {
                    file = file.Split(new[] { "__" }, StringSplitOptions.None)[0];
                }
                foreach (ReportDocument rep in reports)
                {
                    // The first report in query order whose file name starts with the prefix is
                    // taken. If there is no such report, null is returned even though the other
                    // criteria matched.
                    if (rep.ReportFileName.StartsWith(file))
                    {
                        report = rep;
                        break;
                    }
                }
            }
            return report;
        }
    }
}
