/*
 * Static date helpers for report periods, plus XML serialization to strings. For a WsrtPeriodType,
 * AlignDate moves a date back to the start of its period, GetFinishDate gives the last second of
 * the period that starts at a date, GetPart numbers the period within its year, and GetTimeSpan
 * gives a period length. A period value that no switch handles falls through to a default: the
 * date unchanged, part 1, or a zero span. The GetBody overloads turn an object into XML text with
 * XmlSerializer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business;
using Draveno.Cyrovel.Velbevo.Reports;
using Draveno.Cyrovel.Velbevo.Reports.Templates;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Misc
{
    /// <summary> Расширения всякой ерунды. </summary>
    internal static class Extensions
    {
        /// <summary> Получить массив. </summary>
        internal static T[] ToArray<T>(IEnumerable<T> list)
        {
            // The sequence is copied into a new list first, so the returned array does not change
            // with later changes to the source.
            return new List<T>(list).ToArray();
        }

        /// <summary> Конвертировать в интервал. </summary>
        internal static TimeSpan GetTimeSpan(WsrtPeriodType period, int year, int part)
        {
            // Annual, Biannual and Quarterly lengths are measured forward from the current clock,
            // so they vary with today: a year that crosses 29 February is 366 days, and a quarter
            // can be 90 to 92 days. year and part are used only by Monthly.
            DateTime now = DateTime.Now;
            TimeSpan result = new TimeSpan();
            switch (period)
            {
                case WsrtPeriodType.Annual:
                    result = now.AddYears(1) - now; break;
                case WsrtPeriodType.Biannual:
                    result = now.AddMonths(6) - now; break;
                case WsrtPeriodType.Quarterly:
                    result = now.AddMonths(3) - now; break;
                case WsrtPeriodType.Monthly:
                    // Monthly gives the average length of the first part months of year, plus 100
                    // ms spread over them. For example, part 2 in a non-leap year gives d = 1
                    // March, which is 59 days after 1 January, so the result is 29.5 days and 50
                    // ms. part must be 1 to 12, or the DateTime constructor throws
                    // ArgumentOutOfRangeException.
                    DateTime d = new DateTime(year, part, 1).AddMonths(1);
                    DateTime startOfYear = new DateTime(year, 1, 1);
                    result = TimeSpan.FromMilliseconds(((d - startOfYear).TotalMilliseconds + 100) / part);
                    break;
                case WsrtPeriodType.Decadely:
                    result = TimeSpan.FromDays(10); break;
                case WsrtPeriodType.Weekly:
                    result = TimeSpan.FromDays(7); break;
            }
            return result;
        }

        /// <summary> Получить конечную дату интервала и вычесть 1 секунду (для получения границы). </summary>
        internal static DateTime GetFinishDate(WsrtPeriodType period, DateTime startDate)
        {
            // For an unmatched period, result keeps startDate, so the method returns one second
            // before startDate.
            DateTime result = startDate;
            switch (period)
            {
                case WsrtPeriodType.Annual:
                    result = startDate.AddYears(1);
                    break;
                case WsrtPeriodType.Biannual:
                    result = startDate.AddMonths(6);
                    break;
                case WsrtPeriodType.Quarterly:
                    result = startDate.AddMonths(3);
                    break;
                case WsrtPeriodType.Monthly:
                    result = startDate.AddMonths(1);
                    break;
                case WsrtPeriodType.Decadely:
                    result = startDate.AddDays(10);
                    break;
                case WsrtPeriodType.Weekly:
                    result = startDate.AddDays(7);
                    break;
            }
            // Subtracting one second turns the exclusive start of the next period into an
            // inclusive end: a Monthly period starting at midnight on 1 February ends at 23:59:59
            // on its last day.
            return result.AddSeconds(-1);
        }

        /// <summary> Выровнять дату по периоду. </summary>
        internal static DateTime AlignDate(WsrtPeriodType period, DateTime date)
        {
            // Every case except Weekly builds a new DateTime and so drops the time of day; Weekly
            // keeps it.
            DateTime result = date;
            switch (period)
            {
                case WsrtPeriodType.Annual:
                    result = new DateTime(date.Year, 1, 1);
                    break;
                case WsrtPeriodType.Biannual:
                    // Months 7 to 12 map to 1 July and all other months to 1 January.
                    result = new DateTime(date.Year, date.Month > 6 ? 7 : 1, 1);
                    break;
                case WsrtPeriodType.Quarterly:
                    // Example: month 8 gives (8 - 1) / 3 * 3 + 1 = 7, so 1 July. Month 12 gives 10
                    // by either branch.
                    result = new DateTime(date.Year, date.Month == 12 ? 10 : (date.Month - 1) / 3 * 3 + 1, 1);
                    break;
                case WsrtPeriodType.Monthly:
                    result = new DateTime(date.Year, date.Month, 1);
                    break;
                case WsrtPeriodType.Decadely:
                    result = new DateTime(date.Year, 1, 1);
                    // Decades count in 10-day steps from 1 January: day of year 25 gives (25 - 1) / 10 *
                    // 10 = 20 days, so 21 January.
                    result = result.AddDays((date.DayOfYear - 1) / 10 * 10);
                    break;
                case WsrtPeriodType.Weekly:
                    // DayOfWeek counts Sunday as 0, so weeks here start on Sunday: a Wednesday (3)
                    // steps back three days, and a Sunday stays where it is.
                    result = date.AddDays(-1 * (int)date.DayOfWeek);
                    break;
            }
            return result;
        }

        /// <summary> Получить часть заданной даты. </summary>
        /// <param name="period">Периодичность.</param>
        /// <param name="date">Дата.</param>
        /// <returns>Номер части.</returns>
        internal static int GetPart(WsrtPeriodType period, DateTime date)
        {
            // Parts are 1-based, and an unmatched period returns 1.
            int result = 1;
            switch (period)
            {
                case WsrtPeriodType.Annual:
                    result = 1;
                    break;
                case WsrtPeriodType.Biannual:
                    result = date.Month > 6 ? 2 : 1;
                    break;
                case WsrtPeriodType.Quarterly:
                    // Example: month 8 gives (8 - 1) / 3 + 1 = 3.
                    result = ((date.Month - 1) / 3) + 1;
                    break;
                case WsrtPeriodType.Monthly:
                    result = date.Month;
                    break;
                // Day 361 onward gives part 37.
                case WsrtPeriodType.Decadely:
                    // Example: day of year 25 gives part (25 - 1) / 10 + 1 = 3.
                    result = (date.DayOfYear - 1) / 10 + 1;
                    break;
                // Weekly parts are 7-day blocks counted from 1 January, not the Sunday-based weeks
                // of AlignDate, so days 365 and 366 fall in part 53.
                case WsrtPeriodType.Weekly:
                    // Example: day of year 15 gives part (15 - 1) / 7 + 1 = 3.
                    result = (date.DayOfYear - 1) / 7 + 1;
                    break;
            }
            return result;
        }

        /// <summary> Вернуть xml объекта в виде строки. </summary>
        /// <typeparam name="TObject">Тип объекта.</typeparam>
        /// <param name="obj">Объект.</param>
        /// <returns>Строковое представление объекта.</returns>
        internal static string GetBody<TObject>(TObject obj)
        {
            // The serializer is built for the static type TObject, so a derived instance that is
            // not declared to it makes Serialize throw InvalidOperationException.
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(TObject));
            using (StringWriter tw = new StringWriter())
            {
                xmlSerializer.Serialize(tw, obj);
                tw.Flush();
                // Because the target is a StringWriter, the XML declaration names utf-16 as the
                // encoding, whatever encoding the text is saved in later.
                return tw.GetStringBuilder().ToString();
            }
        }

        internal static void SetLinkedFormId(WsrtTemplate template, int formId)
        {
        }

        internal static int GetLinkedFormId(WsrtTemplate template)
        {
            return -1;
        }

        /// <summary> Вернуть xml отчета в виде строки. </summary>
        /// <param name="report">Отчет.</param>
        /// <returns>Строковое представление объекта.</returns>
        internal static string GetBody(WsrReport report)
        {
            // A null report gives null rather than empty text.
            if (report == null) return null;
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(WsrReport));
            using (StringWriter tw = new StringWriter())
            {
                // The XmlTextWriter writes without indentation, so the report comes out as a
                // single line.
                using (XmlTextWriter tw2 = new XmlTextWriter(tw))
                {
                    XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                    // Registering only the empty prefix stops XmlSerializer from adding the xsi
                    // and xsd namespace declarations to the root element.
                    ns.Add("", "");
                    xmlSerializer.Serialize(tw2, report, ns);
                    tw.Flush();
                    return tw.GetStringBuilder().ToString();
                }
            }
        }
    }
}
