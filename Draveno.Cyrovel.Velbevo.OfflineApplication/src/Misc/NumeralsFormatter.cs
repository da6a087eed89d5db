using System;
using System.Globalization;
using System.Text.RegularExpressions;

/// <summary>
/// Форматирование числа со словом в нужной форме: формат "W|% шаблон(,а,ов)" даёт "1 шаблон", "3 шаблона", "11 шаблонов"
/// (% - число, в скобках - окончания для 1, для 2-4 и для 5-20).
/// </summary>
public class NumeralsFormatter : IFormatProvider, ICustomFormatter
{
    private const string WORDS_FORMAT = "W|";

    private static readonly Regex _endings = new Regex(@"\(([^,()]*),([^,()]*),([^,()]*)\)");

    /// <summary>
    /// Культура форматирования чисел
    /// </summary>
    public CultureInfo CultureInfo { get; set; }

    public object GetFormat(Type formatType)
    {
        return formatType == typeof(ICustomFormatter) ? this : null;
    }

    public string Format(string format, object arg, IFormatProvider formatProvider)
    {
        if (format == null || !format.StartsWith(WORDS_FORMAT))
        {
            var formattable = arg as IFormattable;
            return formattable != null ? formattable.ToString(format, CultureInfo) : Convert.ToString(arg, CultureInfo);
        }

        long number = Convert.ToInt64(arg, CultureInfo);
        long lastTwo = Math.Abs(number) % 100;
        long last = lastTwo % 10;
        int form = (last == 1 && lastTwo != 11) ? 1 : (last >= 2 && last <= 4 && (lastTwo < 12 || lastTwo > 14)) ? 2 : 3;

        string pattern = format.Substring(WORDS_FORMAT.Length).Replace("%", number.ToString(CultureInfo));
        return _endings.Replace(pattern, m => m.Groups[form].Value);
    }
}
