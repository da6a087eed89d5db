/*
 * Helpers for reporting periods and XML text. For a period type they compute its length, its last
 * second, the aligned start of the period holding a date, and that date's part number within the
 * year. They also copy sequences to arrays and serialize objects to XML strings. The period
 * methods keep no state. A period type outside their switch gives a zero span, one second before
 * the start, the unchanged date, or part 1.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Draveno.Cyrovel.Velbevo.Reports;
using Draveno.Cyrovel.Velbevo.Reports.Templates;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Misc
{
    /// <summary>
    /// Не убирать статичность, потому что хотят вызывать с одного экзэмпляра
    /// </summary>
    internal static class Extensions
	{
		/// <summary>
		///Преобразует IList в массив
		/// </summary>
		internal static T[] ToArray<T>(System.Collections.Generic.IEnumerable<T> list)
		{
			// Copies into a new list and then an array, so the result does not follow later
			// changes to the source.
			return new System.Collections.Generic.List<T>(list).ToArray();
		}

		/// <summary>
		/// Длительность периода
		/// </summary>
		internal static TimeSpan GetTimeSpan(WsrtPeriodType period, int year, int part)
		{
			// Year, half-year and quarter spans are measured from the current moment, so their
			// length depends on when this runs; a year that crosses a leap day gives 366 days.
			DateTime date = DateTime.Now;
			TimeSpan span = new TimeSpan();

			switch (period)
			{
				case WsrtPeriodType.ptYear: // year
					span = date.AddYears(1) - date;
					break;
				case WsrtPeriodType.ptHalfYear: // half year
					span = (date.AddMonths(6) - date);
					break;
				case WsrtPeriodType.ptQuarter: // quarter
					span = (date.AddMonths(3) - date);
					break;
				case WsrtPeriodType.ptMonth: // month
					span = TimeSpan.FromMilliseconds(((new DateTime(year, part, 1).AddMonths(1) -
                            new DateTime(year, 1, 1)).TotalMilliseconds + 100) / part);
					break;
				case WsrtPeriodType.ptDecade: // decade
					span = TimeSpan.FromDays(10);
					break;
				case WsrtPeriodType.ptWeek: // week
					span = TimeSpan.FromDays(7);
					break;
                // Any other period type returns a zero span.
                default:
                    break;
			}

			return span;
		}

		/// <summary>
		/// Конец периода
		/// </summary>
		internal static DateTime GetFinishDate(WsrtPeriodType period, DateTime startDate)
		{
			DateTime res = startDate;
			switch (period)
			{
				case WsrtPeriodType.ptYear: // year
					res = startDate.AddYears(1);
					break;
				case WsrtPeriodType.ptHalfYear: // half year
					res = startDate.AddMonths(6);
					break;
				case WsrtPeriodType.ptQuarter: // quarter
					res = startDate.AddMonths(3);
					break;
				case WsrtPeriodType.ptMonth: // month
					res = startDate.AddMonths(1);
					break;
				case WsrtPeriodType.ptDecade: // decade
					res = startDate.AddDays(10);
					break;
				case WsrtPeriodType.ptWeek: // week
					res = startDate.AddDays(7);
					break;
			}

			// Steps back one second to the last instant inside the period; a monthly start at
			// midnight on the first gives 23:59:59 on that month's last day.
			return res.AddSeconds(-1);
		}

		/// <summary>
		/// Выравнивание даты в соответсвеии с периодом
		/// </summary>
		internal static DateTime AlignDate(WsrtPeriodType period, DateTime date)
		{
			DateTime res = date;
			switch (period)
			{
				case WsrtPeriodType.ptYear: // year
					res = new DateTime(date.Year, 1, 1);
					break;
				case WsrtPeriodType.ptHalfYear: // half year
					// Months 1–6 align to month 1, and months 7–12 align to month 7.
					res = new DateTime(date.Year, date.Month > 6 ? 7 : 1, 1);
					break;
				case WsrtPeriodType.ptQuarter: // quarter
					// Example: month 8 gives (7 / 3) * 3 = 6, so the quarter starts on the first
					// of month 7.
					res = new DateTime(date.Year, 1 + (((date.Month - 1) / 3) * 3), 1);
					break;
				case WsrtPeriodType.ptMonth: // month
					res = new DateTime(date.Year, date.Month, 1);
					break;
				case WsrtPeriodType.ptDecade: // decade
					res = new DateTime(date.Year, 1, 1);
					// Example: day of year 25 gives (24 / 10) * 10 = 20, so the decade starts on
					// day 21.
					res = res.AddDays(((date.DayOfYear - 1) / 10) * 10);
					break;
				case WsrtPeriodType.ptWeek: // week
					// Moves back to the preceding Sunday (DayOfWeek 0) and keeps the time of day;
					// the other cases give midnight.
					res = date.AddDays(-1 * (int)date.DayOfWeek);
					break;
			}

			return res;
		}

		/// <summary>
		/// Получаем часть в периоде
		/// </summary>
		internal static int GetPart(WsrtPeriodType period, DateTime date)
		{
			int part = 1;
			switch (period)
			{
				case WsrtPeriodType.ptYear: // year
					part = 1;
					break;
				case WsrtPeriodType.ptHalfYear: // half year
					part = date.Month > 6 ? 2 : 1;
					break;
				case WsrtPeriodType.ptQuarter: // quarter
					// Example: month 8 gives (7 / 3) + 1 = 3.
					part = ((date.Month - 1) / 3) + 1;
					break;
				case WsrtPeriodType.ptMonth: // month
					part = date.Month;
					break;
				case WsrtPeriodType.ptDecade: // decade
					// Example: day of year 10 gives part 1, and day 11 gives part 2.
					part = ((date.DayOfYear - 1) / 10) + 1;
					break;
				case WsrtPeriodType.ptWeek: // week
					// Counted in seven-day blocks from the first day of the year; day 15 gives
					// part 3.
					part = ((date.DayOfYear - 1) / 7) + 1;
					break;
			}

			return part;
		}

		/// <summary>
		/// Получить тело объекта.
		/// </summary>
		internal static string GetBody<TObject>(TObject obj)
		{
			XmlSerializer xs = new XmlSerializer(typeof(TObject));
			using (StringWriter sw = new StringWriter())
			{
				xs.Serialize(sw, obj);
				sw.Flush();
				return sw.GetStringBuilder().ToString();
			}
		}

        internal static void SetLinkedFormId(WsrtTemplate template, int formId)
        {
        }
        internal static int GetLinkedFormId(WsrtTemplate template)
        {
            return -1;
        }

		/// <summary>
		/// Получить тело отчета.
		/// </summary>
		internal static string GetBody(WsrReport report)
		{
			if (report == null)
			{
				return null;
			}
			// A null report gives null rather than an empty document.
			XmlSerializer xs = new XmlSerializer(typeof(WsrReport));
			using (StringWriter sw = new StringWriter())
			{
				using (XmlWriter writer = new XmlTextWriter(sw))
				{
					XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
					// Mapping the empty prefix to the empty namespace keeps the serializer from
					// adding xsi and xsd declarations to the root element.
					ns.Add("", "");
					xs.Serialize(writer, report, ns);
					sw.Flush();
					return sw.GetStringBuilder().ToString();
				}
			}
		}
	}
}
