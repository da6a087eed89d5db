/*
 * Exports a set of organizations to two files that share one base name: an XML description of the
 * columns and a CSV with one row per organization, both built with the UdefObject and UdefRow
 * types. UnloadRespondentsToFile asks before overwriting files that already exist. It then adds
 * fixed columns plus every additional field that has a respondent attribute code, fills the rows
 * and deletes both files if writing fails. ValidateRespondents is a separate check that runs only
 * in TogsSpec mode. It stops at the first group of checks that fails and reports it through the
 * main window. EnumerateDownloadableAdditionalFields is used by both the export and the
 * validation, so both work on the same field set for the current mode.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using OfflineApplication.Business.Validation;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Data;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Helpers.String;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Configuration;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model.ViewModel;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Helpers;
using UniversalDataExchangeFormat.Format;
using UniversalDataExchangeFormat.Models;
using UniversalDataExchangeFormat.Serialization;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Misc
{
    /// <summary>
    ///     Класс, представляющий методы выгрузки информации о респондентах.
    /// </summary>
    public static class UnloadRespondents
    {
        /// <summary>
        /// Caption for every error window that ValidateRespondents shows.
        /// </summary>
        private const string UserNotificationWindowCaption = "Выгрузка информации о респондентах";
        /// <summary>
        /// Column type passed to each AddColumn call in the export.
        /// </summary>
        private const columntype UsedColumnType = columntype.MANAGED_DEFAULT;
        /// <summary>
        /// Placed between the TOGS number and the optional code, period and date parts of the base
        /// file name.
        /// </summary>
        private const string FileName = "_resp_";

        /// <summary>
        /// Codes of additional fields that are exported only in TogsSpec mode; in any other mode
        /// EnumerateDownloadableAdditionalFields skips them even when they have a respondent
        /// attribute code.
        /// </summary>
        private static List<string> TogsSpecModeFieldsToExport = new List<string>
                                                                     {
                                                                         "service_attr_codes",
                                                                         "prizprinestmon",
                                                                         "head_org_okpo",
                                                                         "is_child_org"
                                                                     };

        /// <summary>
        ///     Выгружает информацию о респондентах в указанное хранилище.
        /// </summary>
        /// <param name="context">Объект контекста данных.</param>
        /// <param name="organizations">Организации, информацию о которых необходимо выгрузить.</param>
        /// <param name="folderPath">Папка-назначение.</param>
        /// <param name="togsNumber">Номер ТОГС субъекта.</param>
        /// <param name="okud">ОКУД года.</param>
        /// <param name="code">Код формы.</param>
        /// <param name="period">Период.</param>
        public static void UnloadRespondentsToFile(OfflineDbSessionContext context,
                                                   ICollection<OrganizationViewModel> organizations, string folderPath,
                                                   string togsNumber, string okud = null, string code = null,
                                                   PeriodViewModel period = null)
        {
            // The prefix comes from the configured TOGS number, not from the togsNumber argument;
            // the argument goes only into the description and the NsiId column. For example, with
            // configured number "45", code "12" and period 4 of year Y, the name is
            // "45_resp_12_4_Y_" followed by today's date as ddMMyyyy. Without a code or period it
            // is "45_resp_" plus the date.
            string fileBaseName = OfflineConfiguration.Default.TogsNumber
                                  + FileName
                                  + (code == null ? string.Empty : code + "_")
                                  + (period == null ? string.Empty : period.PeriodNumber + "_")
                                  + (period == null ? string.Empty : period.Year + "_")
                                  + DateTime.Now.Date.ToString("ddMMyyyy");
            // The XML holds the column description and the CSV holds the rows; the same base name
            // ties the two files together.
            string udefFileName = fileBaseName + ".xml";
            string udefFilePath = Path.Combine(folderPath, udefFileName);
            string csvFileName = fileBaseName + ".csv";
            string csvFilePath = Path.Combine(folderPath, csvFileName);

            // The check runs before anything is written, so it only finds files left by an earlier
            // export with the same name parts on the same day.
            bool udefExists = File.Exists(udefFilePath);
            bool csvExists = File.Exists(csvFilePath);

            if (udefExists || csvExists)
            {
                // When both files exist the caption and text are plural; otherwise the text says
                // whether the description file or the data file exists and names only that file.
                string confirmCaption = udefExists && csvExists ? "Файлы будут перезаписаны" : "Файл будет перезаписан";
                string confirmText = null;

                if (udefExists && csvExists)
                    confirmText = string.Format(
                        @"В папке ""{0}"" существуют файлы описания ""{1}"" и данных ""{2}"". При выполнении операции файлы будут перезаписаны. Вы уверены, что хотите продолжить?", folderPath, udefFileName, csvFileName);
                else
                    confirmText = string.Format(
                        @"В папке ""{0}"" существует файл {1} ""{2}"". При выполнении операции файл будет перезаписан. Вы уверены, что хотите продолжить?",
                        folderPath, udefExists ? "описания" : "данных",
                        udefExists ? udefFileName : csvFileName);

                // The message box is shown on the calling thread; any answer other than Yes
                // returns without writing anything.
                var result = System.Windows.Forms.MessageBox.Show(confirmText, confirmCaption, System.Windows.Forms.MessageBoxButtons.YesNo,
                                                  System.Windows.Forms.MessageBoxIcon.Question);

                if (result != System.Windows.Forms.DialogResult.Yes)
                    return;
            }

            // The period is optional and the description gets null without it. The description
            // below also gets the CSV file name, the organization count and the OKUD. A non-empty
            // OKUD is parsed as an int and padded to seven digits, so "123" becomes "0000123". A
            // non-numeric OKUD throws before any file is written.
            UdefPeriod udefPeriod = period != null
                                        ? new UdefPeriod
                                              {
                                                  Year = period.Year,
                                                  PeriodName = period.PeriodFriendlyName,
                                                  PeriodType = (int) period.PeriodType,
                                                  PeriodNumber = period.PeriodNumber
                                              }
                                        : null;

            // Создаем объект субъекта исходного файла с данными в соответствующем формате
            UdefObject udefObject = new UdefObject
                (
                    "Выгрузка информации о респондентах из off-line",
                    DateTime.Now,
                    Path.ChangeExtension(fileBaseName, "csv"),
                    organizations.Count,
                    code, String.IsNullOrEmpty(okud) ? null : int.Parse(okud).ToString("0000000"),
                    udefPeriod, togsNumber
                );

            // Добавляем колонки
            udefObject.AddColumn(UsedColumnType, "Entity/ShortName", null, "ShortName", UdefDataType.STRING);
            // Rows are later filled by looking columns up by this code (the second argument)
            // through GetDataColumnByKspCodeOrNull, so the strings used here and in the row loop
            // must match.
            udefObject.AddColumn(UsedColumnType, "Entity/Okpo/Main", null, "Okpo", UdefDataType.STRING);
            udefObject.AddColumn(UsedColumnType, "Entity/Contacts/AddressFact/Full", null, "MailAddress",
                                 UdefDataType.STRING);

            // Из базы доподачи получаем дополнительные настраиваемые
            //  поля. Если для поля установлен верный код респондента,
            //  то добавляем его в выгружаемый xml файл
            IEnumerable<AdditionalInfoField> downloadableFields = EnumerateDownloadableAdditionalFields();
            // Adds one column per downloadable field, keyed by its RespondentAttributeCode and
            // titled by its Name. The order of the AddColumn calls sets the column order: the
            // three fixed columns, then the additional fields, then NsiId and PackageNum.
            foreach (AdditionalInfoField field in downloadableFields)
            {
                udefObject.AddColumn(UsedColumnType, field.RespondentAttributeCode, null, field.Name,
                                     UdefDataType.STRING);
            }

            // Every row gets the togsNumber argument in this column, not the configured number
            // used in the file name.
            udefObject.AddColumn(UsedColumnType, "Entity/Department/NsiId", null, "Номер ТОГС (код НСИ)", UdefDataType.STRING);
            udefObject.AddColumn(UsedColumnType, "Velbevo/DefaultPackage", null, "PackageNum", UdefDataType.STRING);

            // Заполняем таблицу данными
            List<UdefRow> udefRows = new List<UdefRow>();
            // Every organization gets exactly one row, even when some of its values are missing;
            // the row is built over the description's columns.
            foreach (OrganizationViewModel organization in organizations)
            {
                UdefRow row = new UdefRow(udefObject.Columns);

                row[udefObject.GetDataColumnByKspCodeOrNull("Entity/Okpo/Main")] = organization.Okpo;
                row[udefObject.GetDataColumnByKspCodeOrNull("Entity/ShortName")] = organization.ShortName;
                row[udefObject.GetDataColumnByKspCodeOrNull("Entity/Contacts/AddressFact/Full")] = organization.MailAddress;
                row[udefObject.GetDataColumnByKspCodeOrNull("Entity/Department/NsiId")] = togsNumber;

                // downloadableFields is a lazy iterator, so each pass for each organization calls
                // GetAdditionalInfoFieldsCache again and checks the mode again.
                foreach (AdditionalInfoField field in downloadableFields)
                {
                    // An empty or missing head_org_okpo falls back to the organization's own OKPO,
                    // so an organization with Okpo "111" and no head organization exports "111" in
                    // that column.
                    if (field.Code == "head_org_okpo"
                        && string.IsNullOrEmpty(organization.GetAdditionalFieldValueOrNull(field.Code) as string))
                    {
                        row[udefObject.GetDataColumnByKspCodeOrNull(field.RespondentAttributeCode)]
                            = organization.Okpo;
                    }
                    else if (!field.Multiple)
                        row[udefObject.GetDataColumnByKspCodeOrNull(field.RespondentAttributeCode)]
                            = organization.GetAdditionalFieldValueOrNull(field.Code);

                    else
                    {
                        // A multi-valued field is read from the database context by organization
                        // Id and field Id, and its values are joined with ','. If the context
                        // returns null or an empty array, the cell is not set.
                        var values = context.GetValuesByOrganizationId(organization.Id, field.Id);
                        if (values != null && values.Length > 0)
                            row[udefObject.GetDataColumnByKspCodeOrNull(field.RespondentAttributeCode)]
                                = Organization.FormatEnumStringCodes(values, ',');
                    }
                }

                // Set last, after the additional fields, matching the column order.
                row[udefObject.GetDataColumnByKspCodeOrNull("Velbevo/DefaultPackage")] = organization.PackageNum;

                udefRows.Add(row);
            }

            // Сохраняем данные в файл
            try
            {
                // FileMode.Create truncates any existing file; the description is written first,
                // then the data.
                using (var stream = new FileStream(udefFilePath, FileMode.Create))
                    UdefObject.WriteDescription(udefObject, stream);

                using (var stream = new FileStream(csvFilePath, FileMode.Create))
                    UdefRow.WriteData(udefObject, stream, udefRows.ToArray());
            }
            catch (Exception)
            {
                // On any failure both files are deleted, including files that existed before and
                // were confirmed for overwrite. throw then rethrows the original exception to the
                // caller.
                if (File.Exists(udefFilePath))
                    File.Delete(udefFilePath);
                if (File.Exists(csvFilePath))
                    File.Delete(csvFilePath);

                throw;
            }
        }

        /// <summary>
        ///     Проверяет данные респондентов на корректность.
        /// </summary>
        /// <param name="organizations">Данные респондентов.</param>
        /// <returns>Результат проверки <c>true</c>, если данные корректны и <c>false</c> в противном случае.</returns>
        public static bool ValidateRespondents(ICollection<OrganizationViewModel> organizations)
        {
            // In any mode other than TogsSpec the method returns true without checking anything.
            if (OfflineConfiguration.Default.Mode == OfflineApplicationMode.TogsSpec)
            {
                string fieldList;

                // The checks run in this order: required fields, field validators, unique OKPO,
                // configured TOGS number, then OKATO against the TOGS number. The first failing
                // stage shows its message and returns false.
                if (!CheckRequiredFieldsAreFilled(organizations, out fieldList))
                {
                    // Invoke runs the notification on the thread that owns the master control and
                    // waits for the delegate to finish before the method returns.
                    Program.MainWindow.MasterDetail.CurrentView.MasterControl.Invoke(new Action(() =>
                        UserNotifications.ShowScrollableErrorMessage(
                            "Для выполнения операции необходимо заполнить обязательные поля для нижеперечисленных организаций:" +
                            Environment.NewLine + fieldList,
                            UserNotificationWindowCaption)));
                    return false;
                }

                // Errors for all organizations are collected before anything is shown, so one
                // window lists every invalid organization.
                var validationMsgBuilder = new System.Text.StringBuilder();

                foreach (OrganizationViewModel organization in organizations)
                {
                    ValidationResult validationResult = ValidateOrganizationDownloadableFields(organization);

                    if (validationResult.Status != ValidationStatus.Valid)
                    {
                        validationMsgBuilder.AppendFormat(
                            "Невозможно выгрузить респондента [{0}] {1}:" + Environment.NewLine, organization.Okpo,
                            organization.ShortName);
                        foreach (ValidationError error in validationResult.Errors)
                            validationMsgBuilder.AppendLine(error.Message);

                        // A blank line separates one organization's errors from the next.
                        validationMsgBuilder.AppendLine();
                    }
                }

                if (validationMsgBuilder.Length > 0)
                {
                    Program.MainWindow.MasterDetail.CurrentView.MasterControl.Invoke(new Action(() =>
                        UserNotifications.ShowScrollableErrorMessage(validationMsgBuilder.ToString(),
                                                                     UserNotificationWindowCaption)));
                    return false;
                }

                // Groups the organizations by Okpo and keeps each value that occurs more than
                // once. For example, OKPO values "1", "1" and "2" give the list ["1"].
                var orgWithNotUniqueOkpo =
                    organizations.GroupBy(c => c.Okpo).Where(c => c.Count() > 1).Select(c => c.Key).ToList();

                if (orgWithNotUniqueOkpo.Any())
                {
                    Program.MainWindow.MasterDetail.CurrentView.MasterControl.Invoke(new Action(() =>
                        UserNotifications.ShowScrollableErrorMessage(
                            "Существуют организация с одинаковым значением ОКПО {0}.".Fmt(
                                orgWithNotUniqueOkpo.Select(c => c.Wrap("'")).JoinString(", ")),
                            UserNotificationWindowCaption)));
                    return false;
                }
                
                var togsCode = OfflineConfiguration.Default.TogsNumber;

                // Unlike the other messages here, this one is shown directly on the calling thread
                // rather than through Invoke.
                if (string.IsNullOrEmpty(togsCode))
                {
                    UserNotifications.ShowErrorMessage(
                        "Для выполнения операции необходимо заполнить поле \"Номер ТОГС (код НСИ)\" в общих настройках приложения.",
                        UserNotificationWindowCaption, null);
                    return false;
                }

                foreach (OrganizationViewModel org in organizations)
                {
                    // Both the okato and the okato_reg values are passed; a value that is missing
                    // or is not a string becomes a null entry.
                    var okatos = new[]
                                     {
                                         org.GetAdditionalFieldValueOrNull("okato") as string,
                                         org.GetAdditionalFieldValueOrNull("okato_reg") as
                                         string
                                     };

                    string validateError;
                    // A non-empty string from ValidateOkatoByTogsNumber is the error text. The
                    // first organization that fails ends the loop.
                    if (!string.IsNullOrEmpty(validateError = Organization.ValidateOkatoByTogsNumber(okatos, togsCode)))
                    {
                        Program.MainWindow.MasterDetail.CurrentView.MasterControl.Invoke(new Action(() =>
                            UserNotifications.ShowErrorMessage(
                                "Невозможно выгрузить организацию '{0}' c ОКПО '{1}'.\r\n{2}".Fmt(org.ShortName, org.Okpo, validateError),
                                UserNotificationWindowCaption, null)));
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Builds one line for each organization that has unfilled required fields. The delegates
        /// give AreRequiredFieldsFilled the short name, the OKPO and any additional field value by
        /// code. Returns true only when no organization has a gap.
        /// </summary>
        private static bool CheckRequiredFieldsAreFilled(IEnumerable<OrganizationViewModel> organizations, out string errorMessage)
        {
            errorMessage = null;
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            foreach (OrganizationViewModel org in organizations)
            {
                string[] notFilledFieldNames;
                if (!Organization.AreRequiredFieldsFilled<OrganizationViewModel>(org,
                    delegate(OrganizationViewModel o)
                    {
                        return o.ShortName;
                    },
                    delegate(OrganizationViewModel o)
                    {
                        return o.Okpo;
                    },
                    delegate(OrganizationViewModel o, string fieldCode)
                    {
                        return o.GetAdditionalFieldValueOrNull(fieldCode) as string;
                    },
                    out notFilledFieldNames))
                {
                    // Each line ends with ";" plus Environment.NewLine; the unfilled field names
                    // are quoted and joined as 'a','b'.
                    sb.AppendFormat("[{0}] {1} - незаполненные поля: {2};" + Environment.NewLine, org.Okpo,
                        org.ShortName, "'" + string.Join("','", notFilledFieldNames) + "'");
                }
            }

            if (sb.Length == 0)
                return true;

            // убираем последнюю точку с запятой и добавляем точку
            sb.Remove(sb.Length - 3, 3);
            // The Remove before this line cuts the last three characters, ";" plus the
            // two-character Windows newline, so a text ending in "'b';\r\n" ends in "'b'." after
            // the append.
            sb.Append(".");

            errorMessage = sb.ToString();

            return false;
        }

        /// <summary>
        /// Checks the three main fields and each downloadable additional field, collecting every
        /// error into one result instead of stopping at the first.
        /// </summary>
        private static ValidationResult ValidateOrganizationDownloadableFields(OrganizationViewModel org)
        {
            ValidationResult result = new ValidationResult();

            ValidateMainField("Okpo", "ОКПО", org.Okpo, result);
            ValidateMainField("ShortName", "Наименование", org.ShortName, result);
            ValidateMainField("MailAddress", "Почтовый адрес организации", org.MailAddress, result);

            IEnumerable<AdditionalInfoField> downloadableFields = EnumerateDownloadableAdditionalFields();

            foreach (AdditionalInfoField field in downloadableFields)
            {
                ValidateAdditionalField(field.Code, field.Name, org.GetAdditionalFieldValueOrNull(field.Code) as string, result);
            }

            return result;
        }

        /// <summary>
        /// A field without a validator is not checked. A non-empty string from ValidateValue
        /// becomes an Error entry labelled with fieldDescr.
        /// </summary>
        private static void ValidateMainField(string fieldName, string fieldDescr, string fieldValue,
                                              ValidationResult result)
        {
            IValueValidator validator = Organization.CreateFieldValidator(fieldName);

            if (validator != null)
            {
                string error = validator.ValidateValue(fieldValue);

                if (!string.IsNullOrEmpty(error))
                    result.AddError(new ValidationError(error, fieldDescr, ValidationStatus.Error));
            }
        }

        /// <summary>
        /// Same rule as ValidateMainField, but the validator is looked up by
        /// "AdditionalInfoFieldValue" together with the field code.
        /// </summary>
        private static void ValidateAdditionalField(string additionalFieldCode, string additionalFieldDescr, string fieldValue, ValidationResult result)
        {
            var validator = Organization.CreateFieldValidator("AdditionalInfoFieldValue", additionalFieldCode);

            if (validator != null)
            {
                string error = validator.ValidateValue(fieldValue);

                if (!string.IsNullOrEmpty(error))
                    result.AddError(new ValidationError(error, additionalFieldDescr, ValidationStatus.Error));
            }
        }

        /// <summary>
        /// Yields only fields with a non-empty RespondentAttributeCode. In TogsSpec mode it yields
        /// all of them; in other modes it yields only those whose code is not in
        /// TogsSpecModeFieldsToExport.
        /// </summary>
        private static IEnumerable<AdditionalInfoField> EnumerateDownloadableAdditionalFields()
        {
            foreach (AdditionalInfoField field in Organization.GetAdditionalInfoFieldsCache())
            {
                if (string.IsNullOrEmpty(field.RespondentAttributeCode))
                    continue;

                if (OfflineConfiguration.Default.Mode == OfflineApplicationMode.TogsSpec || !TogsSpecModeFieldsToExport.Contains(field.Code))
                {
                    yield return field;
                }
            }
        }
    }
}
