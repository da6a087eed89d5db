/*
 * Supplies a grammar runtime with period information only. The constructor stores a year and a
 * period number. GetCurrentPeriod and GetRawPeriod reduce period codes to their last two digits,
 * and every value and range lookup throws NotSupportedException.
 */
using System;
using System.Collections.Generic;
using Draveno.Cyrovel.Velbevo.DalmeVia.Grammars.Runtime;
using Draveno.Cyrovel.Velbevo.DalmeVia.Grammars.Runtime.Types;

namespace Draveno.Cyrovel.Velbevo.Reports
{
    /// <summary>
    /// Класс описывает методы для работы грамматик с текущими и предыдущими значениями клетки по периоду.
    /// </summary>
    class PeriodCheckSource : IExternalRuntime
    {
        int _year;
        int _periodNumber;

        public int GetCurrentPeriod
        {
            // Keeps the last two decimal digits, e.g. 202403 gives 3; any number below 100 passes
            // unchanged.
            get { return _periodNumber % 100; }
        }

        /// <summary>
        /// Cell-value and coordinate-range lookups are not provided here, so a grammar that needs
        /// them fails with NotSupportedException.
        /// </summary>
        public RawMatrix<double> GetCurrentValues(int section, ValueList rows, ValueList columns, List<ValueList> specifics, List<string[]> conditionalRows, bool isCrossPeriod)
        {
            throw new NotSupportedException();
        }

        public RawMatrix<double> GetPreviousValues(int section, ValueList rows, ValueList columns, List<ValueList> specifics, List<string[]> conditionalRows)
        {
            throw new NotSupportedException();
        }

        public List<string> GetRange(CoordSelector coordSelector, int section, string fromValue, string toValue)
        {
            throw new NotSupportedException();
        }

        public List<string> GetFullRange(CoordSelector coordSelector, int section)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Приводит код периода нового формата к старому, как и отчёт.
        /// </summary>
        public int GetRawPeriod(int period)
        {
            // Only codes accepted by WsrReport.IsValidPeriod are reduced, e.g. 202412, if
            // accepted, becomes 12; anything else returns as given.
            return WsrReport.IsValidPeriod(period) ? period % 100 : period;
        }

        public PeriodCheckSource(int year, int periodNumber)
        {
            _year = year;
            // Stored unreduced; the reduction happens on each GetCurrentPeriod read.
            _periodNumber = periodNumber;
        }
    }
}
