/*
 * Tests the rule language on a small in-memory report. FakeReport answers the rule runtime's
 * requests for current and previous cells, ranges and the period from its dictionaries and a
 * settable period. Run validates a rule first, failing the test with the joined errors, and then
 * runs it with the same object as both the runtime and the arithmetic setup. The cases cover
 * period clauses, comparisons over single cells and row ranges with weak mode, arithmetic and
 * functions, validation errors, runtime errors, and ExpressionStateless reporting failed rows
 * under a condition.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Draveno.Cyrovel.Velbevo.DalmeVia;
using Draveno.Cyrovel.Velbevo.DalmeVia.Grammars.Runtime;
using Draveno.Cyrovel.Velbevo.DalmeVia.Grammars.Runtime.Types;
using Xunit;

namespace OfflineApplication.Tests.DalmeVia
{
    /// <summary>
    /// A small report: section 1 with rows and columns "1".."3", values by "row,col".
    /// </summary>
    internal class FakeReport : IExternalRuntime, IArithmeticSetup
    {
        /// <summary>
        /// "*" in a row or column selector expands to these codes, and GetFullRange returns them
        /// too.
        /// </summary>
        private static readonly string[] Codes = { "1", "2", "3" };
        /// <summary>
        /// Keys are "row,col" with no section part, so every section reads the same cells;
        /// PreviousCells serves the "{{" references.
        /// </summary>
        public readonly Dictionary<string, double?> Cells = new Dictionary<string, double?>();
        public readonly Dictionary<string, double?> PreviousCells = new Dictionary<string, double?>();
        public int Period = 4;

        public int GetCurrentPeriod { get { return Period; } }
        public int Precision { get { return 2; } }
        public double Fault { get { return 0; } }

        public RawMatrix<double> GetCurrentValues(int section, ValueList rows, ValueList columns, List<ValueList> specifics, List<string[]> conditionalRows, bool isCrossPeriod)
        {
            return Build(section, rows, columns, Cells);
        }

        public RawMatrix<double> GetPreviousValues(int section, ValueList rows, ValueList columns, List<ValueList> specifics, List<string[]> conditionalRows)
        {
            return Build(section, rows, columns, PreviousCells);
        }

        /// <summary>
        /// Fills a matrix in selector order, so rows "2-3" give matrix rows for "2" and then "3". A
        /// key that is missing leaves TryGetValue returning null for double?, so unset cells come
        /// back as empty values.
        /// </summary>
        private static RawMatrix<double> Build(int section, ValueList rows, ValueList columns, Dictionary<string, double?> cells)
        {
            var r = rows.Contains("*") ? Codes.ToList() : rows.ToList();
            var c = columns.Contains("*") ? Codes.ToList() : columns.ToList();
            var m = new RawMatrix<double>(section, r.Select(x => new[] { x }), c);
            for (int i = 0; i < r.Count; i++)
                for (int j = 0; j < c.Count; j++)
                {
                    double? v;
                    cells.TryGetValue(r[i] + "," + c[j], out v);
                    m[i, j] = v;
                }
            return m;
        }

        public List<string> GetRange(CoordSelector coordSelector, int section, string fromValue, string toValue)
        {
            // Both bounds are inclusive: "2" to "3" gives a count of 3 - 2 + 1 = 2, which is ["2",
            // "3"]. The bounds must parse as integers.
            return Enumerable.Range(int.Parse(fromValue), int.Parse(toValue) - int.Parse(fromValue) + 1).Select(i => i.ToString()).ToList();
        }

        public List<string> GetFullRange(CoordSelector coordSelector, int section)
        {
            return Codes.ToList();
        }

        public int GetRawPeriod(int period)
        {
            return period;
        }
    }

    public class RuleTests
    {
        /// <summary>
        /// Asserting Validate here means a failed run below points to evaluation, not to parsing.
        /// </summary>
        private static RunResult Run(string expr, GrammarType type, FakeReport report, bool weak = false)
        {
            var rule = new Rule(expr, type);
            Assert.True(rule.Validate(), string.Join("; ", rule.Errors));
            return rule.Run(report, report, weak);
        }

        [Fact]
        public void PeriodClauseFollowsCurrentPeriod()
        {
            var report = new FakeReport { Period = 4 };
            Assert.Equal(RunResult.True, Run("(&NP=4)", GrammarType.PeriodClause, report));
            Assert.Equal(RunResult.True, Run("(&NP in (1,4,7))", GrammarType.PeriodClause, report));
            Assert.Equal(RunResult.True, Run("(&NP=3 or &NP>=4)", GrammarType.PeriodClause, report));
            Assert.Equal(RunResult.False, Run("(&NP<5 and NP<>4)", GrammarType.PeriodClause, report));
            report.Period = 3;
            Assert.Equal(RunResult.False, Run("(&NP=4)", GrammarType.PeriodClause, report));
            Assert.Equal(RunResult.False, Run("(&NP in (1,4,7))", GrammarType.PeriodClause, report));
        }

        [Fact]
        public void ControlRuleComputedFromCellValues()
        {
            var report = new FakeReport();
            report.Cells["1,1"] = 5;
            report.Cells["2,1"] = 3;
            report.Cells["3,1"] = 2;
            const string rule = "{[1][1][1]} |=| {[1][2][1]} + {[1][3][1]} and &NP |=| 4";
            // 5 equals 3 + 2 and the period is 4, so both parts hold.
            Assert.Equal(RunResult.True, Run(rule, GrammarType.Control, report));
            report.Cells["3,1"] = 2.5;
            // 3 + 2.5 = 5.5, which is not 5.
            Assert.Equal(RunResult.False, Run(rule, GrammarType.Control, report));

            // A range of rows gives one result per row: all must hold, or one in weak mode.
            Assert.Equal(RunResult.False, Run("{[1][*][1]} |>| 2.5", GrammarType.Control, report));
            Assert.Equal(RunResult.True, Run("{[1][*][1]} |>| 2.5", GrammarType.Control, report, true));

            // "{{" reads the previous period and marks the rule cross-period.
            report.PreviousCells["1,1"] = 6;
            var cross = new Rule("{[1][1][1]} |>=| {{[1][1][1]}}", GrammarType.Control);
            Assert.True(cross.Validate());
            Assert.True(cross.IsCrossPeriod);
            // The current 5 is less than the previous 6.
            Assert.Equal(RunResult.False, cross.Run(report, report, false));
        }

        [Fact]
        public void ArithmeticAndSumOverRanges()
        {
            var report = new FakeReport();
            report.Cells["1,1"] = 5;
            report.Cells["2,1"] = 3;
            report.Cells["3,1"] = 2;
            report.Cells["1,2"] = 1;
            report.Cells["2,2"] = 1;
            // 5 equals 3 + 2 from rows 2 to 3.
            Assert.Equal(RunResult.True, Run("{[1][1][1]} |=| sum {[1][2-3][1]}", GrammarType.Control, report));
            // 5 + 3 + 2 = 10.
            Assert.Equal(RunResult.True, Run("sum {[1][*][1]} |=| 10", GrammarType.Control, report));
            // The sum of a block takes the shape of the other side: here one sum per row.
            Assert.Equal(RunResult.True, Run("sum {[1][*][1-2]} |=| {[1][*][1]} + {[1][*][2]}", GrammarType.Control, report));
            // 7 / 2 with two integer literals gives 3, while a decimal operand gives 3.5. The
            // operator precedence gives 2 + 12 = 14.
            Assert.Equal(RunResult.True, Run("2 + 3 * 4 |=| 14 and (2 + 3) * 4 |=| 20 and 7 / 2 |=| 3 and 7 / 2.0 |=| 3.5", GrammarType.Control, report));
            // 5 / 3 rounded to one place is 1.7. Cell "3,2" is unset, so isnull falls back to 7.
            Assert.Equal(RunResult.True, Run("round({[1][1][1]} / 3, 1) |=| 1.7 and isnull({[1][3][2]}, 7) |=| 7 and abs(0 - {[1][1][1]}) |=| 5", GrammarType.Control, report));
            // Cell "3,2" is empty, so coalesce returns 4, and "not equal to 4" fails.
            Assert.Equal(RunResult.False, Run("coalesce({[1][3][2]}, 4) |<>| 4", GrammarType.Control, report));
        }

        [Fact]
        public void ValidateRejectsWrongCallsAndSyntax()
        {
            var rule = new Rule("round({[1][1][1]}) |=| 5", GrammarType.Control);
            Assert.False(rule.Validate());
            // The message gives the position, the call found and the 2-3 parameters that round
            // takes.
            Assert.Equal("[Ошибка в позиции 0] Функция \"round\" имеет некорректное количество параметров (1, ожидается: 2-3)", Assert.Single(rule.Errors));

            rule = new Rule("sum (1 + sum {[1][1][1]}) |=| 5", GrammarType.Control);
            Assert.False(rule.Validate());
            Assert.Contains("Вложенный оператор SUM не допускается (позиция: 9)", Assert.Single(rule.Errors));

            // A reference with only two bracketed coordinates fails validation. Run then returns
            // Invalid without touching the runtime, even with a null arithmetic setup.
            rule = new Rule("{[1][1]} |=| 5", GrammarType.Control);
            Assert.False(rule.Validate());
            Assert.Equal(RunResult.Invalid, rule.Run(new FakeReport(), null, false));
        }

        [Fact]
        public void RuntimeErrorComesBackAsError()
        {
            var report = new FakeReport();
            // Two rows against three: the operands do not match.
            Assert.Equal(RunResult.Error, Run("{[1][1-2][1]} |=| {[1][1-3][1]}", GrammarType.Control, report));
        }

        [Fact]
        public void ExpressionReportsFailedCellsWhereConditionHolds()
        {
            var report = new FakeReport();
            report.Cells["1,1"] = 5;
            report.Cells["2,1"] = 1;
            report.Cells["3,1"] = 2;
            report.Cells["1,2"] = 1;
            report.Cells["2,2"] = 0;
            report.Cells["3,2"] = 1;
            // The arguments are the id, the name, the rule (column 1 at least 3 on every row), the
            // condition (column 2 equals 1) and the period clause (period 4).
            var control = new ExpressionStateless(7, "Графа 1 не меньше 3", "{[1][*][1]} |>=| 3", "{[1][*][2]} |=| 1", "(&NP=4)", null, null, null);
            Assert.True(control.IsValid);
            ExpressionRunResult result;
            // Column 1 holds 5, 1 and 2. Row 2 fails but its column 2 is 0. Row 3 fails and its
            // condition holds, so only row 3 is reported, with left value 2 against right value 3.
            Assert.False(control.Run(report, out result));
            // Row 2 breaks the rule too, but its condition does not hold.
            var detail = Assert.Single(Assert.Single(Assert.Single(result.ErroneousRows[1]).Value).Value);
            Assert.Equal("3", Assert.Single(result.ErroneousRows[1]).Key);
            Assert.Equal(2, detail.Left);
            Assert.Equal(3, detail.Right);
            // All three rows are listed as affected in section 1, including the rows that pass.
            Assert.Equal(new[] { "1", "2", "3" }, result.AffectedRows[1].OrderBy(r => r));

            report.Period = 3;
            // With period 3 the period clause does not hold, so the control passes with no failed
            // rows.
            Assert.True(control.Run(report, out result));
            Assert.Empty(result.ErroneousRows);

            // The unclosed brace makes the expression invalid, and the control is put in Blocked
            // mode.
            var broken = new ExpressionStateless(8, "Ошибка", "{[1][*][1] |>=| 3", "", "", null, null, null);
            Assert.False(broken.IsValid);
            Assert.Equal(Mode.Blocked, broken.Mode);
        }
    }
}
