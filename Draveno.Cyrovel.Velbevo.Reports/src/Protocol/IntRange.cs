using System;
using System.Text.RegularExpressions;

namespace Draveno.Cyrovel.Velbevo.Reports.Protocol
{
    /// <summary>
    /// Класс диапазона
    /// </summary>
    public class IntRange
    {
        /// <summary>
        /// Accepts "N" or "N-M" with digits only; there is no sign and no spaces.
        /// </summary>
        private static readonly Regex ParseRegex =
            new Regex("^(?<from>[0-9]+)(-(?<to>[0-9]+))?$");

        /// <summary>
        /// Нижняя граница
        /// </summary>
        public int From { get; private set; }

        /// <summary>
        /// Верхняя граница
        /// </summary>
        public int To { get; private set; }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="from">Нижняя граница</param>
        /// <param name="to">Верхняя граница</param>
        public IntRange(int from, int to)
        {
            // A reversed range is rejected, so From <= To always holds.
            if (from > to)
                throw new Exception(String.Format("Нижняя граница диапазона {0} больше верхней границы {1}", from, to));

            From = from;
            To = to;
        }

        /// <summary>
        /// Конструктор диапазона из одного значения
        /// </summary>
        public IntRange(int from) : this(from, from)
        {
        }

        /// <summary>
        /// Парсинг диапазона
        /// </summary>
        public static IntRange Parse(string str)
        {
            Match m = ParseRegex.Match(str);

            if (!m.Success)
                throw new Exception(String.Format("Некорректное задание диапазона \"{0}\": диапазон должен задаваться в формате ЧИСЛО-ЧИСЛО", str));

            // A single number gives a one-value range. Int32.Parse throws on digit strings that
            // overflow int.
            if (!m.Groups["to"].Success)
                return new IntRange(Int32.Parse(m.Groups["from"].Value));
            else
                return new IntRange(Int32.Parse(m.Groups["from"].Value), Int32.Parse(m.Groups["to"].Value));
        }

        /// <summary>
        /// Проверка на вхождение значения в диапазон
        /// </summary>
        public bool Contains(int val)
        {
            // Both ends are inclusive.
            return From <= val && val <= To;
        }

        /// <summary>
        /// ToString
        /// </summary>
        public override string ToString()
        {
            // A one-value range prints as that number alone, so Parse(ToString()) round-trips.
            if (From == To)
                return From.ToString();

            return From + "-" + To;
        }
    }
}
