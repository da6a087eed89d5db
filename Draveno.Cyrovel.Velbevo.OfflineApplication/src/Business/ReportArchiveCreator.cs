/*
 * Packs reports for upload into zip archives, one per organisation OKPO. CreateZipPackets first
 * filters the selection through message boxes: it excludes reports in bad states and, outside Rogs
 * mode, reports still unsigned after the user is offered the chance to sign them. createArchives
 * then asks for a folder if none was given, groups the remaining reports by OKPO and calls SaveZip
 * for each group. Each archive holds each report body as a .bin entry, followed by a
 * packageDescription.xml listing them. The result maps each archive path to its reports; null
 * means the user cancelled or nothing was left to send.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Configuration;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Data;
using Draveno.Cyrovel.Velbevo.Reports.Packages;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Misc;
using ICSharpCode.SharpZipLib.Zip;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business
{
    /// <summary>
    /// Работа с архивами
    /// </summary>
    public class ReportArchiveCreator
    {
        /// <summary>
        /// Создать архивы для отправки и разложить отчёты по этим архивов
        /// </summary>
        /// <param name="selectedReports"></param>
        /// <param name="folderForZip"></param>
        /// <param name="context"></param>
        public static IDictionary<string, IList<ReportDocument>> CreateZipPackets(IList<ReportDocument> selectedReports, string folderForZip, OfflineDbSessionContext context)
        {
            var mode = OfflineConfiguration.Default.Mode;
            var badReports = ReportHelper.GetBadReports(selectedReports);
            // A Cancel answer aborts the whole operation, while OK agrees to drop the bad reports,
            // which ExcludeBadReps removes below. No dialog appears when there are no bad reports.
            if (badReports.Count > 0 && MessageBox.Show(String.Format("Среди выбранных отчётов присутствуют отчёты, находящиеся в состоянии {0}. Их выгрузка в орган управлении статистикой невозможна. Исключить их из перечня подписываемых?",
                                                   ReportHelper.GetStateString(badReports)), "Выбраны отчёты, которые не могут быть переданы", MessageBoxButtons.OKCancel, MessageBoxIcon.Question)!= DialogResult.OK)
            {
                return null;
            }
            // Rogs mode skips the signing requirement entirely.
            if (mode != OfflineApplicationMode.Rogs)
            {
                var notSigned = ReportHelper.GetNotSignedReports(selectedReports);
                // если есть неподписанные отчёты (не отосланные и имеющие ошибки), что с ними делать - подписать или выйти?
                if (notSigned.Count > 0)
                {
                    var result = MessageBox.Show(String.Format("Среди выбранных отчётов присутствуют отчёты, находящиеся в состоянии  {0}. " +
                            "Перед отправкой их необходимо подписать ЭП. Подписать их сейчас? (неподписанные отчёты не войдут в пакет отправки)",
                            ReportHelper.GetStateString(notSigned)), "Подписать отчёты?",
                            MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                    // Yes signs the listed reports and then recounts, so only reports still
                    // unsigned afterwards are dropped. No drops all of them.
                    if (result == DialogResult.Cancel)
                    {
                        return null;
                    }
                    else if (result == DialogResult.Yes)
                    {
                        Actions.ReportActions.ReportSign.SignReportCollection(notSigned.ToArray(), context);
                        // для обновления состояния отчётов согласно подписанных документов
                        notSigned = ReportHelper.GetNotSignedReports(selectedReports);
                    }
                }
                badReports.AddRange(notSigned);
            }

            // Returns null rather than an empty map when every selected report was excluded.
            var reps = ReportHelper.ExcludeBadReps(selectedReports, badReports);
            if (reps.Count <= 0)
            {
                return null;
            }

            return createArchives(reps, folderForZip);
        }

        private static IDictionary<string, IList<ReportDocument>> createArchives(IEnumerable<ReportDocument> reps, string folderForZip)
        {
            // A null folder means the user is asked to choose one; cancelling that dialog returns
            // null.
            if (folderForZip == null)
            {
                using (var folderDialog = new FolderBrowserDialog())
                {
                    folderDialog.Description = "Выберите директорию для сохранения пакетов";
                    folderDialog.RootFolder = Environment.SpecialFolder.MyComputer;
                    if (folderDialog.ShowDialog() != DialogResult.OK)
                    {
                        return null;
                    }

                    folderForZip = folderDialog.SelectedPath;
                }
            }

            var output = new Dictionary<string, IList<ReportDocument>>();
            // For example, reports from organisations with OKPO A, B and A yield two archives, one
            // holding two reports and one holding one. Each path contains a new GUID, so the
            // dictionary keys do not collide.
            foreach (var rep in GroupReportsByOkpo(reps))
            {
                output.Add(SaveZip(rep.Key, folderForZip, rep.Value), rep.Value);
            }
            return output;
        }

        /// <summary>
        /// Разложить отчёты по ОКПО головных организаций
        /// </summary>
        /// <param name="reps"></param>
        /// <returns></returns>
        private static Dictionary<string, List<ReportDocument>> GroupReportsByOkpo(IEnumerable<ReportDocument> reps)
        {
            var result = new Dictionary<string, List<ReportDocument>>();
            foreach (var report in reps)
            {
                if (!result.ContainsKey(report.Organization.Okpo))
                {
                    result.Add(report.Organization.Okpo, new List<ReportDocument>());
                }
                result[report.Organization.Okpo].Add(report);
            }
            return result;
        }

        private static string SaveZip(string okpo, string rootPath, IEnumerable<ReportDocument> reps)
        {
            var newZipPath = CombineZipPath(okpo, rootPath);
            // FileMode.Create overwrites any existing file with the same name.
            using (Stream zipFile = new FileStream(newZipPath, FileMode.Create, FileAccess.ReadWrite))
            using (var zipStream = new ZipOutputStream(zipFile))
            {
                // Zip64 extensions are turned off, which keeps the archive in the classic zip
                // format; level 9 is the strongest compression.
                zipStream.UseZip64 = UseZip64.Off;
                zipStream.SetLevel(9);
                // The package id is a fresh GUID in "N" form, which is 32 hex digits without
                // hyphens.
                var packageDescription = new PackageDescription("1.0", "сдача отчетности ЕССО", Guid.NewGuid().ToString("N"));
                // The receiver is written only when TogsId is non-blank after trimming, whereas
                // the sender is always this group's OKPO.
                if (!String.IsNullOrEmpty(OfflineConfiguration.Default.TogsId))
                {
                    var receiverOkpo = OfflineConfiguration.Default.TogsId.Trim();
                    if (!string.IsNullOrEmpty(receiverOkpo))
                    {
                        packageDescription.SetReceiver("ТОГС", receiverOkpo);
                    }
                }
                packageDescription.SetSender("Респондент", okpo);
                packageDescription.SetTransactionType("отчет ЕССО");
                foreach (var rep in reps)
                {
                    AddReportToZip(zipStream, rep);
                    AddReportToDescription(packageDescription, rep);
                }
                // The description is written after all report entries, at a point where it lists
                // every report.
                AddDescriptionToZip(zipStream, packageDescription);
                // Finish writes the zip central directory before the streams are disposed.
                zipStream.Finish();
            }

            return newZipPath;
        }

        /// <summary>
        /// The name is STAT_, then the okpo, TogsId and a hyphenated GUID, each followed by an
        /// underscore, then the text of DocflowType.NormalDocument, an underscore, the text of
        /// DocflowTranType.Downloaded, and .zip. The GUID makes each name unique.
        /// </summary>
        private static string CombineZipPath(string okpo, string rootPath)
        {
            // собираем имя архива
            var newZipName = new StringBuilder("STAT_");
            newZipName.AppendFormat("{0}_", okpo);
            newZipName.AppendFormat("{0}_", OfflineConfiguration.Default.TogsId);
            newZipName.AppendFormat("{0}_", Guid.NewGuid());
            newZipName.AppendFormat("{0}_", DocflowType.NormalDocument);
            newZipName.Append(DocflowTranType.Downloaded);
            newZipName.Append(".zip");
            return Path.Combine(rootPath, newZipName.ToString());
        }

        private static void AddReportToDescription(PackageDescription packageDescription, ReportDocument report)
        {
            // The listed file name matches the .bin entry that AddReportToZip writes, and the
            // original file name records the .xml form of the report name.
            var entry = packageDescription.AddXmlDocument(report.ReportFileName, report.ReportFileName + ".bin", "отчет", false, false, null);
            entry.DocumentId = report.ReportFileName;
            entry.OriginalFileName = report.ReportFileName + ".xml";
        }

        private static void AddReportToZip(ZipOutputStream zipStream, ReportDocument report)
        {
            var zipBytes = report.Body;
            // A report without a body adds no entry to the archive.
            if (zipBytes == null)
            {
                return;
            }

            var zReportEntry = new ZipEntry(report.ReportFileName + ".bin");
            zReportEntry.Size = zipBytes.Length;
            zipStream.PutNextEntry(zReportEntry);
            zipStream.Write(zipBytes, 0, zipBytes.Length);
            zipStream.CloseEntry();
        }

        private static void AddDescriptionToZip(ZipOutputStream zipStream, PackageDescription packageDescription)
        {
            zipStream.PutNextEntry(new ZipEntry("packageDescription.xml"));
            var serializer = new XmlSerializer(typeof(PackageDescription));
            // CloseOutput is false so that disposing the writer leaves the zip stream open for
            // CloseEntry and the remaining archive writes.
            using (var writer = XmlWriter.Create(zipStream, new XmlWriterSettings
                {
                    Encoding = System.Text.Encoding.UTF8,
                    NewLineHandling = NewLineHandling.None,
                    CloseOutput = false
                }))
            {
                serializer.Serialize(writer, packageDescription);
            }
            zipStream.CloseEntry();
        }
    }
}
