/*
 * Represents an organization stored through NHibernate, with its OKPO, name, mail, comment, parent
 * and child organizations, reports and a set of additional field values. Additional values are
 * read and written through two indexers and the multiple-field methods, and a multiple field is
 * kept as several AdditionalInfoFieldValue entries numbered by OrderIndex.
 * LoadAdditionalFieldsFromReport copies a report's title items into these values. Save runs
 * Validate, then writes the organization and each value and flushes the session. OKPO is padded
 * with zeros whenever it is set or searched, and the queries compare it cast to Int64.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Net.Mail;
using System.Text.RegularExpressions;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Misc;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;
using Iesi.Collections.Generic;
using NHibernate;
using NHibernate.Criterion;
using NHibernate.SqlCommand;
using NHibernate.Util;
using OfflineApplication.Business.Validation;
using OfflineApplication.Business.Validation.Validators;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Data;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business
{
    /// <summary>
    /// Представляет организацию из БД, которая заполняет отчетные формы
    /// В БД это юридическое лицо или индивидуальный предприниматель
    /// </summary>
    public class Organization : DocumentObjectBase, IValidatable
    {
        #region Константы

        /// <summary>
        /// One to 14 digits and nothing else; values padded by GetFullLengthOkpo stay within this
        /// range.
        /// </summary>
        private const string OKPO_PATTERN = @"^[0-9]{1,14}$";
        /// <summary>
        /// The whole group is optional, so an empty string passes as well as 2 to 11 digits.
        /// </summary>
        private const string OKATO_PATTERN = @"^([0-9]{2,11})?$";
        /// <summary>
        /// Two digits, then an optional dot with two digits, then an optional dot with one or two
        /// digits: "01", "01.11", "01.11.1" and "01.1" match, "1.11" does not.
        /// </summary>
        private const string OKVED_PATTERN = @"^([0-9]{2})(\.[0-9]{2}){0,1}(\.[0-9]{1,2}){0,1}$";

        private const string OKPO_ERROR_MESSAGE = "Значение в поле ОКПО должно состоять только из цифр. Допускается от 1 до 14 цифр. Рекомендуется 10-12.";
        /// <summary>
        /// Field code looked up with this[string] in Validate and compared with extendedKey in
        /// GetFieldValidator; the OKVED code below is used the same way, but for a multiple field.
        /// </summary>
        private const string OKATO_FIELD_NAME = "okato";
        private const string OKATO_ERROR_MESSAGE = "Код ОКАТО должен содержать только цифры, от 2 до 11 знаков (включая лидирующие нули).";
        private const string OKVED_FIELD_NAME = "okved";
        private const string OKVED_ERROR_MESSAGE = "Код ОКВЭД должен содержать только цифры и точки, от 2 до 8 знаков, в формате xx.xx.xx.";
        private const string SHORTNAME_EMPTY_ERROR_MESSAGE = "Наименование организации не может быть пустым";

        #endregion
        #region Поля
        /// <summary>
        /// Идентификатор организации
        /// </summary>
        public int OrganizationId { get; protected set; }

        /// <summary>
        /// Ссылка на родительскую организацию
        /// </summary>
        public Organization ParentOrganization { get; set; }

        #region Поля с жесткой структурой

        /// <summary>
        /// ОКПО организации
        /// </summary>
        public string Okpo
        {
            get { return _okpo; }
            // Every assignment is normalized, so "123" is stored as "00000123".
            set { _okpo = GetFullLengthOkpo(value); }
        }

        /// <summary>
        /// Наименование организации
        /// </summary>
        public string ShortName { get; set; }

        /// <summary>
        /// Адрес электронной почты
        /// </summary>
        public string MailAddress { get; set; }

        /// <summary>
        /// Комментарий
        /// </summary>
        public string Comment { get; set; }
        #endregion

        /// <summary>
        /// Дополнительные сведения об организации в виде "поле - значение"
        /// </summary>
        public virtual Iesi.Collections.Generic.ISet<AdditionalInfoFieldValue> AdditionalInfoFieldValues { get; set; }

        /// <summary>
        /// Отчеты организации
        /// </summary>
        public Iesi.Collections.Generic.ISet<ReportDocument> Reports { get; set; }

        /// <summary>
        /// Дочерние филиалы, отделы и прочие подразделы организации
        /// </summary>
        public Iesi.Collections.Generic.ISet<Organization> ChildOrganizations { get; set; }
        #endregion

        #region Доп. поля
        /// <summary>
        /// Получает или задает значение дополнительного поля организации
        /// </summary>
        /// <param name="fld">Дополнительное поле</param>
        /// <returns>Значение поля fld</returns>
        /// <remarks>Поле не должно иметь признака множественности</remarks>
        public string this[AdditionalInfoField fld]
        {
            get
            {
                // Null comes back both when the set is missing and when no entry has Field == fld;
                // for a multiple field the first match in set enumeration order is returned.
                if (AdditionalInfoFieldValues == null)
                {
                    return null;
                }
                foreach (AdditionalInfoFieldValue fldVal in AdditionalInfoFieldValues)
                {
                    if (fldVal.Field == fld)
                    {
                        return fldVal.Value;
                    }
                }
                return null;
            }
            set
            {
                // Only single-value fields may be set here; multiple fields go through
                // SetMultipleFieldValues, which keeps their order.
                if (fld.Multiple)
                {
                    throw new ArgumentException("Установка множественного поля");
                }
                AdditionalInfoFieldValue foundValue = null;
                foreach (AdditionalInfoFieldValue fldVal in AdditionalInfoFieldValues)
                {
                    if (fldVal.Field == fld)
                    {
                        foundValue = fldVal;
                        break;
                    }
                }
                // When no entry exists a new one is created, linked back to this organization and
                // added to the set; assigning null keeps the entry with a null Value rather than
                // removing it.
                if (foundValue == null)
                {
                    AdditionalInfoFieldValues.Add(foundValue = new AdditionalInfoFieldValue() { Field = fld, Organization = this });
                } 
                foundValue.Value = value;
            }
        }

        /// <summary>
        /// Возвращает значение дополнительного поля по его коду.
        /// Старайтесь использовать по возможности объект AdditionalInfoField, а не строковый код, 
        /// т.к. во втором случае сравнивается код поля у каждого значения
        /// </summary>
        public AdditionalInfoFieldValue this[string fldCode]
        {
            get
            {
                // Returns the entry itself, not its text, so callers can read Field and
                // OrderIndex; matching is by Field.Code, and for a multiple field one of its
                // entries comes back.
                if (AdditionalInfoFieldValues == null)
                {
                    return null;
                }
                foreach (AdditionalInfoFieldValue fldVal in AdditionalInfoFieldValues)
                {
                    if (fldVal.Field.Code == fldCode)
                    {
                        return fldVal;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Получает список значений для заданного множественного поля
        /// </summary>
        /// <param name="field">Дополнительное поле</param>
        /// <returns>Список значений, хранящихся в заданном поле</returns>
        public IList<string> GetMultipleFieldValues(AdditionalInfoField field)
        {
            // Values come back in set enumeration order; OrderIndex is not used to sort them.
            if (!field.Multiple)
            {
                throw new ArgumentException("Поле должно иметь признак множественности", "field");
            }
            List<string> result = new List<string>();
            foreach (AdditionalInfoFieldValue value in AdditionalInfoFieldValues)
            {
                if (value.Field == field)
                {
                    result.Add(value.Value);
                }
            }
            return result;
        }

        /// <summary>
        /// Возвращает список значений для заданного множественного поля
        /// </summary>
        /// <param name="fieldCode">Код дополнительного поля</param>
        /// <returns>Список значений, хранящихся в заданном поле</returns>
        /// <remarks>Старайтесь использовать по возможности метод GetMultipleFieldValues(AdditionalInfoField field), а не строковый код,
        /// т.к. в данном случае поиск значений производится путем перебора всех полей организации</remarks>
        public IList<string> GetMultipleFieldValues(string fieldCode)
        {
            // Unlike the overload above, the Multiple flag is not checked, and a code with no
            // entries gives an empty list; Validate reads OKVED values this way.
            if (fieldCode == null)
            {
                throw new ArgumentNullException("fieldCode");
            }
            List<string> result = new List<string>();
            foreach (AdditionalInfoFieldValue value in AdditionalInfoFieldValues)
            {
                if (value.Field.Code == fieldCode)
                {
                    result.Add(value.Value);
                }
            }
            return result;
        }

        /// <summary>
        /// Устанавливает список значений для заданного множественного поля
        /// </summary>
        /// <param name="field">Поле, для которого устанавливаем значение. Должно иметь признак множественности</param>
        /// <param name="values">Список значений</param>
        public void SetMultipleFieldValues(AdditionalInfoField field, IList<string> values, ISession session)
        {
            // Old entries of the field are deleted in the session and removed from the set; the
            // new entries are only added to the set and are written when Save saves each value.
            if (!field.Multiple)
            {
                throw new ArgumentException("Поле должно иметь признак множественности", "field");
            }
            // Entries are collected first and removed after the loop, because removing from the
            // set while enumerating it would break the enumeration.
            List<AdditionalInfoFieldValue> savedValues = new List<AdditionalInfoFieldValue>();
            foreach (AdditionalInfoFieldValue value in AdditionalInfoFieldValues)
            {
                if (value.Field == field)
                {
                    savedValues.Add(value);
                    session.Delete(value);
                }
            }
            AdditionalInfoFieldValues.RemoveAll(savedValues);
            // OrderIndex is the position in values, so ["a", "b"] become entries with indexes 0
            // and 1; an empty list just clears the field.
            for (int i = 0; i < values.Count; i++)
            {
                string val = values[i];
                AdditionalInfoFieldValues.Add(new AdditionalInfoFieldValue
                {
                    Field = field,
                    OrderIndex = i,
                    Value = val,
                    Organization = this
                });
            }
        }
        #endregion

        #region Методы
        /// <summary>
        /// Загружает поля организации из отчета
        /// </summary>
        /// <param name="reportDocument">Выгруженный отчет</param>
        public void LoadAdditionalFieldsFromReport(ReportDocument reportDocument)
        {
            // The set is created if missing because the indexer setter and SetMultipleFieldValues
            // add to it without checking.
            if (AdditionalInfoFieldValues == null)
            {
                AdditionalInfoFieldValues = new HashedSet<AdditionalInfoFieldValue>();
            }
            IList<AdditionalInfoField> fields = Database.Instance.GetAll<AdditionalInfoField>();
            // A title item named "name" replaces ShortName; without it the current name is kept.
            if (reportDocument.WsrBody.TitleItems.GetByName("name") != null)
            {
                ShortName = reportDocument.WsrBody.TitleItems.GetByName("name").Value;
            }
            // Every field from the database is compared with every title item by code. A single
            // field takes each match through the indexer, so the last matching item wins; a
            // multiple field collects all matches in item order.
            foreach (AdditionalInfoField field in fields)
            {
                List<string> multipleValues = new List<string>();
                foreach (var fldValue in reportDocument.WsrBody.TitleItems)
                {
                    if (field.Code == fldValue.Name)
                    {
                        if (!field.Multiple)
                        {
                            this[field] = fldValue.Value;
                        }
                        else
                        {
                            // Values of a multiple field are collected from all matching title
                            // items and stored together after the loop.
                            multipleValues.Add(fldValue.Value);
                        }
                    }
                }
                // Old values of a multiple field are replaced only when the report has at least
                // one item for it, so a field absent from the report keeps what it had.
                if (multipleValues.Count > 0)
                {
                    SetMultipleFieldValues(field, multipleValues, Database.Instance.Session);
                }
            }
        }
        #endregion

        #region Переопределения

        /// <summary>
        /// Validation runs on the same session before anything is written, and any status other
        /// than Valid aborts with the collected errors. The organization is saved before its
        /// values, one Flush then sends all pending changes in that session, and the changed event
        /// is raised last.
        /// </summary>
        public override void Save()
        {
            ISession session = Database.Instance.Session;
            ValidationResult result = Validate(session);
            if (result.Status != ValidationStatus.Valid)
            {
                throw new ValidationFailedException(result.GetErrorMessage(), result.Status, result.Errors);
            }
            session.Save(this);
            foreach (AdditionalInfoFieldValue value in AdditionalInfoFieldValues)
            {
                session.Save(value);
            }
            session.Flush();
            invokeChanged(new DocumentObjectChangedEventArgs());
        }
        #endregion

        #region Статические методы
        /// <summary>
        /// Returns the input unchanged when it is null, empty, longer than 14 characters or not a
        /// number; otherwise the number is padded with leading zeros to the smallest of 8, 10, 12
        /// or 14 digits that fits the input length.
        /// </summary>
        public static string GetFullLengthOkpo(string okpo)
        {
            long longOkpo;
            if (string.IsNullOrEmpty(okpo) || okpo.Length > MAX_OKPO_LENGTH
                || !long.TryParse(okpo, out longOkpo))
            {
                return okpo;
            }

            int newLength = MAX_OKPO_LENGTH;

            // Example: "123456789" has 9 characters, so newLength is 10 and the result is
            // "0123456789"; 13 or 14 characters keep 14.
            if (okpo.Length <= 8)
            {
                newLength = 8;
            }
            else if (okpo.Length <= 10)
            {
                newLength = 10;
            }
            else if (okpo.Length <= 12)
            {
                newLength = 12;
            }

            // The all-zero custom format pads to at least newLength digits and restores zeros that
            // parsing dropped, so "00123" becomes "00000123".
            return longOkpo.ToString(new string('0', newLength));
        }

        public static Organization GetById(int id)
        {
            return Database.Instance.Load<Organization>(id);
        }

        public static Organization GetByOkpo(string okpo)
        {
            // The argument is padded like stored values, and the stored OKPO is cast to Int64 in
            // the query, so the match is numeric; the first of several matches is returned, or
            // null when there is none.
            okpo = GetFullLengthOkpo(okpo);
            IList<Organization> orgs = Database.Instance.Session.CreateCriteria(typeof(Organization))
                .Add(Restrictions.Eq(Projections.Cast(NHibernate.NHibernateUtil.Int64, Projections.Property("Okpo")), okpo)).List<Organization>();
            if (orgs == null || orgs.Count == 0)
            {
                return null;
            }
            return orgs[0];
        }
        #endregion
        
        #region Доп. поля и методы
        public int ParentOrganizationId
        {
            // Zero stands for no parent.
            get { return this.ParentOrganization == null ? 0 : this.ParentOrganization.OrganizationId; }
        }

        public string Password { get; set; }

        /// <summary>
        /// Возвращает текстовое представление в формате <ОКПО - Краткое Наименование>
        /// </summary>
        public override string ToString()
        {
            // For example "<00000123 - Name>".
            return string.Format("<{0} - {1}>", this.Okpo, this.ShortName);
        }
        #endregion

        #region Валидация
        /// <summary>
        /// Collects every error instead of stopping at the first, so the result lists all broken
        /// rules; the session is needed for the OKPO uniqueness query.
        /// </summary>
        public ValidationResult Validate(ISession session)
        {
            ValidationResult result = new ValidationResult();

            // Trim makes a name of only spaces count as empty.
            if (ShortName == null || string.IsNullOrEmpty(ShortName.Trim()))
            {
                result.AddError(new ValidationError(SHORTNAME_EMPTY_ERROR_MESSAGE, "ShortName", ValidationStatus.Error));
            }
            // A null Okpo is reported as an error, because Regex.IsMatch does not accept a null input.
            if (this.Okpo == null || !Regex.IsMatch(this.Okpo, OKPO_PATTERN))
            {
                result.AddError(new ValidationError(OKPO_ERROR_MESSAGE, "Okpo", ValidationStatus.Error));
            }
            else
            {
                // Looks for another organization with the same numeric OKPO, excluding this one by
                // id; while OrganizationId is still 0, every organization with that OKPO counts.
                IList found = session.CreateCriteria(typeof(Organization))
                    .SetProjection(Projections.Id())
                    .Add(Restrictions.Eq(Projections.Cast(NHibernate.NHibernateUtil.Int64, Projections.Property("Okpo")), this.Okpo))
                    .Add(Restrictions.Not(Restrictions.Eq("OrganizationId", this.OrganizationId))).List();
                if (found.Count > 0)
                {
                    result.AddError(new ValidationError("Организация с таким ОКПО уже существует", "Okpo", ValidationStatus.Error));
                }
            }
            //Проверка дополнительных полей
            AdditionalInfoFieldValue fldValue = this[OKATO_FIELD_NAME];
            // OKATO is checked only when an entry with that code exists, and an empty value passes
            // the pattern.
            if (fldValue != null && !Regex.IsMatch(fldValue.Value, OKATO_PATTERN))
            {
                result.AddError(new ValidationError(OKATO_ERROR_MESSAGE, OKATO_FIELD_NAME, ValidationStatus.Error));
            }
            // Each OKVED value is checked, but at most one error is added however many codes fail,
            // because the loop stops at the first.
            IList<string> codes = GetMultipleFieldValues(OKVED_FIELD_NAME);
            foreach (string code in codes)
            {
                if (!Regex.IsMatch(code, OKVED_PATTERN))
                {
                    result.AddError(new ValidationError(OKVED_ERROR_MESSAGE, OKVED_FIELD_NAME, ValidationStatus.Error));
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Also the upper bound of OKPO_PATTERN.
        /// </summary>
        const int MAX_OKPO_LENGTH = 14;
        


        /// <summary>
        /// Gives a validator for one field with the same format rules as Validate, without the OKPO
        /// uniqueness check; for AdditionalInfoFieldValues the field code comes from
        /// extendedKey.ToString(), and null is returned for names or codes that have no rule.
        /// </summary>
        public IValueValidator GetFieldValidator(string fieldName, object extendedKey)
        {
            switch (fieldName)
            {
                case "ShortName":
                    return new StringNotEmptyValidator(SHORTNAME_EMPTY_ERROR_MESSAGE);
                case "Okpo":
                    return new RegexValidator(OKPO_PATTERN, OKPO_ERROR_MESSAGE);
                case "AdditionalInfoFieldValues":
                    // The key is required because it selects the additional field.
                    if (extendedKey == null)
                    {
                        throw new ArgumentNullException("extendedKey");
                    }
                    switch (extendedKey.ToString())
                    {
                        case OKATO_FIELD_NAME:
                            return new RegexValidator(OKATO_PATTERN, OKATO_ERROR_MESSAGE);
                        case OKVED_FIELD_NAME:
                            return new RegexValidator(OKVED_PATTERN, OKVED_ERROR_MESSAGE);
                        default:
                            return null;
                    }
                default:
                    return null;
            }
        }
        #endregion

        private string _okpo;

        /// <summary>
        /// Конструктор по умолчанию
        /// </summary>
        public Organization()
        {
            // The set is created up front so the indexer setter and the multiple-field methods can
            // add values to a new organization.
            this.AdditionalInfoFieldValues = new HashedSet<AdditionalInfoFieldValue>();
        }

        /// <summary>
        /// Удаление организации
        /// </summary>
        public bool Remove()
        {
            // An organization that has reports is not deleted and false is returned; otherwise it
            // is deleted through Database and true is returned.
            if (this.Reports.Count > 0)
            {
                return false;
            }
            Database.Instance.Delete<Organization>(this);
            return true;
        }
    }
}
