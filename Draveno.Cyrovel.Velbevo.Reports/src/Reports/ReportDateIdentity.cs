/*
 * Identifies a reporting period by year, period type and period number, and treats the integer
 * value of the period type as the number of periods in a year. Instances are validated on
 * construction, step forward and back across year boundaries, and can only be compared with
 * identities of the same period type. GetIncludedPeriods walks from start to end through repeated
 * GetNextPeriod calls.
 */
using System;
using System.Collections.Generic;
using Draveno.Cyrovel.Velbevo.Reports.Templates;

namespace Draveno.Cyrovel.Velbevo.Reports.Reports
{
    /// <summary>
    /// Идентификатор отчётного периода
    /// </summary>
    public struct ReportDateIdentity : IComparable<ReportDateIdentity>
    {
        public ReportDateIdentity(int year, WsrtPeriodType periodType, int periodNumber)
            : this()
        {
            if (year <= 0)
                throw new ArgumentOutOfRangeException("year", "Год должен быть больше 0");

            // Valid numbers run from 1 through (int)periodType inclusive, for example 1 to 4 when
            // the type's value is 4.
            if (periodNumber <= 0 || periodNumber > (int)periodType)
                throw new ArgumentOutOfRangeException("periodNumber",
                    string.Format("Номер идентификатора отчётного периода должен быть больше 0 и меньше значения типа периодичности (номер идентификатора отчётного периода {0}, значение типа периодичности {1})",
                        periodNumber, (int)periodType));

            Year = year;
            PeriodType = periodType;
            PeriodNumber = periodNumber;
        }

        /// <summary>
        /// Год
        /// </summary>
        public int Year { get; private set; }

        /// <summary>
        /// Периодичность
        /// </summary>
        public WsrtPeriodType PeriodType { get; private set; }

        /// <summary>
        /// Номер периода в году
        /// </summary>
        public int PeriodNumber { get; private set; }

        /// <summary>
        /// Предыдущий период
        /// </summary>
        public ReportDateIdentity GetPreviousPeriod()
        {
            int number = PeriodNumber - 1;
            // Going back from period 1 gives the last period of the previous year: (Y, 1) becomes
            // (Y-1, 4) for a type value of 4. For year 1, the constructor rejects year 0 and
            // throws.
            if (number <= 0)
                return new ReportDateIdentity(Year - 1, PeriodType, (int)PeriodType);

            return new ReportDateIdentity(Year, PeriodType, number);
        }

        /// <summary>
        /// Следующий период
        /// </summary>
        public ReportDateIdentity GetNextPeriod()
        {
            int number = PeriodNumber + 1;
            // Stepping past the last period moves to period 1 of the next year.
            if (number > (int)PeriodType)
                return new ReportDateIdentity(Year + 1, PeriodType, 1);

            return new ReportDateIdentity(Year, PeriodType, number);
        }

        public int CompareTo(ReportDateIdentity other)
        {
            // Identities of different period types have no order, so this method and all four
            // comparison operators throw ArgumentException for them.
            if (PeriodType != other.PeriodType)
                throw new ArgumentException("Периодичность идентификаторов отчётных периодов должна совпадать", "other");

            if (Year != other.Year)
                return Year.CompareTo(other.Year);

            return PeriodNumber.CompareTo(other.PeriodNumber);
        }

        public static bool operator <(ReportDateIdentity fst, ReportDateIdentity snd)
        {
            return fst.CompareTo(snd) < 0;
        }

        public static bool operator >(ReportDateIdentity fst, ReportDateIdentity snd)
        {
            return fst.CompareTo(snd) > 0;
        }

        public static bool operator <=(ReportDateIdentity fst, ReportDateIdentity snd)
        {
            return fst.CompareTo(snd) <= 0;
        }

        public static bool operator >=(ReportDateIdentity fst, ReportDateIdentity snd)
        {
            return fst.CompareTo(snd) >= 0;
        }

        /// <summary>
        /// Перечисление периодов от начального до конечного включительно
        /// </summary>
        public static IEnumerable<ReportDateIdentity> GetIncludedPeriods(ReportDateIdentity start, ReportDateIdentity end)
        {
            // This is an iterator, so the period type check and the loop run only when the result
            // is enumerated, and nothing is yielded if start is after end. For a type value of 4,
            // (Y, 3) to (Y+1, 1) yields (Y, 3), (Y, 4) and (Y+1, 1).
            if (start.PeriodType != end.PeriodType)
                throw new ArgumentException("Периодичность начального и конечного идентификаторов отчётных периодов должна совпадать");

            for (ReportDateIdentity current = start; current <= end; current = current.GetNextPeriod())
            {
                yield return current;
            }
        }
    }
}
