/*
 * Keeps a respondent organization record: a few main properties (name, OKPO, mail address,
 * comment, package number) plus a set of AdditionalInfoFieldValue rows, each tied to an
 * AdditionalInfoField definition that is loaded once from the database into static caches. Values
 * come in by field object, field code, main property name, respondent attribute code or report
 * title items. All of these paths end in the indexers, SetMultipleFieldValues or the plain
 * property setters. Validate checks the name, the OKPO format and its uniqueness, then each listed
 * additional field against a regex validator chosen by CreateFieldValidator, and Save throws
 * instead of persisting unless the result is Valid. Static helpers check required fields, check
 * code lists against two fixed dictionaries, and check OKATO prefixes against the TOGS number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Data;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Helpers.String;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Model;
using NHibernate.Criterion;
using OfflineApplication.Business.Validation;
using OfflineApplication.Business.Validation.Validators;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model;
using Draveno.Cyrovel.Velbevo.Reports;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business
{
    /// <summary>
    /// Организация
    /// </summary>
    public class Organization : DocumentObjectBase, IValidatable
    {
        #region Константы

        /// <summary>
        /// The TOGSOKATO pairs are read by ValidateOkatoByTogsNumber. A TOGS number matching a TOGS
        /// pattern requires at least one OKATO that starts with the paired OKATO value, so TOGS
        /// "13" needs an OKATO beginning with "11".
        /// </summary>
        public const string TOGSOKATO_TOGS_PATTERN1 = @"^(" + "13" + @")$";

        public const string TOGSOKATO_OKATO_PATTERN1 = @"11";

        /// <summary>
        /// TOGS "72" and "74" both require the prefix "71". The anchors keep longer numbers such as
        /// "720" from matching.
        /// </summary>
        public const string TOGSOKATO_TOGS_PATTERN2 = @"^(" + "72" + @"|" + "74" + @")$";

        public const string TOGSOKATO_OKATO_PATTERN2 = @"71";

        /// <summary>
        /// Only "100" itself matches, and it requires the prefix "74". This rule is placed before
        /// pattern 3 in the rule array, and the order matters because "\S+" would also match "100".
        /// </summary>
        public const string TOGSOKATO_TOGS_PATTERN4 = @"^(" + "100" + @")$";

        public const string TOGSOKATO_OKATO_PATTERN4 = @"74";

        /// <summary>
        /// This is the catch-all rule. Any TOGS number with a non-whitespace character matches it,
        /// and the required prefix is then the TOGS number's own first two characters rather than a
        /// fixed value.
        /// </summary>
        public const string TOGSOKATO_TOGS_PATTERN3 = @"\S+";

        public const string TOGSOKATO_OKATO_MESSAGE3 = "Первые две цифры поля 'ОКАТО' или 'ОКАТО регистрации' должны совпадать со значением поля 'Номер ТОГС (код НСИ)', указанным в разделе «Сервис – Настройка»";

        public static readonly string TOGSOKATO_OKATO_MESSAGE1 =
                "Первые две цифры поля 'ОКАТО' или 'ОКАТО регистрации' должны иметь значение '{0}'".Fmt(TOGSOKATO_OKATO_PATTERN1);

        public static readonly string TOGSOKATO_OKATO_MESSAGE2 =
                "Первые две цифры поля 'ОКАТО' или 'ОКАТО регистрации' должны иметь значение '{0}'".Fmt(TOGSOKATO_OKATO_PATTERN2);

        public static readonly string TOGSOKATO_OKATO_MESSAGE4 =
                "Первые две цифры поля 'ОКАТО' или 'ОКАТО регистрации' должны иметь значение '{0}'".Fmt(TOGSOKATO_OKATO_PATTERN4);

        #region Code Metrics Ignore Code Block

        // ReSharper disable UnusedMember.Local
        // ReSharper disable InconsistentNaming

        #region ОКПО

        private const string OKPO_PATTERN = @"^[0-9]{1,14}$";

        /// <summary>
        /// OKPO_PATTERN has no optional group, so an empty OKPO fails. Most additional-field
        /// patterns below do accept the empty string.
        /// </summary>
        private const string OKPO_ERROR_MESSAGE = "Значение в поле ОКПО должно состоять только из цифр. Допускается от 1 до 14 цифр. Рекомендуется 10-12.";

        #endregion

        #region ОКАТО

        public const int OKATO_MIN_Length = 8;

        public const int OKATO_MAX_Length = 11;

        /// <summary>
        /// Matches any character other than '0'. Added as a second check, it refuses values made
        /// only of zeros such as "00000000", while "00000001" passes.
        /// </summary>
        private static readonly string ONE_NON_ZERO_SYMBOL_PATTERN = @"[^0]";

        private static readonly string ONE_NON_ZERO_SYMBOL_MESSAGE_TEMPLATE = @"{0} не может состоять из одних нулей. Проверьте правильность введённого значения.";

        /// <summary>
        /// Expands to ^([0-9]{8,11})?$, which accepts 8 to 11 digits or an empty string. It is
        /// built from the two length constants, as OKATOREG_ERROR_MESSAGE is, while
        /// OKATO_ERROR_MESSAGE spells the numbers out literally.
        /// </summary>
        private static readonly string OKATO_PATTERN = "^([0-9]{" + OKATO_MIN_Length + "," + OKATO_MAX_Length + "})?$";

        public const string AdditionalFieldCodeOkato = "okato";

        private const string OKATO_ERROR_MESSAGE = "Код ОКАТО должен содержать только цифры, от 8 до 11 знаков (включая лидирующие нули).";

        private static readonly string OKATOREG_ERROR_MESSAGE = "Код ОКАТО по месту регистрации должен содержать только цифры, от " + OKATO_MIN_Length + " до " + OKATO_MAX_Length + " символов (включая лидирующие нули).";

        // ReSharper disable ConvertToConstant.Local

        public const string AdditionalFieldCodeOkatoReg = "okato_reg";

        // ReSharper restore ConvertToConstant.Local

        #endregion

        #region ОКВЭД

        private const string OKVED_PATTERN = @"^([0-9]{2})(\.[0-9]{1,2}){0,1}(\.[0-9]{1,2}){0,1}$";

        public const string AdditionalFieldCodeOkved = "okved";

        /// <summary>
        /// OKVED_PATTERN above accepts "01", "01.1" and "01.11.12" but not an empty string. The
        /// main_okved pattern wraps the same form in an optional group and so does accept empty.
        /// </summary>
        private const string OKVED_ERROR_MESSAGE = "Код ОКВЭД должен содержать только цифры и точки, от 2 до 8 знаков, в формате xx.xx.xx.";

        #endregion

        #region ОКОПФ

        /// <summary>
        /// Accepts exactly five digits or an empty string.
        /// </summary>
        private const string OKOPF_PATTERN = @"^([0-9]{5})?$";

        public const string AdditionalFieldCodeOkopf = "okopf";
        private const string OKOPF_ERROR_MESSAGE = "Код ОКОПФ  должен содержать только цифры, 5 знаков.";

        #endregion

        #region ОКТМО

        /// <summary>
        /// OKTMO_Length is a compile-time constant, so it can be used here although it is declared
        /// below. The result is ^([0-9]{11})?$: eleven digits or empty.
        /// </summary>
        private static readonly string OKTMO_PATTERN = @"^([0-9]{" + OKTMO_Length + "})?$";

        public const int OKTMO_Length = 11;

        public const string AdditionalFieldCodeOktmo = "oktmo";

        public const string AdditionalFieldCodeOktmoReg = "oktmo_reg";

        private static readonly string OKTMO_ERROR_MESSAGE = "Код ОКТМО  должен содержать только цифры, " + OKTMO_Length + " знаков.";
        private static readonly string OKTMOREG_ERROR_MESSAGE = "Код ОКТМО по месту регистрации должен содержать только цифры, " + OKTMO_Length + " знаков.";

        #endregion

        #region ОКФС

        private const string OKFS_PATTERN = @"^([0-9]{2})?$";

        public const string AdditionalFieldCodeOkfs = "okfs";
        private const string OKFS_ERROR_MESSAGE = "Код формы собственности (ОКФС) должен содержать только цифры, 2 знака.";

        #endregion

        #region Уровень управления "yryprav"

        private const string YRYPRAV_PATTERN = @"^([0-9]{1,2})?$";
        private const string YRYPRAV_FIELD_NAME = "yryprav";
        private const string YRYPRAV_ERROR_MESSAGE = "Код уровня управления должен содержать только цифры, 1 или 2 знака.";

        #endregion

        #region ОГРН "ogrn"

        /// <summary>
        /// Each alternative is anchored and optional, so the empty string, 13 digits and 15 digits
        /// pass, while 14 digits fail both alternatives.
        /// </summary>
        private const string OGRN_PATTERN = @"(^(\d{13})?$)|(^(\d{15})?$)";
        private const string OGRN_FIELD_NAME = "ogrn";
        private const string OGRN_ERROR_MESSAGE = "Код ОГРН должен содержать только цифры, 13 или 15 знаков.";

        #endregion

        #region ИНН "inn"

        /// <summary>
        /// Same shape as the OGRN pattern: empty, 10 digits or 12 digits.
        /// </summary>
        private const string INN_PATTERN = @"(^(\d{10})?$)|(^(\d{12})?$)";
        private const string INN_FIELD_NAME = "inn";
        private const string INN_ERROR_MESSAGE = "Код ИНН должен содержать только цифры, 10 или 12 знаков.";

        #endregion

        #region Тип предприятия (ClassificationCorpType) "typ"

        private const string TYP_PATTERN = @"^([0-9]{1,3})?$";


        public const string AdditionalFieldCodeType = "typ";

        private const string TYP_ERROR_MESSAGE = "Тип предприятия должен содержать только цифры, от 1 до 3 знаков.";

        #endregion

        #region Код страны "okcm"

        private const string OKCM_PATTERN = @"^([0-9]{1,3})?$";
        private const string OKCM_FIELD_NAME = "okcm";
        private const string OKCM_ERROR_MESSAGE = "Код страны должен содержать только цифры, от 1 до 3 знаков.";

        #endregion

        #region Виды инвестирования "inv"

        private const string INV_PATTERN = @"^([0-9]{1,2})?$";
        private const string INV_FIELD_NAME = "inv";
        private const string INV_ERROR_MESSAGE = "Код \"Виды инвестирования\" должен содержать только цифры, 1 или 2 знака.";

        #endregion

        #region Принадлежность к Крайнему Северу "nord"

        private const string NORD_PATTERN = @"^([0-9]{1,2})?$";
        private const string NORD_FIELD_NAME = "nord";
        private const string NORD_ERROR_MESSAGE = "Код \"Принадлежность к Крайнему Северу\" должен содержать только цифры, 1 или 2 знака.";

        #endregion

        #region E-mail "email"

        /// <summary>
        /// The lazy {0,512}? must still reach $, so the pattern accepts any value of 0 to 512
        /// characters.
        /// </summary>
        private const string MAX_EMAIL_LENGTH_PATTERN = @"^(.){0,512}?$";
        private const string MAX_EMAIL_LENGTH_MESSAGE = "Поле E-mail не может певышать 512 символов";
        /// <summary>
        /// The local part is either a single letter or digit, or 2 to 128 characters (a first
        /// character, up to 126 middle ones, a last one) from the listed set, whose first class
        /// also admits '['. Leading whitespace is allowed before it. The domain is one or more
        /// labels of letters, digits and hyphens, each followed by a dot, then 2 to 64 letters.
        /// Case is ignored through EMAIL_REGEXOPTIONS.
        /// </summary>
        private const string EMAIL_PATTERN = @"^\s*([[a-z0-9_.\-+='№~^&|\/{}][[a-z0-9_.\-+='№~^&|\/{}]{0,126}[a-z0-9_.\-+='№~^&|\/{}]|[a-z0-9])@(([a-z\-0-9]+\.)+[a-z]{2,64})$";
        private const string EMAIL_FIELD_NAME = "email";
        private const RegexOptions EMAIL_REGEXOPTIONS = RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.CultureInvariant;
        private const string EMAIL_ERROR_MESSAGE = "E-MAIL не соответствует принятому формату электронного письма";

        #endregion

        #region Наименование

        private const string SHORTNAME_EMPTY_ERROR_MESSAGE = "Наименование организации не может быть пустым";

        #endregion

        /// <summary>
        /// Upper bound used by GetFullLengthOkpo. Longer values are left unchanged, and values of
        /// 13 or 14 digits are padded to 14.
        /// </summary>
        public const int MAX_OKPO_LENGTH = 14;
        #endregion

        /// <summary>
        /// Validate calls ValidateAdditionalField once for each code in this list. Every code here
        /// has a case in CreateFieldValidator. A code added without a case makes Validate throw
        /// InvalidOperationException for any organization that stores a value for it. Constants
        /// declared further down can be used here because they are compile-time constants.
        /// </summary>
        private static readonly string[] _validateableAdditionalFieldsCodes = { AdditionalFieldCodeOkato, AdditionalFieldCodeOkatoReg, AdditionalFieldCodeOkved, AdditionalFieldCodeOkved2,
            AdditionalFieldCodeOkopf, AdditionalFieldCodeOktmo, AdditionalFieldCodeOktmoReg, AdditionalFieldCodeOkfs, YRYPRAV_FIELD_NAME, OGRN_FIELD_NAME, INN_FIELD_NAME, AdditionalFieldCodeType, OKCM_FIELD_NAME,
            INV_FIELD_NAME, NORD_FIELD_NAME, AdditionalFieldCodeMainOkved, AdditionalFieldCodeOkogu, AdditionalFieldCodeGosSectorMark, AdditionalFieldCodeSimpleTaxMark,
            AdditionalFieldCodePrivatizedPropertyMark, AdditionalFieldCodeLocalUnitsCount, AdditionalFieldCodeGsObjectType, AdditionalFieldCodeHeadOrgOkpo };

        /// <summary>
        /// Used only as a set of keys; the values are never read. The keys are the additional
        /// fields that AreRequiredFieldsFilled demands. head_org_okpo is demanded only for child
        /// organizations, and kies is required but is not in the validation list, so it gets no
        /// format check.
        /// </summary>
        private static readonly Dictionary<string, string> _requiredAdditionalFieldsCodesSet =
            new Dictionary<string, string> {
            {AdditionalFieldCodeOkato, ""},
            {AdditionalFieldCodeOkatoReg, ""},
            {AdditionalFieldCodeMainOkved, ""},
            {AdditionalFieldCodeOktmo, ""},
            {AdditionalFieldCodeOktmoReg, ""},
            {AdditionalFieldCodeOkopf, ""},
            {AdditionalFieldCodeOkfs, ""},
            {AdditionalFieldCodeType, ""},
            {AdditionalFieldCodeOkogu, ""},
            {AdditionalFieldCodeKies, ""},
            {AdditionalFieldCodeHeadOrgOkpo, ""}
        };

        /// <summary>
        /// ОКОГУ
        /// </summary>
        public const string AdditionalFieldCodeOkogu = "okogu";

        // ReSharper restore ConvertToConstant.Local

        #region ОКОГУ

        private static readonly string AdditionalFieldValidatePatternOkogu = "^[0-9]{0,10}$";

        /// <summary>
        /// The pattern above accepts an empty string and up to ten digits. The message states only
        /// the upper bound.
        /// </summary>
        private static readonly string AdditionalFieldErrorMessageOkogu = @"Код ""ОКОГУ"" должен содержать не более 10 цифр.";

        #endregion

        #region КИЭС

        /// <summary>
        /// КИЭС
        /// </summary>
        public const string AdditionalFieldCodeKies = "kies";

        #endregion

        #region Субъекты естественных монополий

        /// <summary>
        /// Субъекты естественных монополий
        /// </summary>
        public const string AdditionalFieldCodeNaturalMonopolyMark = "prizprinestmon";

        /// <summary>
        /// Наименование поля "Признак субъекта естественных монополий"
        /// </summary>
        public static readonly string AdditionalFieldErrorMessageNaturalMonopolyMark = "Признак субъекта естественных монополий";

        /// <summary>
        /// Разделитель кодов 
        /// </summary>
        public const char MonopolyMarkCodesSeparator = ',';

        #region Словарь признаков субъектов естественных монополий

        // значение в ключе соответствует значению в нсишном справочнике "Признак субъекта естественных монополий"
        private static readonly IDictionary<int, string> _monopolyMarkCodesDictionary
                = new Dictionary<int, string>() {
            { 1, "Транспортировка нефти и нефтепродуктов по магистральным трубопроводам" },
            { 2, "Транспортировка газа по трубопроводам" },
            { 3, "Услуги по передаче электрической (тепловой) энергии" },
            { 4, "Железнодорожные перевозки" },
            { 5, "Услуги портов (речной и морской транспорт)" },
            { 6, "Услуги аэропортов и услуги транспортных терминалов" },
            { 7, "Услуги общедоступной почтовой связи" },
            { 8, "Услуги общедоступной электросвязи" },
            { 9, "Услуги по использованию инфраструктуры внутренних водных путей" },
            { 11, "Услуги по оперативно-диспетчерскому управлению в электроэнергетике" },
            { 13, "Водоснабжение и водоотведение с использованием централизованных систем, систем коммунальной инфраструктуры" },
        };
        #endregion

        #endregion

        #region Признак принадлежности к госсектору, Признак применения упрощенной системы налогообложения,
        #region ОГРН, Признак приватизированного имущества

        /// <summary>
        /// Accepts "", "0" or "1". The gs, nal and priv patterns below use the same expression.
        /// </summary>
        private const string ZeroOrOneOrEmptyDigitRegex = "^([0-1])?$";

        private const string MarkErrorMessageTemplate = "Код \"{0}\" должен быть равен цифрам 0 или 1.";

        /// <summary>
        /// Признак принадлежности к госсектору
        /// </summary>
        private const string AdditionalFieldCodeGosSectorMark = "gs";
        private const string AdditionalFieldValidatePatternGosSectorMark = "^([0-1])?$";

        /// <summary>
        /// Признак применения упрощенной системы налогообложения
        /// </summary>
        private const string AdditionalFieldCodeSimpleTaxMark = "nal";
        private const string AdditionalFieldValidatePatternSimpleTaxMark = "^([0-1])?$";

        private static readonly string AdditionalFieldErrorMessageGosSectorMark = String.Format(@"Код ""{0}"" должен быть равен цифрам 0 или 1.",
                                                                                                 "Признак принадлежности к госсектору");

        private static readonly string AdditionalFieldErrorMessageSimpleTaxMark = String.Format(@"Код ""{0}"" должен быть равен цифрам 0 или 1.",
                                                                             "Признак применения упрощенной системы налогообложения");

        /// <summary>
        /// Признак приватизированного имущества
        /// </summary>
        private const string AdditionalFieldCodePrivatizedPropertyMark = "priv";

        private const string AdditionalFieldValidatePatternPrivatizedPropertyMark = "^([0-1])?$";
        private static readonly string AdditionalFieldErrorMessagePrivatizedPropertyMark = string.Format(@"Код ""{0}"" должен быть равен цифрам 0 или 1.",
                                                                                                          "Признак приватизированного имущества");

        #endregion
        #endregion

        #region Количество МЕ

        /// <summary>
        /// Количество МЕ
        /// </summary>
        private const string AdditionalFieldCodeLocalUnitsCount = "kol_me";

        /// <summary>
        /// Accepts an empty string and up to ten digits. There is no numeric range check, so
        /// "0000000000" passes.
        /// </summary>
        private const string AdditionalFieldValidatePatternLocalUnitsCount = "^[0-9]{0,10}$";

        private const string AdditionalFieldErrorMessageLocalUnitsCount = @"Код ""Количество МЕ"" должен содержать не более 10 цифр.";

        #endregion

        #region Тип объекта ГС

        /// <summary>
        /// Тип объекта ГС
        /// </summary>
        private const string AdditionalFieldCodeGsObjectType = "gs_type";

        private const string AdditionalFieldValidatePatternGsObjectType = "^[0-9]{0,10}$";

        private const string AdditionalFieldErrorMessageGsObjectType = @"Код ""Тип объекта ГС"" должен содержать не более 10 цифр.";

        #endregion

        #region Головная организация (ОКПО)
        /// <summary>
        /// Признак, что является ли организаци дочерней
        /// </summary>
        public const string AdditionalFieldCodeIsChildOrg = "is_child_org";

        /// <summary>
        /// ОКПО головной организации
        /// </summary>
        public const string AdditionalFieldCodeHeadOrgOkpo = "head_org_okpo";
        /// <summary>
        /// Same 1 to 14 digit rule as OKPO, but optional, so an empty head OKPO passes the format
        /// check. Whether it must be filled is decided in AreRequiredFieldsFilled.
        /// </summary>
        private const string AdditionalFieldValidatePatternHeadOrgOkpo = "^([0-9]{1,14})?$";
        private const string AdditionalFieldErrorMessageHeadOrgOkpo = "Значение в поле 'ОКПО головной организации' должно состоять только из цифр. Допускается от 1 до 14 цифр. Рекомендуется 10-12.";

        #endregion Головная организация (ОКПО)

        #region СВОД, Коды служебных признаков

        /// <summary>
        /// Поле "Коды служебных признаков"
        /// </summary>
        public const string AdditionalFieldCodeServiceAttributeCodes = "service_attr_codes";

        /// <summary>
        /// Описание "Коды служебных признаков"
        /// </summary>
        public const string AdditionalFieldDescriptionServiceAttributeCodes = "Коды служебных признаков";

        /// <summary>
        /// Разделитель кодов
        /// </summary>
        public const char ServiceAttributeCodesSeparator = ',';

        #region Словарь Коды служебных признаков
        // значение в ключе соответствует значению в нсишном справочнике "Код служебных признаков"
        private static readonly IDictionary<int, string> _serviceAttributeCodesDictionary = new Dictionary<int, string>
       {
           {1, "Организации, подчиненные министерствам и ведомствам, осуществляющим децентрализованное ведение ОКПО, не содержащиеся в БД ЮЛ"},
           {2, "Код ОКАТО введен для включения объекта в итоговые данные по соответствующей территории"},
           {3, "Предприятие осуществляет деятельность не в том субъекте Российской Федерации, где зарегистрировано"},
           {4, "Данный объект БД ГС является сельскохозяйственным потребительским кооперативом"},
           {5, "Данный объект является учетной единицей другого территориального раздела БД ГС"},
           {6, "Юридическое лицо  с численностью до 15 не субъект малого предпринимательства"},
           {8, "Юридические лица, осуществляющие деятельность на территории, отличной от территории  филиалов и структурных подразделений должны отчитываться по форме 1-ВЭС"},
           {10, "Адрес (фактический), коды ОКАТО и ОКТМО - места фактической деятельности юридического лица  не подлежат актуализации на основе ЕГРЮЛ"},
           {11, "Данный объект - резидент особых экономических зон"},
           {13, "В управлении предприятием участвует государство"},
           {14, "Объект  представил налоговую отчетность за отчетный период"},
           {15, "Подсектор государственного управления"},
           {16, "Подсектор государственных финансовых корпораций"},
           {17, "Подсектор государственных нефинансовых корпораций"},
           {18, "Объект (хозяйствующее общество) создан научными и образовательными учреждениями"},
           {19, "Организация включена в сводный реестр оборонно-промышленного комплекса"},
           {20, "Объект отчитался по форме № МП-сп"},
           {21, "Объект переехал с территории одного субъекта РФ на территорию другого субъекта РФ"},
           {23, "Объект осуществляет производственную деятельность в сфере наноиндустрии"},
           {24, "Объект является  социально-ориентированной некоммерческой организацией"},
           {25, "У объекта смешанная государственная собственность  по СНС с учетом муниципальной собственности (если нет преобладающей доли одной формы государственной собственности или информация не определена)"},
           {26, "У объекта федеральная собственность по СНС"},
           {27, "У объекта собственность субъектов Российской Федерации  по СНС"},
           {28, "У объекта муниципальная собственность  по СНС"},
           {29, "У объекта частная собственность по СНС"},
           {30, "У объекта иностранная собственность по СНС"},
           {31, "У объекта смешанная форма собственности или не определена (если нет преобладающей доли одной формы собственности или информации)"},
           {32, "Признак, означающий, что данный объект является бюджетной организацией"},
           {33, "Организация создана общероссийским общественным объединением инвалидов"},
           {34, "Участник внешнеэкономической деятельности, осуществивший в прошедшем году не менее 6 поставок"},
           {35, "Участник внешнеэкономической деятельности"},
           {36, "Экспортер"},
           {37, "Некоммерческая организация, осуществляющая коммерческую деятельность (по данным ф. П-1)"},
           {38, "Государственные корпорации, государственные унитарные предприятия, организации, в которых Российская Федерация владеет более 50 % акций"},
           {39, "Акционерные общества, в которых Российская Федерация владеет более 50 % акций, включенные в перечень, утвержденный распоряжением Правительства Российской Федерации от 23.01.2003 № 91-р"},
           {40, "Федеральные государственные унитарные предприятия"},
           {41, "Акционерные общества с государственным участием, в которых Российская Федерация владеет более 50 % акций, не включенные в перечень, утвержденный распоряжением Правительства Российской Федерации от 23.01.2003 № 91-р"},
           {42, "Акционерные общества, акции которых находятся в федеральной собственности"},
           {43, "Акционерные общества с долей акций, находящихся в федеральной собственности, свыше 25% и до 50%"},
           {44, "Акционерные общества с долей акций, находящихся в федеральной собственности, свыше 50%"},
           {45, "Акционерные общества, в отношении которых Российская Федерация обладает специальным правом на участие в управлении («золотая акция»)"},
           {46, "Федеральные государственные унитарные предприятия, находящиеся в федеральной собственности"},
           {47, "Федеральные государственные учреждения"}
       };
        #endregion

        #endregion СВОД, Коды служебных признаков

        /// <summary>
        /// Основной вид деятельности (ОКВЭД)
        /// </summary>
        public const string AdditionalFieldCodeMainOkved = "main_okved";

        /// <summary>
        /// Optional form of OKVED_PATTERN: "", "01", "01.1" and "01.11.1" all pass.
        /// </summary>
        private const string AdditionalFieldValidatePatternMainOkved = "^(([0-9]{2})(\\.[0-9]{1,2}){0,1}(\\.[0-9]{1,2}){0,1})?$";
        private const string AdditionalFieldErrorMessageMainOkved = "Код \"Основной вид деятельности (код ОКВЭД)\" должен содержать только цифры и точки, от 2 до 8 знаков, в формате xx.xx.xx.";

        /// <summary>
        /// ОКВЭД2
        /// </summary>
        public const string AdditionalFieldCodeOkved2 = "okved2";
        /// <summary>
        /// Two digits come first. Then up to two groups follow, each either a dot with two digits,
        /// a dot with one digit at the very end, or two of the letters А/Г. Last comes an optional
        /// dot with two such letters. "01", "01.1", "01.11.12" and "01.11.12.АГ" pass, and
        /// "01.1.11" fails because a single digit is allowed only at the end.
        /// </summary>
        private const string AdditionalFieldValidatePatternOkved2 = "^((\\d{2})(\\.(\\d$|\\d{2})|([А,Г]{2})){0,2}(\\.[А,Г]{2})?)?$";
        private const string AdditionalFieldErrorMessageOkved2 = "Код \"ОКВЭД2\" должен содержать только цифры, буквы и точки, от 2 до 11 знаков, в формате xx.xx.xx.xx";

        #region Метаданные

        /// <summary>
        /// Основные поля организации
        /// </summary>
        public static readonly MainInfoField[] MainInfoFields = new[] 
        { 
            new MainInfoField
            {
                // Entries are name, OKPO, mail address and default package, in that order, and
                // each pairs a respondent attribute code with its description text.
                RespondentAttributeCode = RespondentAttributeCodeShortName,
                Description = PropertyDescriptionShortName
            },
            new MainInfoField
            {
                RespondentAttributeCode = RespondentAttributeCodeOkpo,
                Description = PropertyDescriptionOkpo
            },
            new MainInfoField
            {
                RespondentAttributeCode = RespondentAttributeCodeMailAddress,
                Description = PropertyDescriptionMailAddress
            },
            new MainInfoField
            {
                RespondentAttributeCode = RespondentAttributeCodeDefaultPackage,
                Description = PropertyDescriptionPackageNum
            },
        };
        #endregion

        #region МП-СП

        /// <summary>
        /// Список кодов атрибутов респондента для основной информации
        /// </summary>
        public static readonly IEnumerable<string> RespondentAttributeCodeNotInGSOFSN = new[] { 
           "Velbevo/LeaderFio", "Velbevo/ResponsibleFio", "Velbevo/ResponsiblePost", "Velbevo/DefaultPackage"
        };
        #endregion GsOfSn

        /// <summary>
        /// Код атрибута респондента для "Наименование"
        /// </summary>
        public const string RespondentAttributeCodeShortName = "Entity/ShortName";

        /// <summary>
        /// Код атрибута респондента для "ОКПО"
        /// </summary>
        public const string RespondentAttributeCodeOkpo = "Entity/Okpo/Main";

        /// <summary>
        /// Код атрибута респондента для "Почтовый адрес организации"
        /// </summary>
        public const string RespondentAttributeCodeMailAddress = "Entity/Contacts/AddressFact/Full";

        /// <summary>
        /// Код атрибута респондента для "Номер ТОГС (код НСИ)"
        /// </summary>
        public const string RespondentAttributeCodeTogsNumber = "Entity/Department/NsiId";

        public const string FieldNameTogsNumber = "Номер ТОГС (код НСИ)";

        /// <summary>
        /// Код атрибута респондента для "ОКПО головной организации"
        /// </summary>
        public const string RespondentAttributeCodeHeadOrgOkpo = "Entity/Okpo/UL";

        /// <summary>
        /// Код атрибута респондента для "Субъекты естественных монополий"
        /// </summary>
        public const string RespondentAttributeNaturalMonopolyMarkCodes = "EntityValue/SetOfSubjectNaturalMonopolyMark";

        /// <summary>
        /// Код атрибута респондента для "Коды служебных признаков"
        /// </summary>
        public const string RespondentAttributeCodeServiceAttributeCodes = "EntityValue/SetOfServiceMark";

        /// <summary>
        /// Код атрибута респондента для "ФИО руководителя"
        /// </summary>
        public const string RespondentAttributeCodeLeaderFio = "Velbevo/LeaderFio";

        /// <summary>
        /// Код атрибута респондента для "ФИО ответственного лица для связи"
        /// </summary>
        public const string RespondentAttributeCodeResponsibleFio = "Velbevo/ResponsibleFio";

        /// <summary>
        /// Код атрибута респондента для "Должность ответственного лица для связи"
        /// </summary>
        public const string RespondentAttributeCodeResponsiblePost = "Velbevo/ResponsiblePost";

        /// <summary>
        /// Код атрибута респондента для "Пачка по умолчанию"
        /// </summary>
        public const string RespondentAttributeCodeDefaultPackage = "Velbevo/DefaultPackage";

        #endregion Code Metrics Ignore Code Block

        // ReSharper restore UnusedMember.Local
        // ReSharper restore InconsistentNaming

        #region Свойства "Worker"'а

        /// <summary>
        /// Родительская организация (либо непосредственно, либо через "цепочку")
        /// </summary>
        public Organization ParentOrganization { get; set; }

        /// <summary>
        /// Ид родительской организации
        /// </summary>
        public int ParentOrganizationId
        {
            // Returns 0 when ParentOrganization is null, otherwise the parent object's Id.
            get
            {
                if (ParentOrganization != null)
                {
                    return ParentOrganization.Id;
                }

                return 0;
            }
        }

        #endregion Свойства "Worker"'а

        #region Основные поля, Сохранение, Редактирование и удаление доп. полей
        #region Основные поля

        /// <summary>
        /// Ключевое слово для валидации дополнительных полей
        /// </summary>
        public const string AdditionalFieldNameKeyWord = "AdditionalInfoFieldValue";

        /// <summary>
        /// Имя атрибута ОКПО
        /// </summary>
        public const string PropertyNameOkpo = "Okpo";

        /// <summary>
        /// Описание атрибута ОКПО
        /// </summary>
        public const string PropertyDescriptionOkpo = "ОКПО";

        /// <summary>
        /// Имя атрибута Наименование
        /// </summary>
        public const string PropertyNameShortName = "ShortName";

        /// <summary>
        /// Описание атрибута Наименование
        /// </summary>
        public const string PropertyDescriptionShortName = "Наименование";

        /// <summary>
        /// Имя атрибута Почтовый адрес;
        /// </summary>
        public const string PropertyNameMailAddress = "MailAddress";

        /// <summary>
        /// Описание атрибута Почтовый адрес;
        /// </summary>
        public const string PropertyDescriptionMailAddress = "Почтовый адрес организации";

        /// <summary>
        /// Имя атрибута Комментарии;
        /// </summary>
        public const string PropertyNameComment = "Comment";

        /// <summary>
        /// Имя атрибута Пачки
        /// </summary>
        public const string PropertyNamePackageNum = "PackageNum";

        /// <summary>
        /// Имя атрибута "email"
        /// </summary>
        public const string PropertyNameEmail = "email";

        /// <summary>
        /// Описание атрибута Пачки
        /// </summary>
        public const string PropertyDescriptionPackageNum = "Пачка по умолчанию";

        /// <summary>
        /// Holds the normalized form, because the setter pads numeric values: setting "123" and
        /// reading Okpo back gives "00000123". The uniqueness check in Validate compares this
        /// padded form.
        /// </summary>
        private string _okpo;

        /// <summary>
        /// ОКПО
        /// </summary>
        public string Okpo
        {
            get
            {
                return _okpo;
            }
            set
            {
                _okpo = GetFullLengthOkpo(value);
            }
        }

        /// <summary>
        /// Наименование
        /// </summary>
        public string ShortName { get; set; }

        /// <summary>
        /// Почтовый адрес
        /// </summary>
        public string MailAddress { get; set; }

        /// <summary>
        /// Комментарии
        /// </summary>
        public string Comment { get; set; }

        /// <summary>
        /// Пачки
        /// </summary>
        public string PackageNum { get; set; }
        #endregion Основные поля

        /// <summary>
        /// Доп. информация по респонденту
        /// </summary>
        public virtual ISet<AdditionalInfoFieldValue> AdditionalInfoFieldValues { get; set; }
        /// <summary>
        /// Получить значение по полю
        /// </summary>
        /// <param name="fld"></param>
        /// <returns></returns>
        public string this[AdditionalInfoField fld]
        {
            // Scans the set by field Id and returns null when the collection is unset or holds no
            // value for the field. For a multiple field it returns whichever matching value the
            // set enumerates first.
            get
            {
                if (AdditionalInfoFieldValues == null)
                {
                    return null;
                }
                foreach (AdditionalInfoFieldValue aif in AdditionalInfoFieldValues)
                {
                    if (aif.Field.Id == fld.Id)
                    {
                        return aif.Value;
                    }
                }
                return null;
            }
            set
            {
                // A multiple field holds several rows and must be set through
                // SetMultipleFieldValues. This setter keeps at most one row per field.
                if (fld.Multiple)
                {
                    throw new ArgumentException("Установка множественного поля");
                }
                AdditionalInfoFieldValue aif = null;
                // Unlike the getter, this assumes AdditionalInfoFieldValues is not null. The
                // constructor and LoadAdditionalFieldsFromReport create it.
                foreach (AdditionalInfoFieldValue fldValue in AdditionalInfoFieldValues)
                {
                    if (fldValue.Field.Id == fld.Id)
                    {
                        aif = fldValue;
                        break;
                    }
                }
                if (aif == null)
                {
                    // New rows get no OrderIndex here. UpdateOrInsertNotMultipleFieldValue, by
                    // contrast, copies the field's Ordering.
                    aif = new AdditionalInfoFieldValue { Field = fld, Organization = this };
                    AdditionalInfoFieldValues.Add(aif);
                }
                aif.Value = value;
            }
        }

        /// <summary>
        /// Получить значение по коду
        /// </summary>
        /// <param name="fldCode"></param>
        /// <returns></returns>
        public AdditionalInfoFieldValue this[string fldCode]
        {
            // Same scan as the field indexer, but it matches Field.Code and returns the row
            // itself, so callers can change Value in place. Null means there is no row yet.
            get
            {
                if (AdditionalInfoFieldValues == null)
                {
                    return null;
                }
                foreach (AdditionalInfoFieldValue aif in AdditionalInfoFieldValues)
                {
                    if (aif.Field.Code == fldCode)
                    {
                        return aif;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Получить значения множественного поля
        /// </summary>
        /// <param name="field">Дополнительное поле</param>
        /// <returns></returns>
        public IList<string> GetMultipleFieldValues(AdditionalInfoField field)
        {
            // Values come back in set enumeration order and are not sorted by OrderIndex. The
            // collection must not be null.
            if (!field.Multiple)
            {
                throw new ArgumentException(@"Поле должно иметь признак множественности", "field");
            }
            List<string> result = new List<string>();
            foreach (AdditionalInfoFieldValue aif in AdditionalInfoFieldValues)
            {
                if (aif.Field.Id == field.Id)
                {
                    result.Add(aif.Value);
                }
            }
            return result;
        }

        /// <summary>
        /// Получить значения множественного поля
        /// </summary>
        /// <param name="fieldCode">Код дополнительного поля</param>
        /// <returns></returns>
        public IList<string> GetMultipleFieldValues(string fieldCode)
        {
            // Unlike the overload above, this does not check the Multiple flag, so a single-valued
            // field's value comes back as a list as well.
            if (fieldCode == null)
            {
                throw new ArgumentNullException("fieldCode");
            }

            List<string> result = new List<string>();
            foreach (AdditionalInfoFieldValue aif in AdditionalInfoFieldValues)
            {
                if (aif.Field.Code == fieldCode)
                {
                    result.Add(aif.Value);
                }
            }
            return result;
        }

        /// <summary>
        /// Установить значения множественного поля
        /// </summary>
        /// <param name="field"></param>
        /// <param name="values"></param>
        public void SetMultipleFieldValues(AdditionalInfoField field, IList<string> values)
        {
            if (!field.Multiple)
            {
                throw new ArgumentException(@"Поле должно иметь признак множественности", "field");
            }

            // удаляем те которых нет в новом списке и запишем кэш по существующим значения (и индексам)
            List<AdditionalInfoFieldValue> removed = new List<AdditionalInfoFieldValue>();
            List<string> tmpValues = new List<string>();
            List<int> indexes = new List<int>();
            // The recorded indexes include those of rows about to be removed, so new positions
            // avoid them too. Values are compared with List.Contains, which uses ordinal string
            // equality.
            foreach (AdditionalInfoFieldValue aif in AdditionalInfoFieldValues)
            {
                if (aif.Field.Id == field.Id)
                {
                    if (aif.OrderIndex.HasValue)
                    {
                        indexes.Add(aif.OrderIndex.Value);
                    }
                    tmpValues.Add(aif.Value);
                    if (!values.Contains(aif.Value))
                    {
                        removed.Add(aif);
                    }
                }
            }
            // The collected rows are removed only after the enumeration ends, since a set must not
            // be changed while it is being enumerated.
            AdditionalInfoFieldValues.ExceptWith(removed);

            // добавляем те, которых не было в существующем списке
            int? indexDiff = 0;
            // Worked example: A is stored at index 0 and B at index 1, and the new list is [B, C].
            // A is removed. For i=0 the while loop steps past indexes 0 and 1, leaving indexDiff
            // at 2, so B gets OrderIndex 2. For i=1, 1+2=3 is free, so C is added with index 3.
            // indexDiff never decreases.
            for (int i = 0; i < values.Count; i++)
            {
                var strVal = values[i];
                // корректируем значение индекса, чтобы он не попал в запись с индексом в бд
                while (indexes.Contains(i + indexDiff.Value))
                {
                    indexDiff++;
                }
                // A value already stored keeps its row and only its OrderIndex changes. tmpValues
                // also holds removed values, but those are absent from values, so this branch
                // never reaches them.
                if (!tmpValues.Contains(strVal))
                {
                    AdditionalInfoFieldValues.Add(new AdditionalInfoFieldValue
                                                        {
                                                            Field = field,
                                                            OrderIndex = i + indexDiff,
                                                            Value = strVal,
                                                            Organization = this
                                                        });
                }
                else
                {
                    // обновляем индекс существующего значения
                    AdditionalInfoFieldValue aifr = AdditionalInfoFieldValues.FirstOrDefault(e => e.Value == strVal && e.Field.Id == field.Id);
                    // The row is found by value and field Id. If two stored rows share the value,
                    // only the first one found is reindexed.
                    if (aifr != null)
                    {
                        aifr.OrderIndex = i + indexDiff;
                    }
                }
            }
        }

        /// <summary>
        /// Загрузка дополнительных полей из отчета
        /// </summary>
        /// <param name="reportDocument"></param>
        public void LoadAdditionalFieldsFromReport(ReportDocument reportDocument)
        {
            // Later steps add rows, so the collection is created here if it was set to null.
            if (AdditionalInfoFieldValues == null)
            {
                AdditionalInfoFieldValues = new HashSet<AdditionalInfoFieldValue>();
            }
            // Every defined field, in Ordering order, is compared against every title item, so the
            // work grows with fields times items.
            IList<AdditionalInfoField> addInfoFieldsCache = GetAdditionalInfoFieldsCache();

            //Код субъекта(наименование организации)
            if (reportDocument.WsrBody.TitleItems.GetByName("name") != null)
            {
                // The "name" title item overrides ShortName. The cast throws InvalidCastException
                // if the item is not a WsrValueContainer.
                ShortName = ((WsrValueContainer)reportDocument.WsrBody.TitleItems.GetByName("name")).Value;
            }

            foreach (AdditionalInfoField addFi in addInfoFieldsCache)
            {
                List<string> multipleValues = new List<string>();
                foreach (WsrTitleItem wsrTitleItem in reportDocument.WsrBody.TitleItems)
                {
                    // Every title item whose name equals a field code is applied. A later item
                    // with the same name overwrites an earlier one of a single field; the values
                    // of a multiple field are collected and set together.
                    if (addFi.Code == wsrTitleItem.Name)
                    {
                        if (!addFi.Multiple)
                            this[addFi] = ((WsrValueContainer)wsrTitleItem).Value;
                        else
                            multipleValues.Add(((WsrValueContainer)wsrTitleItem).Value);
                    }
                }
                // This is called only when at least one item matched, so a report that lacks a
                // multiple field leaves that field's stored values alone. When it is called,
                // stored values missing from the report are removed.
                if (multipleValues.Count > 0)
                    SetMultipleFieldValues(addFi, multipleValues);
            }
        }

        /// <summary>
        /// Сохранить в БД
        /// </summary>
        /// <param name="session"></param>
        public override void Save(NHibernate.ISession session)
        {
            // Validation uses the same session, so the OKPO uniqueness query sees its data. Any
            // status other than Valid aborts the save by throwing, and nothing is written.
            ValidationResult vr = Validate(session);
            if (vr.Status != ValidationStatus.Valid)
            {
                throw new ValidationFailedException(vr.GetErrorMessage(), vr.Status, vr.Errors);
            }
            // Changed listeners are notified only after session.Save has returned without
            // throwing.
            session.Save(this);
            InvokeChanged(new DocumentObjectChangedEventArgs());
        }

        /// <summary>
        /// Обновить или добавить необходимое поле
        /// </summary>
        /// <param name="mainFieldNameOrAdditionalFieldCode"></param>
        /// <param name="value"></param>
        public void UpdateOrInsertNotMultipleFieldValue(string mainFieldNameOrAdditionalFieldCode, string value)
        {
            // Main property names are tried first, in this order, and each returns at once. Any
            // other name is treated as an additional field code.
            if (mainFieldNameOrAdditionalFieldCode == PropertyNameOkpo)
            {
                Okpo = value;
                return;
            }

            if (mainFieldNameOrAdditionalFieldCode == PropertyNameShortName)
            {
                ShortName = value;
                return;
            }

            if (mainFieldNameOrAdditionalFieldCode == PropertyNameMailAddress)
            {
                MailAddress = value;
                return;
            }

            if (mainFieldNameOrAdditionalFieldCode == PropertyNameComment)
            {
                Comment = value;
                return;
            }

            if (mainFieldNameOrAdditionalFieldCode == PropertyNamePackageNum)
            {
                PackageNum = value;
                return;
            }

            // The lookup uses the cached list of non-multiple fields. A code that matches nothing
            // there, including the code of a multiple field, is ignored without error.
            IList<AdditionalInfoField> additionalNotMultipleFields = GetAdditionalNotMultipleFields();
            foreach (AdditionalInfoField notMultipleField in additionalNotMultipleFields)
            {
                if (notMultipleField.Code == mainFieldNameOrAdditionalFieldCode)
                {
                    if (notMultipleField.Multiple)
                    {
                        throw new ArgumentOutOfRangeException(
                                String.Format("Поле \"{0}\" является множественным",
                                              mainFieldNameOrAdditionalFieldCode));
                    }
                    // An existing row is updated in place. Otherwise a new row is created with the
                    // field's Ordering as its OrderIndex.
                    AdditionalInfoFieldValue aifValue = this[notMultipleField.Code];
                    if (aifValue != null)
                    {
                        aifValue.Value = value;
                    }
                    else
                    {
                        aifValue = new AdditionalInfoFieldValue
                                       {
                                           Field = notMultipleField,
                                           OrderIndex = notMultipleField.Ordering,
                                           Organization = this,
                                           Value = value
                                       };
                        AdditionalInfoFieldValues.Add(aifValue);
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// Обновляет или вставляет значение по коду атрибута респондента
        /// </summary>
        /// <param name="respondentAttributeCode">кода атрибута респондента</param>
        /// <param name="values">Значение/Значения</param>
        /// <remarks>
        /// Возможные атрибуты при добавлении:
        /// Entity/ShortName
        /// Entity/Okpo/Main
        /// Entity/Contacts/AddressFact/Full
        /// Velbevo/DefaultPackage
        /// AdditionalInfoField.RespondentAttributeCode
        /// </remarks>
        public void UpdateOrInsertFieldValueByRespondentAttributeCode(string respondentAttributeCode, params string[] values)
        {
            // The single-value branches use only the first element. An empty values array becomes
            // the empty string, not null.
            string value = values.FirstOrDefault() ?? string.Empty;

            // Only four main properties are reachable by respondent attribute code. Comment has no
            // such code here and cannot be set through this method.
            if (respondentAttributeCode == RespondentAttributeCodeOkpo)
            {
                Okpo = value;
                return;
            }

            if (respondentAttributeCode == RespondentAttributeCodeShortName)
            {
                ShortName = value;
                return;
            }

            if (respondentAttributeCode == RespondentAttributeCodeMailAddress)
            {
                MailAddress = value;
                return;
            }

            if (respondentAttributeCode == RespondentAttributeCodeDefaultPackage)
            {
                PackageNum = value;
                return;
            }

            // The map is built on first use from fields with a non-empty respondent attribute code
            // and stored in a static field. It is therefore shared by every Organization and stays
            // fixed for the process. Dictionary.Add throws ArgumentException if two fields share a
            // respondent attribute code.
            if (s_respondentAttributeCodeToFieldMap == null)
            {
                s_respondentAttributeCodeToFieldMap = new Dictionary<string, AdditionalInfoField>();
                foreach (AdditionalInfoField field in GetAdditionalInfoFieldsCache().Where(field => !String.IsNullOrEmpty(field.RespondentAttributeCode)))
                {
                    s_respondentAttributeCodeToFieldMap.Add(field.RespondentAttributeCode, field);
                }
            }

            AdditionalInfoField additionalField = null;
            // Unlike UpdateOrInsertNotMultipleFieldValue, an unknown code throws here instead of
            // being ignored.
            if (!s_respondentAttributeCodeToFieldMap.TryGetValue(respondentAttributeCode, out additionalField))
            {
                throw new ArgumentException(String.Format("Поле c кодом атрибута респондента=\"{0}\" не найдено", respondentAttributeCode));
            }

            if (additionalField.Multiple)
            {
                // All values are passed on, so the stored set becomes exactly this list. An empty
                // values array removes every stored value of the field.
                SetMultipleFieldValues(additionalField, values.ToList());
            }
            else
            {
                AdditionalInfoFieldValue additionalFieldValue = this[additionalField.Code];
                if (additionalFieldValue != null)
                {
                    additionalFieldValue.Value = value;
                }
                else
                {
                    additionalFieldValue = new AdditionalInfoFieldValue
                                   {
                                       Field = additionalField,
                                       OrderIndex = additionalField.Ordering,
                                       Organization = this,
                                       Value = value
                                   };
                    AdditionalInfoFieldValues.Add(additionalFieldValue);
                }
            }
        }
        #endregion

        #region ОКПО
        /// <summary>
        /// Получить полную длину кода окпо
        /// </summary>
        /// <param name="okpo"></param>
        /// <returns></returns>
        public static string GetFullLengthOkpo(string okpo)
        {
            long tmpOkpo;
            // Empty, too long or non-numeric input is returned unchanged, and Validate's OKPO
            // pattern then rejects it. long.TryParse accepts surrounding whitespace, so " 12" is
            // padded to "00000012".
            if (string.IsNullOrEmpty(okpo) || okpo.Length > MAX_OKPO_LENGTH || !long.TryParse(okpo, out tmpOkpo))
            {
                return okpo;
            }

            // вычисление полной длины кода ОКПО
            int okpoFullLength = MAX_OKPO_LENGTH;
            // The width is the smallest of 8, 10, 12 and 14 that fits the input: 9 digits give 10,
            // 11 digits give 12, and 13 digits give 14.
            if (okpo.Length <= 8)
            {
                okpoFullLength = 8;
            }
            else
            {
                if (okpo.Length <= 10)
                {
                    okpoFullLength = 10;
                }
                else
                {
                    if (okpo.Length <= 12)
                    {
                        okpoFullLength = 12;
                    }
                }
            }
            // Pads with leading zeros to the chosen width without truncating. For example "123"
            // becomes "00000123" and "123456789" becomes "0123456789". A value with leading
            // zeros is reparsed, so "0001" becomes "00000001".
            return tmpOkpo.ToString(new string('0', okpoFullLength));
        }

        #endregion



        /// <summary>
        /// Получить кэш всех доп. полей
        /// </summary>
        public static IList<AdditionalInfoField> GetAdditionalInfoFieldsCache()
        {
            // The fields are read once, ordered by Ordering ascending, inside a context that is
            // disposed right after the list is read. Nothing in this class resets this cache, so
            // the definitions stay as first read for the process lifetime. The two derived caches
            // below are built from this list.
            if (_additionalInfoFieldsCache == null)
            {
                using (OfflineDbSessionContext context = Database.Instance.CreateContext())
                {
                    _additionalInfoFieldsCache =
                            context.Session.CreateCriteria(typeof(AdditionalInfoField))
                            .AddOrder(Order.Asc("Ordering"))
                            .List<AdditionalInfoField>();
                }
            }
            return _additionalInfoFieldsCache;
        }

        private static IList<AdditionalInfoField> _additionalInfoFieldsCache;

        /// <summary>
        /// Получить кэш доп. полей, не имеющих множественности
        /// </summary>
        public static IList<AdditionalInfoField> GetAdditionalNotMultipleFields()
        {
            if (_additionalNotMultipleFieldsCache == null)
            {
                // Filtered once from the full cache, keeping its Ordering order.
                var additionalInfoFields = new List<AdditionalInfoField>(GetAdditionalInfoFieldsCache().Count);

                foreach (AdditionalInfoField additionalInfoField in GetAdditionalInfoFieldsCache())
                {
                    if (!additionalInfoField.Multiple)
                    {
                        additionalInfoFields.Add(additionalInfoField);
                    }
                }
                _additionalNotMultipleFieldsCache = additionalInfoFields;
            }
            return _additionalNotMultipleFieldsCache;
        }

        private static IList<AdditionalInfoField> _additionalNotMultipleFieldsCache;

        /// <summary>
        /// Получает сопоставление кода доп поля со сущностью поля
        /// </summary>
        /// <returns></returns>
        public static IDictionary<string, AdditionalInfoField> GetAdditionalFieldCodeToFieldMap()
        {
            // Keyed by Field.Code. Dictionary.Add throws if two definitions share a code, and that
            // would make this method and AreRequiredFieldsFilled fail.
            if (_additionalFieldCodeToFieldMap == null)
            {
                _additionalFieldCodeToFieldMap = new Dictionary<string, AdditionalInfoField>();
                foreach (AdditionalInfoField field in GetAdditionalInfoFieldsCache())
                {
                    _additionalFieldCodeToFieldMap.Add(field.Code, field);
                }
            }

            return _additionalFieldCodeToFieldMap;
        }

        private static IDictionary<string, AdditionalInfoField> _additionalFieldCodeToFieldMap;

        /// <summary>
        /// Привязка доп. поля к атрибуту респондента
        /// </summary>
        private static Dictionary<String, AdditionalInfoField> s_respondentAttributeCodeToFieldMap;

        /// <summary>
        /// Является ли доп. поле необходимым
        /// </summary>
        /// <param name="fieldCode"></param>
        /// <returns></returns>
        public static bool IsRequiredAdditionalField(string fieldCode)
        {
            if (fieldCode == null)
            {
                throw new ArgumentNullException("fieldCode");
            }

            // Only the key set is consulted, and the match is exact and case-sensitive, so "okato"
            // is required while "OKATO" is not.
            return _requiredAdditionalFieldsCodesSet.ContainsKey(fieldCode);
        }

        /// <summary>
        /// Проверяет, что заполнены все требуемые поля типа строка
        /// </summary>
        /// <typeparam name="T">Тип обработчика объекта</typeparam>
        /// <param name="orgRepr">Обработчик объекта</param>
        /// <param name="orgNameProvider">Метод получения наименования организации</param>
        /// <param name="orgOkpoProvider">Метод получения ОКПО организации</param>
        /// <param name="additionalFieldValueByCodeProvider">Метод получения значения дополнительного поля по коду</param>
        /// <param name="notFilledRequiredFieldsNames">Имена незаполнены обязательных полей</param>
        /// <returns>true - все обязательные поля заполнены; false - есть незаполненные обязательные поля</returns>
        public static bool AreRequiredFieldsFilled<T>(T orgRepr,
            global::OfflineApplication.Business.Misc.Delegates.Func<T, String> orgNameProvider,
            global::OfflineApplication.Business.Misc.Delegates.Func<T, String> orgOkpoProvider,
            global::OfflineApplication.Business.Misc.Delegates.Func<T, String, String> additionalFieldValueByCodeProvider,
            out String[] notFilledRequiredFieldsNames)
            where T : class
        {
            // Reads the organization only through the three provider delegates, so the same rules
            // apply to any representation of its data.
            if (orgRepr == null)
            {
                throw new ArgumentNullException("orgRepr");
            }
            if (orgNameProvider == null)
            {
                throw new ArgumentNullException("orgNameProvider");
            }
            if (orgOkpoProvider == null)
            {
                throw new ArgumentNullException("orgOkpoProvider");
            }
            if (additionalFieldValueByCodeProvider == null)
            {
                throw new ArgumentNullException("additionalFieldValueByCodeProvider");
            }

            List<String> notFilledRequiredFields = new List<string>();

            // A missing name and OKPO are reported first, by their descriptions, ahead of any
            // additional field names.
            if (String.IsNullOrEmpty(orgNameProvider(orgRepr)))
            {
                notFilledRequiredFields.Add(PropertyDescriptionShortName);
            }
            if(String.IsNullOrEmpty(orgOkpoProvider(orgRepr)))
            {
                notFilledRequiredFields.Add(PropertyDescriptionOkpo);
            }

            // The organization counts as a child only when the is_child_org value equals
            // AdditionalInfoFieldValue.BoolStrReprTrue exactly. Any other value, null included,
            // means not a child.
            var isChild = additionalFieldValueByCodeProvider(orgRepr, AdditionalFieldCodeIsChildOrg) == AdditionalInfoFieldValue.BoolStrReprTrue;

            IDictionary<String, AdditionalInfoField> additionalFieldsCodeToFieldMap = GetAdditionalFieldCodeToFieldMap();
            foreach (String additionalFieldCode in _requiredAdditionalFieldsCodesSet.Keys)
            {
                // поле ОКПО головной организации обязательное, только когда организация дочерняя
                if (additionalFieldCode == AdditionalFieldCodeHeadOrgOkpo && !(additionalFieldCode == AdditionalFieldCodeHeadOrgOkpo & isChild))
                {
                    continue;
                }

                if (String.IsNullOrEmpty(additionalFieldValueByCodeProvider(orgRepr, additionalFieldCode)))
                {
                    // The reported text is the field definition's Name from the database. A
                    // required code with no definition there makes this lookup throw
                    // KeyNotFoundException.
                    notFilledRequiredFields.Add(additionalFieldsCodeToFieldMap[additionalFieldCode].Name);
                }
            }

            // The out array is always assigned and is empty when everything is filled. The return
            // value is true exactly when it is empty.
            notFilledRequiredFieldsNames = notFilledRequiredFields.ToArray();
            return notFilledRequiredFields.Count == 0;
        }

        /// <summary>
        /// Создает объект для валидации
        /// </summary>
        /// <param name="fieldName">Имя поля</param>
        /// <param name="extendedKey">Для доп. индекса укажите код дополнительного поля, для других полей ничего</param>
        /// <returns>Объект для работы с валидацией</returns>
        public static IValueValidator CreateFieldValidator(String fieldName, Object extendedKey = null)
        {
            // Among the main properties only ShortName and Okpo have validators. MailAddress,
            // Comment, PackageNum and any other name fall through to the null return.
            switch (fieldName)
            {
                case PropertyNameShortName:
                    return new StringNotEmptyValidator(SHORTNAME_EMPTY_ERROR_MESSAGE);

                case PropertyNameOkpo:
                    // OKPO must match the digit pattern and must also contain a non-zero
                    // character, so "00000000" is refused.
                    return RegexValidator.Create(OKPO_PATTERN, OKPO_ERROR_MESSAGE)
                        .Add(ONE_NON_ZERO_SYMBOL_PATTERN, ONE_NON_ZERO_SYMBOL_MESSAGE_TEMPLATE.Fmt("Код ОКПО"));


                // For additional fields, callers pass this keyword as fieldName and the field code
                // as extendedKey, which is compared through ToString.
                case AdditionalFieldNameKeyWord:
                    if (extendedKey == null)
                    {
                        throw new ArgumentNullException("extendedKey");
                    }

                    switch (extendedKey.ToString())
                    {
                        case AdditionalFieldCodeOkato:
                            return RegexValidator.Create(OKATO_PATTERN, OKATO_ERROR_MESSAGE)
                                .Add(ONE_NON_ZERO_SYMBOL_PATTERN, ONE_NON_ZERO_SYMBOL_MESSAGE_TEMPLATE.Fmt("Код ОКАТО"));

                        case AdditionalFieldCodeOkatoReg:
                            return RegexValidator.Create(OKATO_PATTERN, OKATOREG_ERROR_MESSAGE)
                                .Add(ONE_NON_ZERO_SYMBOL_PATTERN, ONE_NON_ZERO_SYMBOL_MESSAGE_TEMPLATE.Fmt("Код ОКАТО по месту регистрации"));

                        case AdditionalFieldCodeOkved:
                            return new RegexValidator(OKVED_PATTERN, OKVED_ERROR_MESSAGE);

                        case AdditionalFieldCodeOkopf:
                            return new RegexValidator(OKOPF_PATTERN, OKOPF_ERROR_MESSAGE);

                        case AdditionalFieldCodeOktmo:
                            return RegexValidator.Create(OKTMO_PATTERN, OKTMO_ERROR_MESSAGE)
                                .Add(ONE_NON_ZERO_SYMBOL_PATTERN, ONE_NON_ZERO_SYMBOL_MESSAGE_TEMPLATE.Fmt("Код ОКТМО"));

                        case AdditionalFieldCodeOktmoReg:
                            return RegexValidator.Create(OKTMO_PATTERN, OKTMOREG_ERROR_MESSAGE)
                                .Add(ONE_NON_ZERO_SYMBOL_PATTERN, ONE_NON_ZERO_SYMBOL_MESSAGE_TEMPLATE.Fmt("Код ОКТМО по месту регистрации"));

                        case AdditionalFieldCodeOkfs:
                            return new RegexValidator(OKFS_PATTERN, OKFS_ERROR_MESSAGE);

                        case YRYPRAV_FIELD_NAME:
                            return new RegexValidator(YRYPRAV_PATTERN, YRYPRAV_ERROR_MESSAGE);

                        case OGRN_FIELD_NAME:
                            return new RegexValidator(OGRN_PATTERN, OGRN_ERROR_MESSAGE);

                        case INN_FIELD_NAME:
                            return new RegexValidator(INN_PATTERN, INN_ERROR_MESSAGE);

                        case AdditionalFieldCodeType:
                            return new RegexValidator(TYP_PATTERN, TYP_ERROR_MESSAGE);

                        case OKCM_FIELD_NAME:
                            return new RegexValidator(OKCM_PATTERN, OKCM_ERROR_MESSAGE);

                        case INV_FIELD_NAME:
                            return new RegexValidator(INV_PATTERN, INV_ERROR_MESSAGE);

                        case NORD_FIELD_NAME:
                            return new RegexValidator(NORD_PATTERN, NORD_ERROR_MESSAGE);

                        case AdditionalFieldCodeMainOkved:
                            return new RegexValidator(AdditionalFieldValidatePatternMainOkved, AdditionalFieldErrorMessageMainOkved);

                        case AdditionalFieldCodeOkved2:
                            return new RegexValidator(AdditionalFieldValidatePatternOkved2, AdditionalFieldErrorMessageOkved2);

                        case AdditionalFieldCodeOkogu:
                            return new RegexValidator(AdditionalFieldValidatePatternOkogu, AdditionalFieldErrorMessageOkogu);

                        // Признак субъекта естественных монополий -- нет валидации

                        case AdditionalFieldCodeGosSectorMark:
                            return new RegexValidator(AdditionalFieldValidatePatternGosSectorMark, AdditionalFieldErrorMessageGosSectorMark);

                        case AdditionalFieldCodeSimpleTaxMark:
                            return new RegexValidator(AdditionalFieldValidatePatternSimpleTaxMark, AdditionalFieldErrorMessageSimpleTaxMark);

                        case AdditionalFieldCodePrivatizedPropertyMark:
                            return new RegexValidator(AdditionalFieldValidatePatternPrivatizedPropertyMark, AdditionalFieldErrorMessagePrivatizedPropertyMark);


                        case AdditionalFieldCodeLocalUnitsCount:
                            return new RegexValidator(AdditionalFieldValidatePatternLocalUnitsCount, AdditionalFieldErrorMessageLocalUnitsCount);

                        // Коды служебных признаков -- нет валидации

                        case AdditionalFieldCodeGsObjectType:
                            return new RegexValidator(AdditionalFieldValidatePatternGsObjectType, AdditionalFieldErrorMessageGsObjectType);

                        // is_child_org, the monopoly mark and service attribute code fields, and
                        // unknown codes all get no validator and end with null.
                        // ValidateAdditionalField throws for such a code, so none of them may
                        // enter _validateableAdditionalFieldsCodes without a case here.
                        case AdditionalFieldCodeIsChildOrg:
                            break;

                        case AdditionalFieldCodeHeadOrgOkpo:
                            return new RegexValidator(AdditionalFieldValidatePatternHeadOrgOkpo, AdditionalFieldErrorMessageHeadOrgOkpo);

                        case EMAIL_FIELD_NAME:
                            // Email is checked both for format and for the 512-character limit,
                            // with the case-insensitive options set on the validator.
                            return RegexValidator.Create(EMAIL_PATTERN, EMAIL_ERROR_MESSAGE)
                                .Add(MAX_EMAIL_LENGTH_PATTERN, MAX_EMAIL_LENGTH_MESSAGE)
                                .SetOptions(EMAIL_REGEXOPTIONS);

                        default:
                            break;
                    }
                    break;
            }

            // Null means no validation is defined for this name and key.
            return null;
        }

        #region Методы "Worker"'а

        /// <summary>
        /// Строка отображения
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Produces, for example, "<00000123 - Name>". Null parts concatenate as empty, giving
            // "< - >".
            return "<" + Okpo + " - " + ShortName + ">";
        }

        #endregion Методы "Worker"'а

        /// <summary>
        /// Пароль для получения пачек на портале
        /// </summary>
        public string Password { get; set; }

        #region IBaseFieldValue members

        /// <summary>
        /// Получить краткое наименование объекта
        /// </summary>
        /// <returns></returns>
        public string GetShortName()
        {
            return ShortName;
        }
        #endregion IBaseFieldValue members

        #region Implements IValidatable

        /// <summary>
        /// Валидация всех полей
        /// </summary>
        /// <returns></returns>
        public ValidationResult Validate(NHibernate.ISession session)
        {
            ValidationResult retVal = new ValidationResult();
            #region Наименование
            // The name is trimmed before the check, so a name of only spaces counts as empty.
            if ((ShortName == null) || (string.IsNullOrEmpty(ShortName.Trim())))
            {
                retVal.AddError(new ValidationError(SHORTNAME_EMPTY_ERROR_MESSAGE, PropertyNameShortName, ValidationStatus.Error));
            }
            #endregion
            #region ОКПО
            // проверка на формат ОКПО
            if (Okpo == null || !Regex.IsMatch(Okpo, OKPO_PATTERN))
            {
                retVal.AddError(new ValidationError(OKPO_ERROR_MESSAGE, PropertyNameOkpo, ValidationStatus.Error));
            }
            // также проверим на уникальность
            else if (session
                                                                .CreateCriteria(typeof(Organization))
                                                                .SetProjection(Projections.Id())
                                                                .Add(Restrictions.Eq(Projections.Property(PropertyNameOkpo), Okpo))
                                                                .Add(Restrictions.Not(Restrictions.Eq("Id", Id)))
                                                                .List().Count > 0)
            {
                // The uniqueness query runs only when the format is valid. It counts organizations
                // with the same padded OKPO whose Id differs from this one's, so re-saving an
                // existing record does not clash with itself.
                retVal.AddError(new ValidationError("Организация с таким ОКПО уже существует", PropertyNameOkpo, ValidationStatus.Error));
            }
            #endregion

            #region ВалидацияДополнительныхПолей

            // Each additional field is checked on its own and every error is collected. Validation
            // does not stop at the first failure.
            foreach (string fieldKey in _validateableAdditionalFieldsCodes)
            {
                ValidateAdditionalField(retVal, fieldKey);
            }
            #endregion ВалидацияДополнительныхПолей

            return retVal;
        }

        /// <summary>
        /// Валидация дополнительного поля
        /// </summary>
        /// <param name="result"></param>
        /// <param name="additionalFieldCode"></param>
        private void ValidateAdditionalField(ValidationResult result, string additionalFieldCode)
        {
            // Only codes with a stored row are checked. An absent field is not an error here;
            // required fields are handled by AreRequiredFieldsFilled.
            AdditionalInfoFieldValue field = this[additionalFieldCode];
            if (field != null)
            {
                IValueValidator validator = GetFieldValidator(AdditionalFieldNameKeyWord, additionalFieldCode);
                if (validator == null)
                {
                    throw new InvalidOperationException(String.Format("Для поля '{0}' не задан способ валидации.", additionalFieldCode));
                }
                // A null or empty result means the value passed. Otherwise the text becomes the
                // error, tagged with the field code.
                string validateResult = validator.ValidateValue(field.Value);
                if (!String.IsNullOrEmpty(validateResult))
                {
                    result.AddError(new ValidationError(validateResult, additionalFieldCode, ValidationStatus.Error));
                }
            }
        }

        /// <summary>
        /// Получить валидатор для поля
        /// </summary>
        /// <param name="fieldName">Имя поля</param>
        /// <param name="extendedKey">Для доп. индекса укажите код дополнительного поля, для других полей ничего</param>
        /// <returns></returns>
        public IValueValidator GetFieldValidator(String fieldName, Object extendedKey)
        {
            // Instance wrapper over the static factory, so Validate and instance callers get the
            // same validators.
            return CreateFieldValidator(fieldName, extendedKey);
        }
        #endregion // Implements IValidatable

        #region Enum codes manipulating

        /// <summary>
        /// Получить список кодов ников
        /// </summary>
        /// <param name="codesRepr">Строка с кодами ников</param>
        /// <param name="codesSeparator">Разделитель кодов</param>
        /// <returns></returns>
        public static string[] ParseEnumStringCodes(string codesRepr, char codesSeparator)
        {
            // A plain split with no trimming: "1,,3" gives ["1", "", "3"], and the Check methods
            // reject the empty entry. Null or empty input gives an empty array.
            return (!string.IsNullOrEmpty(codesRepr) ? codesRepr.Split(codesSeparator) : new string[] { });
        }

        /// <summary>
        /// Сформировать строку кодов ников
        /// </summary>
        /// <param name="codes">Коды кодов ников</param>
        /// <param name="codesSeparator">Разделитель кодов</param>
        /// <returns></returns>
        public static string FormatEnumStringCodes(string[] codes, char codesSeparator)
        {
            // Inverse of ParseEnumStringCodes: ["1", "3"] with ',' gives "1,3". A null or empty
            // array gives the empty string.
            return (codes != null && codes.Length > 0 ? string.Join(codesSeparator.ToString(), codes) : string.Empty);
        }

        /// <summary>
        /// Проверить код субъекта естественных монополий
        /// </summary>
        /// <param name="monopolyMarkCodes">Код</param>
        /// <param name="errorMessage">Сообщение об ошибке (пустая строка, если код корректен)</param>
        /// <returns></returns>
        public static bool CheckMonopolyMarkCodesIsValid(int monopolyMarkCodes, out string errorMessage)
        {
            // Valid codes are the keys of the fixed dictionary: 1 to 9, 11 and 13, so 10 and 12
            // are rejected. On success errorMessage is null.
            bool isValid = _monopolyMarkCodesDictionary.ContainsKey(monopolyMarkCodes);
            errorMessage = isValid ? null : string.Format("Код '{0}' не является кодом субъекта естественных монополий", monopolyMarkCodes);
            return isValid;
        }

        /// <summary>
        /// Проверить коды субъектов естественных монополий
        /// </summary>
        /// <param name="monopolyMarkCodes">Коды</param>
        /// <param name="errorMessage">Сообщение об ошибке (пустая строка, если коды корректны)</param>
        /// <returns></returns>
        public static bool CheckMonopolyMarkCodesAreValid(string[] monopolyMarkCodes, out string errorMessage)
        {
            if (monopolyMarkCodes == null)
            {
                throw new ArgumentNullException("monopolyMarkCodes");
            }

            errorMessage = null;
            // An empty set is valid. A null set has already thrown above.
            if (monopolyMarkCodes.Length == 0)
            {
                return true;
            }

            // Checking stops at the first bad code, so only one message is returned. For each code
            // the checks run in this order: empty entry, non-number, then number outside the
            // dictionary.
            for (int codeIndex = 0; codeIndex < monopolyMarkCodes.Length; ++codeIndex)
            {
                var codeText = monopolyMarkCodes[codeIndex];
                if (string.IsNullOrEmpty(codeText))
                {
                    errorMessage = "Набор кодов содержит пустой код";
                    return false;
                }

                int code;
                if (!int.TryParse(codeText, out code))
                {
                    errorMessage = "Набор кодов содержит код не являющийся числовым значением";
                    return false;
                }

                if (!CheckMonopolyMarkCodesIsValid(code, out errorMessage))
                {
                    return false;
                }
            }

            // Duplicates are looked for only after every code has passed, by comparing the
            // strings: ["1", "1"] fails here with the repeated-elements message.
            if (new HashSet<string>(monopolyMarkCodes).Count !=
                monopolyMarkCodes.Length)
            {
                errorMessage = "Набор кодов содержит повторяющиеся элементы";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Проверить код служебного признака
        /// </summary>
        /// <param name="serviceAttributeCode">Код</param>
        /// <param name="errorMessage">Сообщение об ошибке (пустая строка, если код корректен)</param>
        /// <returns></returns>
        public static bool CheckServiceAttributeCodeIsValid(int serviceAttributeCode, out string errorMessage)
        {
            // Keys run from 1 to 47 with gaps at 7, 9, 12 and 22, so a code such as 7 is rejected.
            // On success errorMessage is null.
            bool isValid = _serviceAttributeCodesDictionary.ContainsKey(serviceAttributeCode);
            errorMessage = isValid ? null : string.Format("Код '{0}' не является кодом служебного признака", serviceAttributeCode);
            return isValid;
        }

        /// <summary>
        /// Проверить коды служебных признаков
        /// </summary>
        /// <param name="serviceAttributeCodes">Коды</param>
        /// <param name="errorMessage">Сообщение об ошибке (пустая строка, если коды корректны)</param>
        /// <returns></returns>
        public static bool CheckServiceAttributeCodesAreValid(string[] serviceAttributeCodes, out string errorMessage)
        {
            if (serviceAttributeCodes == null)
            {
                throw new ArgumentNullException("serviceAttributeCodes");
            }

            errorMessage = null;
            if (serviceAttributeCodes.Length == 0)
            {
                return true;
            }

            // Same sequence of checks as CheckMonopolyMarkCodesAreValid, but against the service
            // attribute dictionary. Duplicates are again checked only after all codes pass.
            for (int codeIndex = 0; codeIndex < serviceAttributeCodes.Length; ++codeIndex)
            {
                var codeText = serviceAttributeCodes[codeIndex];
                if (string.IsNullOrEmpty(codeText))
                {
                    errorMessage = "Набор кодов содержит пустой код";
                    return false;
                }

                int code;
                if (!int.TryParse(codeText, out code))
                {
                    errorMessage = "Набор кодов содержит код не являющийся числовым значением";
                    return false;
                }

                if (!CheckServiceAttributeCodeIsValid(code, out errorMessage))
                {
                    return false;
                }
            }

            if (new HashSet<string>(serviceAttributeCodes).Count !=
                serviceAttributeCodes.Length)
            {
                errorMessage = "Набор кодов содержит повторяющиеся элементы";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Возвращает название множественного поля
        /// </summary>
        /// <param name="codeOfDictionary">Код множественного поля</param>
        public static string GetNameMultiDictionaryByCode(string codeOfDictionary)
        {
            // Maps a multiple field code to its display text. Unknown codes give the empty string.
            switch (codeOfDictionary)
            {
                case AdditionalFieldCodeNaturalMonopolyMark:
                    return AdditionalFieldErrorMessageNaturalMonopolyMark;

                case AdditionalFieldCodeServiceAttributeCodes:
                    return AdditionalFieldDescriptionServiceAttributeCodes;

                default:
                    return string.Empty;
            }
        }

        public static global::System.Collections.Generic.IDictionary<Int32, String> GetDictionaryByName(String nameOfDictionary)
        {
            // Returns the shared static dictionaries themselves, so any change a caller makes
            // affects every later code check. An unknown name gets a new empty dictionary.
            switch (nameOfDictionary)
            {
                case AdditionalFieldCodeNaturalMonopolyMark:
                    return _monopolyMarkCodesDictionary;

                case AdditionalFieldCodeServiceAttributeCodes:
                    return _serviceAttributeCodesDictionary;
                default:
                    return new Dictionary<Int32, String>();
            }
        }
        #endregion Enum codes manipulating


        /// <summary>
        /// Проверяет ОКАТО в зависимости от ТОГС
        /// </summary>
        /// <param name="okatoList">2 цифры первой позиции ОКАТО или ОКАТО регистрации</param>
        /// <param name="togsNumber">Номер ТОГС(код НСИ)</param>
        /// <returns>Строку сообщения, если не совпадает</returns>
        public static string ValidateOkatoByTogsNumber(string[] okatoList, string togsNumber)
        {
            // Rules are tried in array order and the first whose TOGS pattern matches wins. For
            // togsNumber "74" the second rule applies, so some OKATO must start with "71". For
            // "45" only the last rule matches, and it requires "45". The last rule's prefix is
            // computed before any matching, and a null togsNumber makes Regex.IsMatch throw
            // ArgumentNullException.
            var matchedRule = new[] { new { Togs = TOGSOKATO_TOGS_PATTERN1, Okato = TOGSOKATO_OKATO_PATTERN1, Message = TOGSOKATO_OKATO_MESSAGE1 },
            new { Togs = TOGSOKATO_TOGS_PATTERN2, Okato = TOGSOKATO_OKATO_PATTERN2, Message = TOGSOKATO_OKATO_MESSAGE2 },
            new { Togs = TOGSOKATO_TOGS_PATTERN4, Okato = TOGSOKATO_OKATO_PATTERN4, Message = TOGSOKATO_OKATO_MESSAGE4 },
            new { Togs = TOGSOKATO_TOGS_PATTERN3, Okato = StringExtention.Substr(togsNumber, 0, 2), Message = TOGSOKATO_OKATO_MESSAGE3 }}.
            FirstOrDefault(e => Regex.IsMatch(togsNumber, e.Togs));
            // No rule matches an empty or whitespace-only TOGS number, and then no check is made.
            if (matchedRule != null)
            {
                // One OKATO with the right prefix is enough, and empty entries are skipped. If
                // none matches, the chosen rule's message is returned. Null means the check passed
                // or did not apply.
                foreach (var okato in okatoList)
                {
                    //Если среди заполненных Окато есть удовлетворяющие условиям, то - ok
                    if (!String.IsNullOrEmpty(okato) && StringExtention.Substr(okato, 0, 2) == matchedRule.Okato)
                    {
                        return null;
                    }
                }
                return matchedRule.Message;
            }
            return null;
        }

        // пустой конструктор для инициализации другими полями
        public Organization()
        {
            // Starts with an empty set so the indexers and the set and update methods can add rows
            // without a null check.
            AdditionalInfoFieldValues = new HashSet<AdditionalInfoFieldValue>();
        }

        /// <summary>
        /// Коллекция дочерних организаций
        /// </summary>
        public ISet<Organization> ChildOrganizations
        {
            get; set;
        }

        /// <summary>
        /// Отчеты организации
        /// </summary>
        public ISet<ReportDocument> Reports
        {
            get; set;
        }
    }
}
