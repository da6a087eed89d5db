/*
 * Builds a zip archive of report files for sending and wraps them with a generated package
 * description. Do collects the TOGS code, target directory and file-name option from a parameters
 * dialog, resolves the archive path, creates a temporary folder and subscribes the Done and Error
 * handlers, then runs the inherited save routine. That routine takes its target folder from
 * TryGetSaveFolderPathForReports and filters reports through IsValidReport, which checks OKATO
 * prefixes against the TOGS code. On Done, the saved XML files are zipped together with
 * packageDescription.xml. On either Done or Error, DeinitOperation unsubscribes the handlers and
 * deletes the temporary folder.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Configuration;
using Draveno.Cyrovel.Velbevo.OfflineApplication.MessageBoxEx;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Helpers;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.MasterDetail.WindowControls;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Windows;
using Draveno.Cyrovel.Velbevo.Reports;
using ICSharpCode.SharpZipLib.Zip;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Misc;
using System.Xml.Serialization;
using Draveno.Cyrovel.Velbevo.Reports.Packages;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions.ReportActions
{
	/// <summary>
	/// Сформировать архив для отправки
	/// </summary>
	[ActionAttribute("CreateArchiveForSend", "Сформировать архив для отправки", "Сформировать архив для отправки",
		typeof(ReportDocument), "Draveno.Cyrovel.Velbevo.OfflineApplication.Resources.Images.Toolbar.ReportCreateZip.png")
	]
	public class CreateArchiveForSend : SaveReportDocumentToFile
	{
		#region Fields

		/// <summary>
		/// Расширение файла архива для отправки
		/// </summary>
		private const string ArchiveExtension = "zip";

		/// <summary>
		/// Полный путь к директории с временными сохранёнными отчётами (для последующего сложения их в архив)
		/// </summary>
		private string _currSaveReportsTempFolderPath;
		/// <summary>
		/// Полный путь к формируемому архиву для отправки
		/// </summary>
		private string _archiveFilePath;
		/// <summary>
		/// Код НСИ ТОГС для выгрузки
		/// </summary>
		private string _togsNumber;
        /// <summary>
        /// Сохранять исходные имена
        /// </summary>
        private bool _withOriginalFilename;

		/// <summary>
		/// Имя реквизита Код ТОГС НСИ
		/// </summary>
		public const string TogsNumberFieldName = "Код НСИ ТОГС для выгрузки";

		/// <summary>
		/// Не генерировать сообщения об ОНК для всех отчетов с
		/// неподходящим ОКАТО
		/// </summary>
		private bool _excludeAllByOkato;

		#endregion

		#region ReportDocumentModelActionBase implementation
		
		#region ReportDocumentModelActionBase overrides

		/// <summary>
		/// Заголовок окон текущей операции
		/// </summary>
		protected override string WindowsCaption
		{
			get { return "Формирование архива для отправки"; }
		}
		

		/// <summary>
		/// Сообщение об окончании успешного завершения операции
		/// </summary>
		public override string DestinationMessage 
		{
			// _archiveFilePath is assigned in Do before saving starts, so the message names the
			// final archive path.
			get { return string.Format("Сформирован архив {0}", _archiveFilePath); }
		}

		/// <summary>
		/// Проверка отчета на валидность. В данном случае, проверяет соответствие ОКАТО респондента
		/// коду НСИ ТОГС для выгрузки
		/// </summary>
		/// <param name="report">Проверяемый отчет</param>
		/// <returns>true, если отчет валидный</returns>
		protected override bool IsValidReport(ReportDocument report)
		{
			// A missing okato or okato_reg attribute becomes an empty string, which then matches
			// none of the non-empty prefixes.
			string okato = report.Organization["okato"] != null 
				? report.Organization["okato"].Value 
				: string.Empty;
			string okatoReg = report.Organization["okato_reg"] != null 
				? report.Organization["okato_reg"].Value 
				: string.Empty;

			// The allowed prefix list defaults to the TOGS code itself, and an _okatoMap entry
			// replaces it rather than adding to it. For example, code "72" allows "7111", "7112",
			// "7113" and "7118", so an OKATO of "71120…" passes but "72…" does not. A code with no
			// map entry, such as "45", requires the OKATO to start with "45".
			var valid = new List<string> { _togsNumber };
			if (_okatoMap.ContainsKey(_togsNumber))
			{
				valid = _okatoMap[_togsNumber];
			}

			// A report fails only when neither okato nor okato_reg starts with any allowed prefix;
			// one matching field is enough.
			bool invalid = valid.All(prefix => !okato.StartsWith(prefix) && !okatoReg.StartsWith(prefix));
			if (invalid)
			{
				// Once the user picks YesToAll, later mismatches in the same run are excluded
				// without a prompt. Do resets this flag at the start of each run.
				if (!_excludeAllByOkato)
				{
					var result = MessageBoxEx.MessageBoxEx.ShowMessageBoxEx(
						string.Format(
							"Внимание! ОКАТО ({0}) респондента \"{1}\" с ОКПО {2} из отчета {3} \"{4}\" " +
							"{5} {6} г. не соответствует коду НСИ ({7}), указанному в реквизите \"{8}\". Отчёт будет исключен из выгрузки. " +
							"Продолжить формирование архива?",
							string.IsNullOrEmpty(okato) ? "не указано" : okato,
							report.Organization.ShortName,
							report.Organization.Okpo,
							report.Template.Okud,
                            report.Template.Name,
							Draveno.Cyrovel.Velbevo.Reports.Formatters.PeriodFormatter.GetPeriodForCaption(report.PeriodType, report.PeriodNumber),
							report.PeriodYear,
							_togsNumber,
							TogsNumberFieldName),
						WindowsCaption,
						MessageBoxExIcon.Question,
						MessageBoxExButtons.OkYesAllToNo);

					// Any result other than YesToAll or Cancel just excludes this report and lets
					// the run continue. Cancel throws to stop the whole operation.
					switch (result)
					{
						case MessageBoxExResult.YesToAll:
							_excludeAllByOkato = true;
							break;

						case MessageBoxExResult.Cancel:
							throw new Exception("Операция прервана пользователем");
					}
				}

				// The report is excluded whichever button was pressed, and also when no prompt was
				// shown.
				return false; //все-до-адын - отчёт не помещаем в архив
			}
			return true;
		}

		protected override bool ExcludeInvalidReport
		{
			get { return true; }
		}

        /// <summary>
        /// This value is filled from the parameters dialog in Do before the base save runs.
        /// </summary>
        protected override bool WithOriginalFilename
        {
            get { return _withOriginalFilename; }
        }

		#endregion

		/// <summary>
		/// Выполнить операцию
		/// </summary>
		public override void Do()
		{
			try
			{
				// The configured code only seeds the field; the dialog's value overwrites it. The
				// "exclude all" flag is cleared so a previous run's choice does not carry over.
				_togsNumber = OfflineConfiguration.Default.TogsNumber;
                _excludeAllByOkato = false;

				string dir = string.Empty;
				// The values are copied out of the dialog before the using block disposes it.
				using (var createArchiveParams = new CreateArchiveForSendParams())
				{
					if (createArchiveParams.ShowDialog() != DialogResult.OK)
					{
						return;
					}
					_togsNumber = createArchiveParams.TogsNumber;
					dir = createArchiveParams.Directory;
                    _withOriginalFilename = createArchiveParams.WithOriginalFileName;

					// The directory is created on demand. An empty directory means the user is
					// asked for a file through a save dialog instead.
					if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
					{
						Directory.CreateDirectory(dir);
					}
				}

				// This check comes after the dialog because the dialog can return an empty code,
				// and FormDefaultArchiveName would throw on it.
				if (string.IsNullOrEmpty(_togsNumber))
				{
					UserNotifications.ShowErrorMessage(
						"Для выполнения операции необходимо заполнить поле \"Номер ТОГС (код НСИ)\" в общих настройках приложения.",
						WindowsCaption);
					return;
				}

				// The default name is the TOGS code, yyMM, "00" and ".zip"; for example, code "72"
				// gives "72yyMM00.zip".
				string archiveName = FormDefaultArchiveName(_togsNumber) + "." + ArchiveExtension;

				if (string.IsNullOrEmpty(dir))
				{

					using (var dialog = CreateSaveFileDialog(archiveName))
					{
						if (dialog.ShowDialog(Program.MainWindow) != DialogResult.OK)
						{
							return;
						}
						_archiveFilePath = dialog.FileName;
						if (string.IsNullOrEmpty(_archiveFilePath))
						{
							throw new InvalidOperationException("Не выбран путь к формируемому архиву.");
						}
					}
				}
				else
				{
					// With a directory chosen, the default name is used without prompting. An
					// existing file there is deleted later, in the Done handler.
					_archiveFilePath = Path.Combine(dir, archiveName);
				}

				// InitOperation must run before saving. TryGetSaveFolderPathForReports throws
				// without the temporary folder, and Done and Error would have no handlers.
				InitOperation();
				SaveReportsAsync();
			}
			catch (Exception ex)
			{
				UserNotifications.ShowScrollableErrorMessage(ex.Message, WindowsCaption);
			}
		}

		#endregion

		#region SaveReportsAsync -> Done

		/// <summary>
		/// Обработка успешного завершения выгрузки/сохранения отчётов/архива (т.е. выгрузка/сохранение выполнились без ошибок).
		/// </summary>
		private void OnSaveReportsAsyncDone(object sender, ActionProgressDoneEventArgs e)
		{
			// Only *.xml files from the temporary folder are packed. If there are none, no archive
			// is written and only an information message is shown.
			string[] reportPackFiles = Directory.GetFiles(_currSaveReportsTempFolderPath, "*.xml");
			if (reportPackFiles.Length > 0)
			{
				try
				{
					// The old archive is deleted first because File.OpenWrite does not truncate.
					// Without this, a shorter new zip would keep trailing bytes from the old file.
					if (File.Exists(_archiveFilePath))
					{
						File.Delete(_archiveFilePath);
					}
				}
				catch (Exception ex)
				{
					throw new Exception(string.Format("Не удалось удалить файл {0}", _archiveFilePath), ex);
				}

				// Each package gets a new GUID in "N" format (32 hex digits, no hyphens). The
				// sender is the TOGS code and the receiver is fixed at "00".
				PackageDescription packageDescription = new PackageDescription("1.0", "сдача отчетности ЕССО", Guid.NewGuid().ToString("N"));
				packageDescription.SetSender("ТОГС", _togsNumber);
				packageDescription.SetTransactionType("отчет ЕССО");
				packageDescription.SetReceiver("ТОГС", "00");
				packageDescription.Extensions = new object[]
                                                    {
                                                        new SpecPackageExtension { Created = DateTime.Now.ToUniversalTime(), ReportsCount = reportPackFiles.Length }
                                                    };

				using (var stream = File.OpenWrite(_archiveFilePath))
				{
					// Zip64 is turned off so the archive stays in the classic zip format. Level 9
					// is the strongest compression.
					using (var zipStream = new ZipOutputStream(stream) { UseZip64 = UseZip64.Off })
					{
						zipStream.SetLevel(9);

						foreach (string filePath in reportPackFiles)
						{
							string zipFileName = Path.GetFileName(filePath);
							byte[] fileBuf = File.ReadAllBytes(filePath);
							// Entries use only the file name, so the archive is flat, and each
							// entry's size is set before its bytes are written.
							zipStream.PutNextEntry(new ZipEntry(zipFileName) { Size = fileBuf.Length });
							zipStream.Write(fileBuf, 0, fileBuf.Length);
							zipStream.CloseEntry();
							// Each report is listed in the package description under the same name
							// as its zip entry.
							packageDescription.AddXmlDocument(zipFileName, zipFileName, "отчет", false, false);
						}

						var serializer = new XmlSerializer(typeof(PackageDescription));
						// The description file is written into the temporary folder after the
						// GetFiles call, so it is not among reportPackFiles.
						string packageDescriptionFilePath = Path.Combine(_currSaveReportsTempFolderPath, "packageDescription.xml");

						using (var packageDescriptionFile = new FileStream(packageDescriptionFilePath, FileMode.Create, FileAccess.Write))
						{
							// UTF-8 encoding is used. CloseOutput is false because the enclosing
							// using already closes the FileStream.
							var xmlWriteSettings = new XmlWriterSettings { Encoding = Encoding.UTF8, NewLineHandling = NewLineHandling.None, CloseOutput = false };
							using (var xmlWriter = XmlWriter.Create(packageDescriptionFile, xmlWriteSettings))
							{
								serializer.Serialize(xmlWriter, packageDescription);
							}
						}

						// The description is read back and stored as the last entry, after all the
						// reports.
						byte[] descrBuff = File.ReadAllBytes(packageDescriptionFilePath);
						zipStream.PutNextEntry(new ZipEntry("packageDescription.xml") { Size = descrBuff.Length });
						zipStream.Write(descrBuff, 0, descrBuff.Length);
						zipStream.CloseEntry();

						// Finish writes the zip central directory before the streams are closed.
						zipStream.Finish();
					}
				}

				// This handler may run off the UI thread, so the message box is marshalled through
				// the master control's Invoke.
				Program.MainWindow.MasterDetail.CurrentView.MasterControl.Invoke(new Action(() =>
					UserNotifications.ShowInformationMessage("Формирование архива успешно выполнено.", WindowsCaption)
				));
			}
			else
			{
				Program.MainWindow.MasterDetail.CurrentView.MasterControl.Invoke(new Action(() =>
					UserNotifications.ShowInformationMessage("Ни один отчёт не был выгружен.", WindowsCaption)
				));
			}
			
			// Both branches end here, which unsubscribes the handlers and removes the temporary
			// folder along with its files.
			DeinitOperation();
		}

		/// <summary>
		/// Обработка ошибки при асинхронном сохранении.
		/// </summary>
		private void OnSaveReportsAsyncError(object sender, ActionProgressStepEventArgs args)
		{
			// The text is captured into a local before the Invoke lambda uses it.
			string msg = args.Text;
			Program.MainWindow.MasterDetail.CurrentView.MasterControl.Invoke(new Action(() =>
				UserNotifications.ShowScrollableErrorMessage(msg, WindowsCaption)
			));

            DeinitOperation();
        }
		
		#endregion

		#region Helpers methods

		private void InitOperation()
		{
			InitSaveReportsTempFolderPath();

			Error += OnSaveReportsAsyncError;
			Done += OnSaveReportsAsyncDone;
		}

		/// <summary>
		/// Unsubscribing keeps handlers from piling up when the same action instance runs again;
		/// otherwise one Done event would build the archive several times.
		/// </summary>
		private void DeinitOperation()
		{
			DeinitSaveReportsTempFolderPath();

			Error -= OnSaveReportsAsyncError;
			Done -= OnSaveReportsAsyncDone;
		}

		private void InitSaveReportsTempFolderPath()
		{
			// The folder name comes from the current time under the system temp path, formatted
			// dd_MM_yyyy__HH_mm_ss_FF. FF adds fractional seconds only when they are non-zero.
			_currSaveReportsTempFolderPath = Path.Combine(Path.GetTempPath(), DateTime.Now.ToString("dd_MM_yyyy__HH_mm_ss_FF", CultureInfo.InvariantCulture));
			Directory.CreateDirectory(_currSaveReportsTempFolderPath);
		}

		private void DeinitSaveReportsTempFolderPath()
		{
			// The null check makes repeated cleanup harmless, and the recursive delete also
			// removes packageDescription.xml.
			if (_currSaveReportsTempFolderPath != null)
			{
				if (Directory.Exists(_currSaveReportsTempFolderPath))
				{
					Directory.Delete(_currSaveReportsTempFolderPath, true);
				}
				_currSaveReportsTempFolderPath = null;
			}
		}

		/// <summary>
		/// This redirects the inherited save into the temporary folder and always returns true, but
		/// only after InitOperation has run.
		/// </summary>
		protected override bool TryGetSaveFolderPathForReports(out string folderPath)
		{
			if (string.IsNullOrEmpty(_currSaveReportsTempFolderPath))
			{
				throw new InvalidOperationException("Не инициализирована временная директория для отчётов");
			}
			folderPath = _currSaveReportsTempFolderPath;
			return true;
		}

		/// <summary>
		/// This calls the inherited Do, because this class's own Do override is the user-facing
		/// entry point.
		/// </summary>
		private void SaveReportsAsync()
		{
			base.Do();
		}

		#endregion

        /// <summary>
        /// Возвращает имя архива по умолчанию: код ТОГС, yyMM и 00
        /// </summary>
        /// <param name="togsNumber">Код ТОГС из общих настроек</param>
        /// <returns></returns>
        private static string FormDefaultArchiveName(string togsNumber)
        {
            if (string.IsNullOrEmpty(togsNumber))
            {
                throw new ArgumentNullException("togsNumber");
            }
            // The name is the code followed by yyMM in invariant culture and the literal "00".
            return string.Format("{0}{1}00", togsNumber, DateTime.Now.ToString("yyMM", CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Создаёт диалог для сохранения архива для отправки в указанном месте
        /// </summary>
        private static SaveFileDialog CreateSaveFileDialog(string saveFileDefaultName)
        {
            if (string.IsNullOrEmpty(saveFileDefaultName))
            {
                throw new ArgumentNullException("saveFileDefaultName");
            }
            // The filter shows only *.zip files, and the proposed default name is pre-filled.
            return new SaveFileDialog
            {
                Title = "Укажите имя файла",
                Filter = string.Format("Архив (*.{0})|*.{0}", ArchiveExtension),
                FileName = saveFileDefaultName
            };
        }

        /// <summary>
        /// Мапа подходящих ОКАТО по коду НСИ ТОГС
        /// </summary>
        private readonly Dictionary<string,  List<string>> _okatoMap = new Dictionary<string, List<string>>()
            {
                {  "71", new List<string>() { "710", "712", "714" } },
                {  "72", new List<string>() { "7111", "7112", "7113", "7118" } },
                {  "74", new List<string>() { "7114", "7115", "7116", "7117" } },
                {  "100", new List<string>() { "74" } }
            };
    }
}
