/*
 * Tests report building, XML round trips, cell and control validation, value queries and encoding
 * tolerance against a sample template. Most tests start from Filled, which writes title fields and
 * cells of sections 1 and 2 through the Set helper. They then compare values read back through
 * Get, or inspect the validation result. Several tests load a variant template made by string
 * replacement on the sample XML. Replace silently changes nothing when its fragment is absent, so
 * each replaced fragment must appear verbatim in that XML.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Draveno.Cyrovel.Velbevo.DalmeVia.Grammars.Runtime.Types;
using Draveno.Cyrovel.Velbevo.Reports;
using Draveno.Cyrovel.Velbevo.Reports.Templates;
using Draveno.Cyrovel.Velbevo.Reports.Validation.Reports;
using Xunit;

namespace OfflineApplication.Tests.Reports
{
    /// <summary>
    /// The control-rule language (DalmeVia) parses and runs rules on grammar objects shared by all threads: the tests that run controls
    /// are kept in one collection that runs on its own.
    /// </summary>
    [CollectionDefinition("DalmeVia", DisableParallelization = true)]
    public class DalmeViaCollection
    {
    }

    /// <summary>
    /// Joins the non-parallel DalmeVia collection because validation in these tests runs template
    /// controls.
    /// </summary>
    [Collection("DalmeVia")]
    public class ReportTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own freshly loaded
        /// template.
        /// </summary>
        private readonly WsrtTemplate _template = Samples.LoadTemplate();

        /// <summary>
        /// Builds a 2024 report for the given quarter with fixed title values and two copies of row
        /// 1 in section 2. Total and export go into column 3 of rows 1 and 2 of section 1, so
        /// passing null or text there lets tests provoke validation errors.
        /// </summary>
        private WsrReport Filled(int quarter, string total, string export)
        {
            var report = new WsrReport(2024, quarter, _template);
            report.SetTitleValue("okpo", "12345678");
            report.SetTitleValue("name", "ООО Ромашка");
            report.SetTitleValue("okved", "10.1");
            Set(report, "[1][1][3]", total);
            Set(report, "[1][2][3]", export);
            Set(report, "[1][1][4]", "собственное");
            // The empty index followed by a number addresses one copy of the repeated row; after
            // copies 0 and 1 are written, the round-trip test expects two copies.
            Set(report, "[2][1][2][][0]", "01");
            Set(report, "[2][1][3][][0]", "7");
            Set(report, "[2][1][2][][1]", "02");
            Set(report, "[2][1][3][][1]", "9");
            return report;
        }

        /// <summary>
        /// The cast requires the address to point at a value container; any other object makes it
        /// throw.
        /// </summary>
        private static void Set(WsrReport report, string address, string value)
        {
            ((WsrValueContainer)report.FindReportObject(address)).Value = value;
        }

        private static string Get(WsrReport report, string address)
        {
            return ((WsrValueContainer)report.FindReportObject(address, false)).Value;
        }

        [Fact]
        public void ReportCreatedFilledWrittenAndLoadedBackWithSameValues()
        {
            var report = Filled(2, "150.5", "40");
            // Serializes the filled report so it can be loaded back through the same template.
            var bytes = report.GetXmlBytes(false, false);

            var loaded = WsrReport.LoadFromBytes(bytes, _template, true);

            Assert.Equal(2024, loaded.Year);
            Assert.Equal(2, loaded.PeriodNumber);
            Assert.Equal(402, loaded.RawPeriod);
            Assert.Equal("12345678", loaded.Okpo);
            Assert.Equal("ООО Ромашка", loaded.GetTitleValue("name"));
            foreach (var address in new[] { "[1][1][3]", "[1][2][3]", "[1][1][4]", "[2][1][2][][0]", "[2][1][3][][0]", "[2][1][2][][1]", "[2][1][3][][1]" })
            {
                Assert.Equal(Get(report, address), Get(loaded, address));
            }
            Assert.Equal(2, loaded.Sections.GetByCode(2).Rows.GetByCode(1).Length);
            // Writing the loaded report again must give exactly the original bytes, so loading and
            // rewriting change nothing.
            Assert.Equal(bytes, loaded.GetXmlBytes(false, false));
        }

        [Fact]
        public void ValidationReportsFormatErrorAndEmptyMandatoryCell()
        {
            // A null total leaves a mandatory cell empty, and text in the export cell fails the
            // number format; only errors flagged as format errors are kept.
            var errors = Filled(2, null, "много").Validate().Errors.Where(e => e.FormatError).ToList();

            Assert.Equal(new[] { "1:1:3", "1:2:3" }, errors.Select(e => e.Section + ":" + e.Row + ":" + e.Column));
            Assert.Equal("поле обязательно для заполнения", errors[0].ErrorMessage);
            Assert.Equal("Значением поля должно быть число", errors[1].ErrorMessage);
        }

        [Fact]
        public void CellValidatorsOfTemplateCheckRangeListDictionaryAndFormat()
        {
            // Adds a 0-1000 range rule to the N(10,2) column and a list rule of да and нет to the
            // C(20) column.
            var xml = Samples.TemplateXml
                .Replace(@"format=""N(10,2)"" inputType=""1""", @"format=""N(10,2)"" inputType=""1"" vldType=""2"" vld=""0-1000""")
                .Replace(@"format=""C(20)"" inputType=""2""", @"format=""C(20)"" inputType=""2"" vldType=""3"" vld=""да,нет""");
            var report = new WsrReport(2024, 1, WsrtTemplate.LoadFromBytes(System.Text.Encoding.UTF8.GetBytes(xml)));
            var total = (WsrValueContainer)report.FindReportObject("[1][1][3]");
            var note = (WsrValueContainer)report.FindReportObject("[1][1][4]");
            var kind = (WsrValueContainer)report.FindReportObject("[2][1][2][][0]");

            // 1000 passes, so the upper bound of the range is inclusive, while 1000.01 exceeds it.
            Assert.Null(total.Validate("1000", true));
            Assert.Equal("Значение должно быть числом в диапазоне от 0 до 1000", total.Validate("1000.01", true));
            // 1.005 lies inside the range but has three fraction digits, one more than N(10,2)
            // allows.
            Assert.Equal("В целой части числа должно быть не более 10 символов в дробной не более 2", total.Validate("1.005", true));
            Assert.Null(note.Validate("нет", true));
            // The list check is case-sensitive: the lowercase word passes but its capitalized form
            // is rejected.
            Assert.Equal("Значение 'Нет' не содержится в списке допустимых значений: да, нет", note.Validate("Нет", true));
            Assert.Null(kind.Validate("02", true));
            // The kind column takes codes from a dictionary holding 01 and 02, and an 11-character
            // value exceeds its 10-character limit.
            Assert.Equal("Значение '03' отсутствует в словаре 'Продукция'", kind.Validate("03", true));
            Assert.Equal("Длина строки должна быть не более 10 символов", kind.Validate("01234567890", true));
        }

        [Fact]
        public void ValidationRunsTemplateControlsOnReportValues()
        {
            // An export of 50 above a total of 40 fails control 1, which is mandatory, and control
            // 2, which is not.
            var result = Filled(2, "40", "50").Validate();

            var exportControl = result.Errors.Single(e => e.SourceName == "1");
            Assert.True(exportControl.IsMandatory);
            Assert.Equal(40, exportControl.Left);
            Assert.Equal(50, exportControl.Right);
            Assert.False(result.Errors.Single(e => e.SourceName == "2").IsMandatory);
            Assert.Equal(ReportValidationStatus.NotValid, result.Status);

            // With 990 and 600, only control 3 fails. Its left side, 600, is the sum over rows 2
            // to 9 of column 3, which here is just the export row.
            var sum = Filled(2, "990", "600").Validate().Errors.Single();
            Assert.Equal("3", sum.SourceName);
            Assert.Equal(600, sum.Left);

            // a range whose upper bound is no row code takes every row up to it
            var wide = new WsrReport(2024, 2, WsrtTemplate.LoadFromBytes(Encoding.UTF8.GetBytes(Samples.TemplateXml.Replace("{[1][2-9][3]}", "{[1][1-9][3]}"))));
            Set(wide, "[1][1][3]", "400");
            Set(wide, "[1][2][3]", "200");
            // Rows 1 and 2 now both fall in the range: 400 plus 200 gives the asserted 600.
            Assert.Equal(600, wide.Validate().Errors.Single(e => e.SourceName == "3").Left);

            // an empty report checked against another template is checked by that template's title and settings
            var other = WsrtTemplate.LoadFromBytes(Encoding.UTF8.GetBytes(Samples.TemplateXml
                .Replace("<notEmpty>true</notEmpty>", "<notEmpty>false</notEmpty>").Replace("version=\"01-02-2020\"", "version=\"01-03-2020\"")));
            // The result carries the version of the template passed in, not that of the template
            // the report was built with.
            Assert.Equal("01-03-2020", new WsrReport(2024, 2, _template).Validate(other).TemplateVersion);
        }

        [Fact]
        public void ConditionRowWithoutCounterpartInTheQueriedTableKeepsItsCode()
        {
            // row 2 of section 1 is a single row: it is left out of the mapping onto the multiple rows of section 2
            var values = Filled(2, "40", "50").GetCurrentValues(2, new ValueList { "1" }, new ValueList { "3" },
                new List<ValueList> { new ValueList { "*" } }, new List<string[]> { new[] { "2" }, new[] { "1", "01" } }, false);

            // Only the section 2 quantities 7 and 9 come back as non-null values in column 0.
            Assert.Equal(new double?[] { 7, 9 }, values.Rows.Select((r, i) => values[i, 0]).Where(v => v != null));
        }

        [Fact]
        public void ReportInWindows1251WithForbiddenCharacterAndKeysListedWithSpacesIsRead()
        {
            // Rewrites the report's own XML: it strips a byte order mark, declares windows-1251
            // and appends a control character to the name. The loaded name shows that character
            // dropped.
            var xml = Regex.Replace(Encoding.UTF8.GetString(Filled(2, "150.5", "40").GetXmlBytes(false, false)).TrimStart('\uFEFF'),
                "encoding=\"[^\"]+\"", "encoding=\"windows-1251\"").Replace("ООО Ромашка", "ООО Ромашка\u0001");
            var loaded = WsrReport.LoadFromBytes(Encoding.GetEncoding(1251).GetBytes(xml), _template, true);
            Assert.Equal("ООО Ромашка", loaded.GetTitleValue("name"));

            // Even with a leading space in the grv value, code 01 is stored and read back
            // unchanged.
            var spaced = new WsrReport(2024, 2, WsrtTemplate.LoadFromBytes(Encoding.UTF8.GetBytes(Samples.TemplateXml.Replace("grv=\"2\"", "grv=\" 2\""))));
            Set(spaced, "[2][1][2][][0]", "01");
            Assert.Equal("01", Get(spaced, "[2][1][2][][0]"));
        }

        [Fact]
        public void ControlWithPeriodClauseRunsOnlyInItsPeriod()
        {
            // In quarter 1 these values raise no control error at all.
            var result = Filled(1, "40", "30").Validate();

            Assert.Empty(result.Errors);
        }
    }
}
