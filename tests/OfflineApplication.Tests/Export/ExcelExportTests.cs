/*
 * Tests the Excel export of a filled report and of its control results. A quarterly template in
 * XML is loaded, and Filled sets the title and values, with the export figure as a parameter so
 * that one control can be made to pass or fail. The workbooks from FormatDocumentToByte and
 * FormatValidationDocument are reopened with NPOI, and Row and Text turn their sheets into strings
 * for comparison. The first case checks the title sheet, the section sheets and the delivery
 * sheet; the second lists the failed controls or the message that there are none.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Draveno.Cyrovel.Velbevo.Reports;
using Draveno.Cyrovel.Velbevo.Reports.Templates;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using Reports.Export;
using Xunit;

namespace OfflineApplication.Tests.Export
{
    public class ExcelExportTests
    {
        /// <summary>
        /// Hand-made quarterly template: a section with two caption columns (name, code), a text row and two single rows,
        /// and a section of multiple rows keyed by a dictionary specific (one row left without instances), one control.
        /// </summary>
        private const string TemplateXml =
@"<?xml version=""1.0"" encoding=""utf-8""?>
<metaForm code=""600002"" idp=""4"" idf=""12"" shifr=""2-Т"" name=""Сведения об отгрузке"" obj=""okpo"" OKUD=""600002"" version=""01-02-2020"" format-version=""1.3"">
  <settings><sign>false</sign><validation>always</validation><notEmpty>true</notEmpty></settings>
  <title>
    <item field=""okpo"" name=""ОКПО"" />
    <item field=""name"" name=""Наименование"" />
  </title>
  <sections>
    <section code=""1"" name=""Отгрузка"">
      <columns>
        <column code=""1"" type=""B"" name=""Наименование показателя"" />
        <column code=""2"" type=""B"" name=""Код строки"" />
        <column code=""3"" type=""Z"" name=""Всего""><default-cell column=""3"" format=""N(10,2)"" inputType=""1"" /></column>
      </columns>
      <rows>
        <row type=""C"" name=""Справочно"" />
        <row code=""1"" type=""F"" name=""Всего"" />
        <row code=""2"" type=""F"" name=""в том числе экспорт"" />
      </rows>
    </section>
    <section code=""2"" name=""Продукция: виды/сорта"">
      <columns>
        <column code=""1"" type=""B"" name=""Код строки"" />
        <column code=""2"" type=""S"" fld=""s1"" name=""Вид продукции""><default-cell column=""2"" dic=""s_prod"" format=""C(10)"" inputType=""2"" vldType=""1"" /></column>
        <column code=""3"" type=""Z"" name=""Объём""><default-cell column=""3"" format=""N(10)"" inputType=""2"" /></column>
      </columns>
      <rows>
        <row code=""1"" type=""M"" grv=""2"" name=""Продукция"" />
        <row code=""2"" type=""M"" grv=""2"" name=""Прочее"" />
      </rows>
    </section>
  </sections>
  <controls>
    <control id=""1"" name=""Экспорт не больше всего"" rule=""{[1][1][3]} |&gt;=| {[1][2][3]}"" />
  </controls>
  <dics>
    <dic id=""s_prod"" name=""Продукция""><term id=""01"">Колбаса</term><term id=""02"">Консервы</term></dic>
  </dics>
</metaForm>";

        /// <summary>
        /// The report is for year 2024, period 2. The addresses ending [0] and [1] fill two
        /// instances of row 1 in section 2, and row 2 is left without instances. The export value
        /// decides the control "total &gt;= export" against a total of 150.5.
        /// </summary>
        private static WsrReport Filled(string export)
        {
            var report = new WsrReport(2024, 2, WsrtTemplate.LoadFromBytes(Encoding.UTF8.GetBytes(TemplateXml)));
            report.SetTitleValue("okpo", "12345678");
            report.SetTitleValue("name", "ООО Ромашка");
            Set(report, "[1][1][3]", "150.5");
            Set(report, "[1][2][3]", export);
            Set(report, "[2][1][2][][0]", "01");
            Set(report, "[2][1][3][][0]", "7");
            Set(report, "[2][1][2][][1]", "02");
            Set(report, "[2][1][3][][1]", "9");
            return report;
        }

        private static void Set(WsrReport report, string address, string value)
        {
            ((WsrValueContainer)report.FindReportObject(address)).Value = value;
        }

        private static string[] Row(ISheet sheet, int row, int columns)
        {
            IRow r = sheet.GetRow(row);
            // Reads columns 1 to the given count, skipping column 0. A missing row or cell reads
            // as "", so empty positions can be compared.
            return Enumerable.Range(1, columns).Select(c => r == null || r.GetCell(c) == null ? "" : r.GetCell(c).ToString()).ToArray();
        }

        private static string Text(ISheet sheet)
        {
            // Rows are joined with "\n" and cells with "|", and a missing row becomes an empty
            // line, so checks like "ОКПО|12345678" match a label next to its value.
            return string.Join("\n", Enumerable.Range(0, sheet.LastRowNum + 1).Select(i => sheet.GetRow(i) == null ? "" : string.Join("|", sheet.GetRow(i).Cells.Select(c => c.ToString()))));
        }

        [Fact]
        public void FormatDocumentGivesTitleSectionSheetsWithValuesAndDeliverySheet()
        {
            var dates = new ReportDatesInfo { Update = new DateTime(2024, 7, 1), Create = new DateTime(2024, 7, 2) };
            byte[] bytes = ExcelExport.FormatDocumentToByte(Filled("40"), "mail@example.org", dates, null);

            var book = new HSSFWorkbook(new MemoryStream(bytes));
            // The section sheet names replace ':' and '/' in "Продукция: виды/сорта" with '_', and
            // a delivery sheet comes last.
            Assert.Equal(new[] { "Титул", "Отгрузка", "Продукция_ виды_сорта", "Сведения" }, Enumerable.Range(0, book.NumberOfSheets).Select(book.GetSheetName));

            string title = Text(book.GetSheet("Титул"));
            // The OKUD code 600002 is shown with seven digits as "0600002".
            Assert.Contains("Форма по ОКУД|0600002", title);
            Assert.Contains("Наименование формы|Сведения об отгрузке", title);
            Assert.Contains("ОКПО|12345678", title);
            Assert.Contains("Наименование|ООО Ромашка", title);

            ISheet first = book.GetSheet("Отгрузка");
            Assert.Equal("Отгрузка", first.GetRow(0).GetCell(1).StringCellValue);
            // The section name sits in column B on row 0 and is merged over the three data columns
            // B-D.
            Assert.Equal("B1:D1", first.GetMergedRegion(0).FormatAsString());
            Assert.Equal(new[] { "Наименование показателя", "Код строки", "Всего" }, Row(first, 1, 3));
            Assert.Equal(new[] { "Справочно", "", "" }, Row(first, 3, 3));
            // Rows 4-5 hold the single rows with name, code and value. The text row on row 3 has
            // empty cells.
            Assert.Equal(new[] { "Всего", "1", "150.5" }, Row(first, 4, 3));
            Assert.Equal(new[] { "в том числе экспорт", "2", "40" }, Row(first, 5, 3));
            Assert.Null(first.GetRow(6));

            // Multiple rows: one line per instance; a row without instances still gets one empty line.
            ISheet second = book.GetSheetAt(2);
            Assert.Equal(new[] { "01", "7" }, Row(second, 3, 3).Skip(1));
            Assert.Equal(new[] { "02", "9" }, Row(second, 4, 3).Skip(1));
            Assert.Equal(new[] { "Прочее", "", "" }, Row(second, 5, 3));
            Assert.Null(second.GetRow(6));

            string delivery = Text(book.GetSheet("Сведения"));
            Assert.Contains("Адрес абонента|mail@example.org", delivery);
            // The create date is written as day.month.year. The archive caption is left out, as
            // the dates given carry no archive date.
            Assert.Contains(ExportConstants.CreatedDateCaption + "|02.07.2024", delivery);
            Assert.DoesNotContain(ExportConstants.ArchivedDateCaption, delivery);
        }

        private static ISheet Validation(WsrReport report)
        {
            return new HSSFWorkbook(new MemoryStream(ExcelExport.FormatValidationDocument(report, "Отчёт 1", null).SaveToStream().ToArray())).GetSheetAt(0);
        }

        [Fact]
        public void FormatValidationDocumentListsFailedControlsOrSaysThereAreNone()
        {
            ISheet failed = Validation(Filled("400"));
            string text = Text(failed);
            Assert.Contains("Форма: 0600002 - Сведения об отгрузке", text);
            Assert.Contains("Отчёт: Отчёт 1", text);
            // An export of 400 exceeds the total of 150.5, so control 1 fails and is listed with a
            // '+' and its name. An export of 40 passes, giving the no-errors message.
            Assert.Contains("1|+|Экспорт не больше всего|", text);
            Assert.DoesNotContain("Ошибок контроля нет", text);

            Assert.Contains("Ошибок контроля нет", Text(Validation(Filled("40"))));
        }
    }
}
