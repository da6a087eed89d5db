/*
 * Extracts and rewrites the meaningful part of report file names, which is the text before the
 * first double underscore. ChangeReportPeriodInFileName expects that part to begin with digit
 * fields of seven, three, three and 1 to 14 digits, and replaces only the year and period fields
 * after them.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Draveno.Cyrovel.Velbevo.Reports.Templates;

namespace Draveno.Cyrovel.Velbevo.Reports.Reports
{
    /// <summary>
    /// Работа с именами файлов отчетов
    /// </summary>
    public static class WsrReportFileNameHelper
    {
        /// <summary>
        /// Значимая часть имени файла (без расширения и служебной части)
        /// </summary>
        public static string GetFileNameMeanPart(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                throw new ArgumentNullException("fileName");

            // Path.GetInvalidFileNameChars includes directory separators, so a path is rejected
            // here, not only a bad name.
            if (fileName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                throw new ArgumentException(string.Format("Имя файла отчета '{0}' содержит недопустимые символы", fileName));

            string name = fileName;
            // Only the exact lowercase .xml extension is removed; any other extension stays in the
            // returned text.
            if (Path.GetExtension(name) == ".xml")
                name = Path.GetFileNameWithoutExtension(name);

            return name.Split(new[] { "__" }, StringSplitOptions.RemoveEmptyEntries)[0];
        }

        /// <summary>
        /// Замена отчётного периода в имени файла
        /// </summary>
        public static string ChangeReportPeriodInFileName(string fileName, int periodNumber, int periodYear, WsrtPeriodType periodType)
        {
            if (string.IsNullOrEmpty(fileName) || string.IsNullOrEmpty(fileName.Trim()))
                throw new ArgumentNullException("fileName");

            string name = Path.GetFileNameWithoutExtension(fileName);
            // Here any extension is dropped and everything from the first "__" on is discarded, so
            // the result never carries an extension or a service part.
            name = name.Split(new[] { "__" }, StringSplitOptions.None)[0];

            Regex regex = new Regex("(?<prefix>^\\d{7}_\\d{3}_\\d{3}_\\d{1,14}_)(?<year>\\d{4})_(?<period>\\d{4})(?<suffix>.*)");
            Match match = regex.Match(name);
            if (!match.Success)
                throw new ArgumentException("Передано имя файла не в формате УФ ЭВФ - " + fileName, "fileName");

            // Example: prefix "0000606_005_004_01234567_", suffix "_A", type value 4 and period 3
            // give the prefix, the four-digit year, then "_0403_A".
            return string.Format("{0}{1:0000}_{2:00}{3:00}{4}",
                match.Groups["prefix"].Value, periodYear, (int)periodType, periodNumber, match.Groups["suffix"].Value);
        }
    }
}
