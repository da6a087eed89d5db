/*
 * Checks that a code is 1 to 14 digits and pads it with leading zeros to the next width of 8, 10,
 * 12 or 14.
 */
using System;
using System.Text.RegularExpressions;

namespace Draveno.Cyrovel.Velbevo.Reports.Reports
{
    /// <summary>
    /// Работа с кодом ОКПО
    /// </summary>
    public static class Okpo
    {
        private const int MaxOkpoLength = 14;

        private static readonly Regex s_validationRegex = new Regex("^\\d{1,14}$");

        /// <summary>
        /// Дополнение кода ведущими нулями до 8, 10, 12 или 14 знаков
        /// </summary>
        public static string Normalize(string okpo)
        {
            long value;
            // Empty input, input over 14 characters, or input that is not a long is returned
            // unchanged rather than rejected; TryParse is the strict entry point.
            if (string.IsNullOrEmpty(okpo) || okpo.Length > MaxOkpoLength || !long.TryParse(okpo, out value))
            {
                return okpo;
            }

            int width;
            int length = okpo.Trim().Length;
            // Example: "1234567" has 7 characters, gets width 8 and becomes "01234567"; a
            // 9-character code gets width 10.
            if (length <= 8)
                width = 8;
            else if (length <= 10)
                width = 10;
            else if (length <= 12)
                width = 12;
            else
                width = MaxOkpoLength;

            return value.ToString(new string('0', width));
        }

        /// <summary>
        /// Проверка и нормализация кода
        /// </summary>
        public static bool TryParse(string source, out string okpo)
        {
            bool isValid = s_validationRegex.IsMatch(source);
            okpo = isValid ? Normalize(source) : null;
            return isValid;
        }
    }
}
