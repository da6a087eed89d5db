/*
 * Models a report file name of the form okud_idf_idp_okpo_year_period[_ext...][__date[_sys]].xml.
 * It is built either from values or by TryParse, and ToString turns it back into text. Each part
 * has a ValidateAndSet method that checks the part and assigns the property only on success. The
 * constructors and TryParse call these methods in field order and stop at the first failure. Okpo
 * is stored zero-padded, and SysInfo is accepted only together with a date because it lives in the
 * date segment.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Draveno.Cyrovel.Velbevo.Reports.Reports
{
    /// <summary>
    /// Имя файла отчета
    /// </summary>
    public class WsrtReportFileName
    {
        /// <summary>
        /// These are fixed-width digit patterns: seven digits for Okud, three for Idf and Idp, and
        /// four each for the year and the period number.
        /// </summary>
        public static Regex OkudRegex = new Regex("^\\d\\d\\d\\d\\d\\d\\d$");
        public static Regex IdfRegex = new Regex("^\\d\\d\\d$");
        public static Regex IdpRegex = new Regex("^\\d\\d\\d$");
        public static Regex PeriodYearRegex = new Regex("^\\d\\d\\d\\d$");
        public static Regex PeriodNumberRegex = new Regex("^\\d\\d\\d\\d$");
        /// <summary>
        /// The greedy prefix makes the match use the last "__" that is followed by twelve digits.
        /// </summary>
        private static readonly Regex s_tryGetDateRegex = new Regex(".*__(\\d\\d\\d\\d\\d\\d\\d\\d\\d\\d\\d\\d).*");

        /// <summary>
        /// Leaves every part null, for TryParse to fill through the validators.
        /// </summary>
        private WsrtReportFileName()
        {
        }

        public WsrtReportFileName(int okud, int idf, int idp, string okpo, int periodYear, int periodNumber,
            string[] extInfo = null, DateTime? date = null, string sysInfo = null)
            : this()
        {
            // Integers are zero-padded but not matched against the regexes: idf 5 becomes "005",
            // periodNumber 2 becomes "0002", and a value wider than the format keeps all its
            // digits.
            Okud = okud.ToString("0000000");
            Idf = idf.ToString("000");
            Idp = idp.ToString("000");
            PeriodYear = periodYear.ToString("0000");
            PeriodNumber = periodNumber.ToString("0000");
            if (!ValidateAndSetOkpo(okpo))
                throw new ArgumentException("okpo");
            if (!ValidateAndSetExtInfo(extInfo))
                throw new ArgumentException("extInfo");
            ParsedDate = date;
            // SysInfo without a date is rejected because ToString writes it only after the date
            // segment and TryParse reads it only from there. With a date, a null sysInfo leaves
            // SysInfo null.
            if ((sysInfo != null && !ParsedDate.HasValue) || !ValidateAndSetSysInfo(sysInfo))
                throw new ArgumentException("sysInfo");
        }

        public WsrtReportFileName(string okud, string idf, string idp, string okpo, string periodYear, string periodNumber,
            string[] extInfo = null, string date = null, string sysInfo = null)
            : this()
        {
            // Each string goes through its validator in turn, and the first failure throws
            // ArgumentException naming that parameter.
            if (!ValidateAndSetOkud(okud))
                throw new ArgumentException("okud");
            if (!ValidateAndSetIdf(idf))
                throw new ArgumentException("idf");
            if (!ValidateAndSetIdp(idp))
                throw new ArgumentException("idp");
            if (!ValidateAndSetOkpo(okpo))
                throw new ArgumentException("okpo");
            if (!ValidateAndSetPeriodYear(periodYear))
                throw new ArgumentException("periodYear");
            if (!ValidateAndSetPeriodNumber(periodNumber))
                throw new ArgumentException("periodNumber");
            if (!ValidateAndSetExtInfo(extInfo))
                throw new ArgumentException("extInfo");
            if (!ValidateAndSetDate(date))
                throw new ArgumentException("date");
            if ((sysInfo != null && !ParsedDate.HasValue) || !ValidateAndSetSysInfo(sysInfo))
                throw new ArgumentException("sysInfo");
        }

        /// <summary>
        /// Код ОКУД
        /// </summary>
        public string Okud { get; private set; }

        public bool ValidateAndSetOkud(string okud)
        {
            if (string.IsNullOrEmpty(okud) || !OkudRegex.IsMatch(okud))
                return false;
            Okud = okud;
            return true;
        }

        /// <summary>
        /// Идентификатор формы
        /// </summary>
        public string Idf { get; private set; }

        public bool ValidateAndSetIdf(string idf)
        {
            if (string.IsNullOrEmpty(idf) || !IdfRegex.IsMatch(idf))
                return false;
            Idf = idf;
            return true;
        }

        /// <summary>
        /// Идентификатор периодичности
        /// </summary>
        public string Idp { get; private set; }

        public bool ValidateAndSetIdp(string idp)
        {
            if (string.IsNullOrEmpty(idp) || !IdpRegex.IsMatch(idp))
                return false;
            Idp = idp;
            return true;
        }

        /// <summary>
        /// Код ОКПО
        /// </summary>
        public string Okpo { get; private set; }

        public bool ValidateAndSetOkpo(string okpo)
        {
            string normalized;
            // Okpo.TryParse accepts only 1 to 14 digits and stores the padded form, so "1234567"
            // becomes "01234567" and ToString may not repeat the parsed text. The class is named
            // in full because the Okpo property hides it here.
            if (string.IsNullOrEmpty(okpo) || !Draveno.Cyrovel.Velbevo.Reports.Reports.Okpo.TryParse(okpo, out normalized))
                return false;
            this.Okpo = normalized;
            return true;
        }

        /// <summary>
        /// Год
        /// </summary>
        public string PeriodYear { get; private set; }

        public bool ValidateAndSetPeriodYear(string periodYear)
        {
            if (string.IsNullOrEmpty(periodYear) || !PeriodYearRegex.IsMatch(periodYear))
                return false;
            PeriodYear = periodYear;
            return true;
        }

        /// <summary>
        /// Номер периода
        /// </summary>
        public string PeriodNumber { get; private set; }

        public bool ValidateAndSetPeriodNumber(string periodNumber)
        {
            if (string.IsNullOrEmpty(periodNumber) || !PeriodNumberRegex.IsMatch(periodNumber))
                return false;
            PeriodNumber = periodNumber;
            return true;
        }

        /// <summary>
        /// Дополнительные части имени
        /// </summary>
        public string[] ExtInfo { get; private set; }

        public bool ValidateAndSetExtInfo(string[] extInfo)
        {
            // Null means there are no extra parts. An empty item is refused because joining it in
            // ToString would produce a double underscore, which TryParse reads as the service
            // separator.
            if (extInfo != null && extInfo.Any(item => item == string.Empty))
                return false;
            ExtInfo = extInfo;
            return true;
        }

        /// <summary>
        /// Дата из имени файла
        /// </summary>
        public DateTime? ParsedDate { get; private set; }

        public static string DateFormat
        {
            get { return "yyyyMMddHHmm"; }
        }

        public bool ValidateAndSetDate(string date)
        {
            // Empty text fails and null clears ParsedDate and succeeds. Any other text must match
            // yyyyMMddHHmm exactly and is parsed with the current culture, since the provider is
            // null.
            if (date == string.Empty)
                return false;

            if (date == null)
            {
                ParsedDate = null;
                return true;
            }

            DateTime parsed;
            if (!DateTime.TryParseExact(date, DateFormat, null, DateTimeStyles.None, out parsed))
                return false;

            ParsedDate = parsed;
            return true;
        }

        /// <summary>
        /// Служебная информация
        /// </summary>
        public string SysInfo { get; private set; }

        public bool ValidateAndSetSysInfo(string sysInfo)
        {
            // Only the empty string fails; null is accepted and clears SysInfo.
            if (sysInfo == string.Empty)
                return false;
            SysInfo = sysInfo;
            return true;
        }

        /// <summary>
        /// Разбор имени файла
        /// </summary>
        public static bool TryParse(string source, out WsrtReportFileName reportFileName)
        {
            WsrtReportFileName result = new WsrtReportFileName();
            reportFileName = null;

            // Names that do not match the xml extension pattern fail at once; group 1 holds the
            // rest of the name.
            Match match = new Regex("^(.*).xml$").Match(source);
            if (!match.Success)
                return false;

            // The name splits on "__" into a main part and an optional service part.
            // RemoveEmptyEntries drops empty pieces, and more than two pieces fail below.
            string[] parts = match.Groups[1].Value.Split(new[] { "__" }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
                return false;

            // At least six underscore-separated fields are required, and fields from the seventh
            // on become ExtInfo. For example, six valid fields followed by "A" and "B" give
            // ExtInfo ["A", "B"].
            string[] mainParts = parts[0].Split(new[] { "_" }, StringSplitOptions.RemoveEmptyEntries);
            if (mainParts.Length < 6)
                return false;

            if (!result.ValidateAndSetOkud(mainParts[0])
                || !result.ValidateAndSetIdf(mainParts[1])
                || !result.ValidateAndSetIdp(mainParts[2])
                || !result.ValidateAndSetOkpo(mainParts[3])
                || !result.ValidateAndSetPeriodYear(mainParts[4])
                || !result.ValidateAndSetPeriodNumber(mainParts[5])
                || (mainParts.Length > 6 && !result.ValidateAndSetExtInfo(mainParts.Skip(6).ToArray())))
                return false;

            if (parts.Length == 1)
            {
                reportFileName = result;
                return true;
            }

            // The service part holds a date and optionally SysInfo; any other number of pieces
            // fails.
            string[] sysParts = parts[1].Split(new[] { "_" }, StringSplitOptions.RemoveEmptyEntries);
            if (sysParts.Length != 1 && sysParts.Length != 2)
                return false;

            if (!result.ValidateAndSetDate(sysParts[0])
                || (sysParts.Length == 2 && !result.ValidateAndSetSysInfo(sysParts[1])))
                return false;

            if (parts.Length == 2)
            {
                reportFileName = result;
                return true;
            }

            // A name with more than one "__" separator is not valid.
            return false;
        }

        /// <summary>
        /// Получение даты из имени файла
        /// </summary>
        public static DateTime? TryGetDate(string source)
        {
            try
            {
                // Null or empty input throws into the catch below, so every failure, including a
                // bad date, returns null.
                if (string.IsNullOrEmpty(source))
                    throw new ArgumentException("source");

                Match match = s_tryGetDateRegex.Match(source);
                DateTime date;
                if (!match.Success || !DateTime.TryParseExact(match.Groups[1].Value, DateFormat, null, DateTimeStyles.None, out date))
                    return null;

                return date;
            }
            catch
            {
                return null;
            }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // The layout mirrors what TryParse reads. The six main fields come first, then ExtInfo
            // joined by single underscores, then "__" with the date, then "_" with SysInfo, and
            // finally the .xml extension.
            sb.Append(string.Format("{0}_{1}_{2}_{3}_{4}_{5}", Okud, Idf, Idp, this.Okpo, PeriodYear, PeriodNumber));
            if (ExtInfo != null && ExtInfo.Any())
                sb.Append(string.Format("_{0}", string.Join("_", ExtInfo)));
            if (ParsedDate.HasValue)
                sb.Append(string.Format("__{0}", ParsedDate.Value.ToString(DateFormat)));
            if (SysInfo != null)
                sb.Append(string.Format("_{0}", SysInfo));
            sb.Append(".xml");
            return sb.ToString();
        }
    }
}
