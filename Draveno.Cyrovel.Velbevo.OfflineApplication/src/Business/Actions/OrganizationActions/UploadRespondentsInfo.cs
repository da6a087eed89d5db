/*
 * Imports organizations from a universal data exchange description file and the data file it
 * names, inserting or updating each record by OKPO code. Prepare asks for the description file and
 * hands its path to Run as the argument. Run loads the rows, warns about organization fields the
 * file lacks, and looks up which OKPO codes already exist. It then shows a load dialog with counts
 * and an optional text report. Only after that dialog is confirmed does
 * TryMergeOrganizationsInfoWithDb write the rows, reporting progress and errors through OnStep and
 * OnError.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions.MasterDetail;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Data;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Configuration;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.ThirdPartyTools;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Windows;
using UniversalDataExchangeFormat;
using UniversalDataExchangeFormat.Format;
using UniversalDataExchangeFormat.Serialization;
using File = System.IO.File;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Actions.OrganizationActions
{
	[Action(ActionCode = "UploadRespondentsInfo", Text = "Загрузка информации о респондентах", ToolTip = "Загрузка информации о респондентах", DocumentType = typeof(Organization), ImagePath = "Draveno.Cyrovel.Velbevo.OfflineApplication.Resources.Images.Toolbar.OrganizationUploadRespInfo.png")]
	internal class UploadRespondentsInfo : ProgressActionBase
	{
		/// <summary>
		/// Created on first access through the OpenFileDialog property and reused by later runs of
		/// the same action instance.
		/// </summary>
		private OpenFileDialog _openFileDialog;

		/// <summary>
		/// Returns false when the action cannot run, the dialog is cancelled or no file name was
		/// chosen. On true, argument holds the chosen path, which Run reads back with ToString.
		/// </summary>
		protected override bool Prepare(ref object argument)
		{
			if (!EnsureActionCanBeExecuted())
				return false;

			var dialog = OpenFileDialog;

			if (dialog.ShowDialog() != DialogResult.OK)
			{
				return false;
			}

			if (string.IsNullOrEmpty(dialog.FileName))
			{
				ShowErrorMessage("Файл описания выгрузки не найден.");
				return false;
			}

			argument = dialog.FileName;

			return true;
		}

		protected override object Run(object argument)
		{
			try
			{
				UdefObject udef;
				UdefRow[] udefRows;

				var start = DateTime.Now;
				// Stays null unless the user picks the reset button; null tells the merge to leave
				// those fields untouched.
				IEnumerable<string> clearRespondentAttributeCode = null;

				var respondentsDescFilePath = argument.ToString();

				if (TryCreateUdefObject(respondentsDescFilePath, out udef, out udefRows))
				{
					var usedForUploadColumns = Organization.GetAdditionalInfoFieldsCache().Select(c => new
					{
						Code = c.RespondentAttributeCode,
						Name = c.Name
					}).Concat(Organization.MainInfoFields.Select(c => new
					{
						Code = c.RespondentAttributeCode,
						Name = c.Description
					})).ToList();


					// A field counts as missing when it has a code and no column has the same
					// code, compared ignoring case. Fields without a code are never reported.
					var missingMandatoryFields = usedForUploadColumns.Where(_ => !string.IsNullOrEmpty(_.Code) && !udef.Columns.Any(c => _.Code.Equals(c.KspCode, StringComparison.OrdinalIgnoreCase))).ToList();
					if (missingMandatoryFields.Any())
					{

						var message =
							string.Format("В загружаемом каталоге отсутствуют некоторые из полей организации:\r\n\r\n{0}.\r\n\r\nНажмите «Сохранить значения полей» для сохранения текущих значений указанных полей.\r\nДля сброса значений указанных полей нажмите «Сбросить значения полей».",
								string.Join(",\r\n", missingMandatoryFields.Select(c => "\"" + c.Name + "\"").ToArray()));
						var res = FlexibleMessageBox.Show(
							new FlexibleMessageBoxFormEx()
							{
							   BUTTON_TEXTS = new Dictionary<FlexibleMessageBox.FlexibleMessageBoxForm.ButtonID, string>()
							   			{
							   				{FlexibleMessageBox.FlexibleMessageBoxForm.ButtonID.YES, "Сохранить значения полей"},
							   				{FlexibleMessageBox.FlexibleMessageBoxForm.ButtonID.NO, "Сбросить значения полей"},
							   			}
							},
							null, message, "Загрузка справочника респондентов из файла",
							MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
						// No is the reset button, and the missing codes are later written as empty
						// values on every imported organization.
						if (res == DialogResult.No)
						{
							clearRespondentAttributeCode = missingMandatoryFields.Select(_ => _.Code).ToList();
						}
					}
					IList<Organization> orgExistsInDb = null;
					// Both columns are matched by exact code. If either is absent, First throws
					// and the outer catch turns the exception into the returned message.
					var okpoColumn = udef.Columns.First(c => c.KspCode == "Entity/Okpo/Main");
					var nameColumn = udef.Columns.First(c => c.KspCode == "Entity/ShortName");
					using (var dbContext = Database.Instance.CreateContext())
					{
						// Rows with an empty or non-string OKPO are left out of the lookup, so the
						// dialog counts them as new.
						var existsInDbOrgOkpoArray = udefRows.Select(c => c[okpoColumn] as string).Where(c => !string.IsNullOrEmpty(c)).ToArray();
						orgExistsInDb = dbContext.GetByOkpo(existsInDbOrgOkpoArray);
					}
					// Counts derive from the row total: with 10 rows and 3 organizations returned
					// by GetByOkpo, the dialog shows 10 in total, 7 new and 3 updated.
					var form =
						new OrganizationLoadDialog(udefRows.Length,
														 udefRows.Length - orgExistsInDb.Count,
														 orgExistsInDb.Count);
					// The report is built only on request. It splits rows into new and updated by
					// a case-insensitive OKPO match against the organizations found earlier, and
					// lists each row as "OKPO name".
					form.ReportShow = () =>
										{
											var text = string.Format("\r\nДата: {0:dd.MM.yyyy}\r\n\r\n" +
												"###Всего организаций в файле: {1} ###\r\n" +
												"###Новых организаций: {2} ###\r\n" +
												"Список новых организаций: \r\n{3}\r\n\r\n" +
												"###Обновленных организаций: {4} ###\r\n" +
												"Список обновленных организаций: \r\n{5}\r\n\r\n"
								, DateTime.Now
								, udefRows.Length
								, udefRows.Length - orgExistsInDb.Count
								, string.Join(",\r\n",
											  udefRows.Where(
												  @_ =>
												  !orgExistsInDb.Any(
													  db => db.Okpo.Equals(@_[okpoColumn] as string, StringComparison.OrdinalIgnoreCase)))
												  .Select(c => new
															   {
																   Okpo = c[okpoColumn] as string,
																   Name = c[nameColumn]
															   }).Select(c => string.Format("{0} {1}", c.Okpo, c.Name)).ToArray())
								, orgExistsInDb.Count
								, string.Join(",\r\n",
											  udefRows.Where(
												  @_ =>
												  orgExistsInDb.Any(
													  db => db.Okpo.Equals(@_[okpoColumn] as string, StringComparison.OrdinalIgnoreCase)))
												  .Select(c => new
															   {
																   Okpo = c[okpoColumn] as string,
																   Name = c[nameColumn]
															   }).Select(c => string.Format("{0} {1}", c.Okpo, c.Name)).ToArray()));

											// The report goes to the local application data folder
											// and is named with the configured TogsNumber and the
											// date as ddMMyyyy. WriteAllText overwrites an earlier
											// report from the same day, and Process.Start opens
											// the file with its default program.
											var reportPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), string.Format("Отчёт о загрузке справочника организаций {0}_{1}.txt", OfflineConfiguration.Default.TogsNumber, DateTime.Now.ToString("ddMMyyyy", System.Globalization.CultureInfo.InvariantCulture)));
											File.WriteAllText(reportPath, text);
											System.Diagnostics.Process.Start(reportPath);
										};
					if (form.ShowDialog() == DialogResult.OK)
					{

						// The merge returns false if any row failed, which selects the message
						// about errors. Elapsed time is measured from the start of Run, including
						// the time the dialogs were open.
						var result = TryMergeOrganizationsInfoWithDb(udef, udefRows, clearRespondentAttributeCode);

						Master.RefreshCollectionView();

						return !result
							? string.Format("Загрузка завершена с ошибками. Время выполнения {0:g}.",
											   DateTime.Now - start)
							: string.Format("Загрузка успешно выполнена. Время выполнения {0:g}.", DateTime.Now - start);

					}
					return "Загрузка не выполнена.";
				}

				return "Загрузка не выполнена.";
			}

			catch (Exception ex)
			{
				return string.Format("Произошла ошибка при загрузке: '{0}'.", ex.Message);
			}
		}

		public override void CheckCanDo(MasterDetailActionContext context)
		{
			SetCanDo(context.DocumentType == typeof(Organization));
		}

		/// <summary>
		/// Reads the description, then finds the data file it names in the same folder and loads
		/// all rows into memory. Each failure is reported through OnError or a message box and
		/// yields false.
		/// </summary>
		private bool TryCreateUdefObject(string respondentsDescFilePath, out UdefObject udef, out UdefRow[] udefRows)
		{
			udef = null;
			udefRows = null;

			System.IO.Stream stream = null;
			try
			{
				if (!TryOpenFile(respondentsDescFilePath, out stream))
				{
					return false;
				}

				// Only SerializationException is treated as a format error here; other reader
				// exceptions propagate to Run's catch. The finally block closes the description
				// stream on every path.
				udef = UdefObject.ReadDescription(stream);
			}
			catch (System.Runtime.Serialization.SerializationException)
			{
				OnError(string.Format("Файл '{0}' не соответствует универсальному формату обмена данными.", respondentsDescFilePath), 0);
				return false;
			}
			finally
			{
				if (stream != null)
				{
					stream.Dispose();
				}
			}

			if (string.IsNullOrEmpty(udef.FileName))
			{
				OnError("В файле описания выгрузки не задано имя файла данных.", 0);
				return false;
			}

			var respondentsDataFileName = CorrectRespondentsDataFileName(udef.FileName);
			// The data file is resolved against the description's folder: for C:\in\desc.xml
			// naming rows.txt, the path becomes C:\in\rows.txt.
			var respondentsDataFilePath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(respondentsDescFilePath), respondentsDataFileName);

			System.IO.Stream dataStream = null;
			try
			{
				// Opens and immediately closes the data file, so a missing or unreadable file is
				// reported by TryOpenFile before parsing starts.
				if (!TryOpenFile(respondentsDataFilePath, out dataStream))
				{
					return false;
				}
			}
			finally
			{
				if (dataStream != null)
				{
					dataStream.Dispose();
				}
			}

			try
			{
				// GetDataEnumerable gets a factory that opens the data file itself. ToArray forces
				// every row to be read here, so parse errors are caught below rather than during
				// the merge.
				udefRows = UdefRow.GetDataEnumerable(udef, () =>
							{
								System.IO.Stream stream1;
								TryOpenFile(respondentsDataFilePath, out stream1);
								return stream1;
							}).ToArray();
			}
			catch (Exception ex)
			{
				OnError(
					string.Format(
						"Ошибка чтения данных из файла '{0}': структура файла, содержащего данные, не соответствует формату выгрузки. {1}",
						respondentsDataFilePath, ex), 0);
				return false;
			}

			return true;
		}





		private OpenFileDialog OpenFileDialog
		{
			get
			{
				return _openFileDialog ?? (_openFileDialog = new OpenFileDialog
															 {
																 Title = "Выберите файла описания выгрузки данных по организациям",
																 Filter = "Файл описания выгрузки (*.xml)|*.xml",
																 RestoreDirectory = true
															 });
			}
		}

		private void ShowErrorMessage(string message, Exception ex = null)
		{
			UI.Helpers.UserNotifications.ShowErrorMessage(message, "Загрузка информации о респондентах", ex);
		}

		private string CorrectRespondentsDataFileName(string fileName)
		{
			return fileName;
		}

		/// <summary>
		/// Returns true with an open read-only stream that the caller must dispose. For security
		/// errors, a missing file or directory, an overlong path and other IO errors, it shows a
		/// specific message and returns false with a null stream. Any other exception type
		/// propagates. The specific IO exceptions are caught before their base IOException.
		/// </summary>
		private bool TryOpenFile(string filePath, out System.IO.Stream stream)
		{
			stream = null;
			try
			{
				stream = new System.IO.FileStream(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read);
				return true;
			}
			catch (System.Security.SecurityException ex)
			{
				ShowErrorMessage(string.Format("Нет прав для доступу к файлу '{0}'", filePath), ex);
			}
			catch (System.IO.FileNotFoundException ex)
			{
				ShowErrorMessage(string.Format("Файл '{0}' не найден", filePath), ex);
			}
			catch (System.IO.DirectoryNotFoundException ex)
			{
				ShowErrorMessage(string.Format("Файл '{0}' не найден: '{1}'", filePath, ex.Message), ex);
			}
			catch (System.IO.PathTooLongException ex)
			{
				ShowErrorMessage(string.Format("Путь к файлу '{0}' слишком длинный", filePath), ex);
			}
			catch (System.IO.IOException ex)
			{
				ShowErrorMessage(string.Format("Ошибка доступа к файлу '{0}': '{1}'", filePath, ex.Message), ex);
			}
			return false;
		}

		/// <summary>
		/// Each row gets its own database context and save, so a failing row is reported and
		/// skipped while earlier rows stay saved. Returns false if the columns cannot be determined
		/// or any row failed. An exception outside the row loop is reported with progress 1.
		/// </summary>
		private bool TryMergeOrganizationsInfoWithDb(UdefObject udef, UdefRow[] udefRows, IEnumerable<string> clearRespondentAttributeCode = null)
		{
			bool withErr = false;
			try
			{
				UdefColumn okpoColumn;
				IEnumerable<UdefColumn> usedForUploadColumns;
				if (!TryDefineUsedForUploadColumns(udef, out okpoColumn, out usedForUploadColumns))
					return false;

				uint rowNum = 1;

				// Progress is rowNum divided by RowsCount from the description: row 3 of 10
				// reports 0.3.
				double scale = udef.RowsCount;

				foreach (var udefRow in udefRows)
				{
					var okpo = udefRow.TryGetValue(okpoColumn) as string;

					try
					{
						// A row without an OKPO cannot be matched, so it is marked as failed and
						// skipped. rowNum is advanced here because continue bypasses the increment
						// at the end of the loop.
						if (string.IsNullOrEmpty(okpo))
						{
							OnStep(string.Format("В строке № {0} не задан код ОКПО.", rowNum), rowNum / scale);
							OnError(
								string.Format("В строке № {0} не задан код ОКПО.", rowNum), rowNum / scale);
							withErr = true;
							rowNum++;
							continue;
						}
						using (var dbContext = Database.Instance.CreateContext())
						{
							// An existing organization with this OKPO is updated; otherwise a new
							// one is filled and saved.
							var org = (dbContext.GetByOkpo(okpo) ?? new Organization());

							foreach (var column in usedForUploadColumns)
							{
								switch (column.KspCode)
								{
									// Columns with this code are skipped without writing any
									// value.
									case "Entity/Department/NsiId":
										break;
									default:
										{
											// A missing or non-string cell becomes an empty
											// string.
											var value = udefRow.TryGetValue(column) as string ?? string.Empty;

											switch (column.KspCode)
											{
												// An empty head OKPO aborts this organization with a
												// FormatException. A differing head OKPO marks the
												// organization as a child and stores the head code.
												case "Entity/Okpo/UL":
													{
														if (string.IsNullOrEmpty(value))
														{
															throw new System.FormatException(
																string.Format("Для организации [{0}] не задан 'ОКПО головной организации'", okpo));
														}
														//Если ОКПО головной ОО совпадает с ОКПО ОО – устанавливается признак «Головная ОО»
														if (value == okpo)
														{
															org.UpdateOrInsertNotMultipleFieldValue("is_child_org", "0");
														}
														else
														{
															org.UpdateOrInsertNotMultipleFieldValue("is_child_org", "1");
															org.UpdateOrInsertNotMultipleFieldValue("head_org_okpo", value);
														}
													}
													break;
												// The cell is split on commas, validated and stored
												// as a multi-value field. Invalid codes abort this
												// organization with the validator's message; the
												// monopoly marks below follow the same pattern.
												case "EntityValue/SetOfServiceMark":
													{
														var field = Organization.GetAdditionalFieldCodeToFieldMap()["service_attr_codes"];
														var codes = Organization.ParseEnumStringCodes(value, ',');
														string message = null;
														if (!Organization.CheckServiceAttributeCodesAreValid(codes, out message))
														{
															throw new System.FormatException(string.Format("Ошибка обработки кодов служебных признаков '{0}': {1}", value, message));
														}
														org.SetMultipleFieldValues(field, codes);
													}
													break;
												case "EntityValue/SetOfSubjectNaturalMonopolyMark":
													{
														var field = Organization.GetAdditionalFieldCodeToFieldMap()["prizprinestmon"];
														var codes = Organization.ParseEnumStringCodes(value, ',');
														string message = null;
														if (!Organization.CheckMonopolyMarkCodesAreValid(codes, out message))
														{
															throw new System.FormatException(string.Format("Ошибка обработки признаков субъекта естественных монополий '{0}': {1}", value, message));
														}
														org.SetMultipleFieldValues(field, codes);
													}
													break;
												default:
													// Any other column is written as a single value to
													// the field with the matching respondent attribute
													// code.
													org.UpdateOrInsertFieldValueByRespondentAttributeCode(column.KspCode, new[] { value });
													break;
											}
										}
										break;
								}
							}
							//обновляем старые поля значениями по умолчанию
							if (clearRespondentAttributeCode != null)
							{
								// Every organization, new or existing, receives an empty value
								// list for each field the user chose to reset.
								foreach (var respondentAttributeCode in clearRespondentAttributeCode)
								{
									org.UpdateOrInsertFieldValueByRespondentAttributeCode(respondentAttributeCode, new string[]{});
								}
							}
							org.Save(dbContext.Session);

							dbContext.SaveChanges();
						}
						OnStep(string.Format("Загрузка организации [{0}] успешно выполнена", okpo), rowNum / scale);
					}
					catch (System.FormatException ex)
					{
						// Validation failures are logged with their message only, while other
						// exceptions are logged in full. In both cases the row is marked failed
						// and the loop continues with the next row.
						OnStep(string.Format("Ошибка при загрузке организации [{0}]", okpo), rowNum / scale);

						OnError(string.Format("Ошибка при загрузке организации [{0}]: {1}{2}", okpo, ex.Message, System.Environment.NewLine), rowNum / scale);
						withErr = true;
					}
					catch (Exception ex)
					{
						OnStep(string.Format("Ошибка при загрузке организации [{0}]: {1}", okpo, ex.Message), rowNum / scale);

						OnError(string.Format("Ошибка при загрузке организации [{0}]: {1}{2}", okpo, ex, System.Environment.NewLine), rowNum / scale);
						withErr = true;
					}

					rowNum++;
				}
			}
			catch (Exception ex)
			{
				OnError("Ошибка при загрузке организаций: " + ex, 1);
			}

			return !withErr;
		}

		/// <summary>
		/// Takes the first column coded as the main OKPO and collects each column that
		/// CheckColumnCanBeUploaded accepts. The list is assigned to the out parameter before it is
		/// filled. Without an OKPO column, an error box is shown and false is returned.
		/// </summary>
		private bool TryDefineUsedForUploadColumns(UdefObject udef, out UdefColumn okpoColumn, out IEnumerable<UdefColumn> uploadedColumns)
		{
			okpoColumn = null;
			var names = new Set<string>(new[] { "Okpo", "ShortName", "MailAddress", "PackageNum" });
			foreach (var field in Organization.GetAdditionalInfoFieldsCache())
			{
				names.Add(field.Name);
			}

			var uploadableColumns = new List<UdefColumn>();
			uploadedColumns = uploadableColumns;
			foreach (var column in udef.Columns)
			{
				if (okpoColumn == null && column.KspCode == "Entity/Okpo/Main")
				{
					okpoColumn = column;
				}

				if (CheckColumnCanBeUploaded(column))
				{
					uploadableColumns.Add(column);
				}
			}

			if (okpoColumn == null)
			{
				ShowErrorMessage(
					"В файле выгрузки отсутствует колонка с кодом ОКПО организации.");
				return false;
			}

			return true;
		}

		/// <summary>
		/// A lazily built cache of importable respondent attribute codes, shared by all instances.
		/// </summary>
		static UniversalDataExchangeFormat.Set<string> s_uploadableRespondentAttributeCodes;

		/// <summary>
		/// Accepts only columns whose Type equals the default columntype. The code set is built on
		/// the first call and then reused, so it reflects the application mode at that moment.
		/// Outside TogsSpec mode, the service attribute, head OKPO and child flag fields are
		/// excluded, and fields without a respondent attribute code are never added.
		/// </summary>
		public static bool CheckColumnCanBeUploaded(UdefColumn column)
		{
			if (column.Type != default(columntype))
				return false;

			if (s_uploadableRespondentAttributeCodes == null)
			{
				s_uploadableRespondentAttributeCodes = new Set<string>(new[] { "Entity/Okpo/Main", "Entity/ShortName", "Entity/Contacts/AddressFact/Full", "Velbevo/DefaultPackage" });
				foreach (var field in Organization.GetAdditionalInfoFieldsCache())
				{
					if (OfflineConfiguration.Default.Mode == OfflineApplicationMode.TogsSpec || (field.Code != "service_attr_codes" && field.Code != "head_org_okpo" && field.Code != "is_child_org"))
					{
						if (!string.IsNullOrEmpty(field.RespondentAttributeCode))
							s_uploadableRespondentAttributeCodes.Add(field.RespondentAttributeCode);
					}
				}
			}

			return s_uploadableRespondentAttributeCodes.Contains(column.KspCode);
		}
	}
}
