/*
 * Parses a cell format description such as "N(15,2)" into a kind (text or number), a maximum
 * length and a number of fractional digits, which validators then read from the public fields. A
 * malformed or unknown description throws at construction, so every instance built from a string
 * carries parsed values. The parameterless constructor instead gives text of up to 255 characters
 * with no fractional part.
 */
using System;
using System.Text.RegularExpressions;

namespace Draveno.Cyrovel.Velbevo.Reports.Templates
{
    public class WsrtCellFormat
    {
        private const int MaxDefaultLength = 255;

        public WsrtCellFormatType FormatType;
        public int MaxLength;
        public int MaxScale;

        public WsrtCellFormat(string format)
        {
            FormatType = ParseFormat(format, out MaxLength, out MaxScale);
        }
        public WsrtCellFormat()
        {
            FormatType = WsrtCellFormatType.Text;
            MaxLength = MaxDefaultLength;
            MaxScale = 0;
        }

        /// <summary>
        /// Traced for "N(15,2)": the first word character directly before "(" is "N", giving
        /// Number, and the digits between the parentheses are "15,2", split into length 15 and
        /// scale 2. "C(50)" gives Text, length 50, scale 0. Any letter other than C or N throws,
        /// and only the first two numbers in the parentheses are read.
        /// </summary>
        private static WsrtCellFormatType ParseFormat(string format, out int maxLength, out int maxScale)
        {
            var result = WsrtCellFormatType.Unknown;
            maxScale = 0;
            maxLength = MaxDefaultLength;

            var matchRes = FormatPattern.Match(format);
            if (!matchRes.Success)
            {
                throw new Exception(String.Format("Описание формата ячейки некорректно: {0}", format));
            }
            switch (matchRes.Value)
            {
                case "C":
                    result = WsrtCellFormatType.Text;
                    break;
                case "N":
                    result = WsrtCellFormatType.Number;
                    break;
                default:
                    throw new Exception(String.Format("Задан неизвестный формат ячейки: {0} ({1})", matchRes.Value, format));
            }

            var matchOptions = OptionsPattern.Match(format);
            if (!matchOptions.Success)
            {
                throw new Exception(String.Format("Описание длины ячейки в формате некорректно: {0}", format));
            }

            var options = SplitPattern.Split(matchOptions.Value);

            if (options.Length == 0)
            {
                throw new Exception(String.Format("В формате не задана длина поля: {0}", format));
            }

            // The scale is parsed before the length, so when both numbers are bad the scale error
            // is the one reported. With a single number the scale keeps its default of 0.
            if ((options.Length > 1) && (!int.TryParse(options[1], out maxScale)))
            {
                throw new Exception(String.Format("В формате некорректно задано количество знаков в дробной части вещественного числа: {0} ({1})", options[1], format));
            }
            if (!int.TryParse(options[0], out maxLength))
            {
                throw new Exception(String.Format("В формате некорректно задана максимальная длина поля: {0} ({1})", options[0], format));
            }
            return result;
        }

        private static readonly Regex FormatPattern = new Regex(@"\w(?=\()");
        private static readonly Regex OptionsPattern = new Regex(@"(?<=\()((\d+),?)+(?=\))");
        private static readonly Regex SplitPattern = new Regex(@", | |,");
    }
}
