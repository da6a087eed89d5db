/*
 * Tests for ExcelProvider, which fills a spreadsheet template from an XML document. Template cells
 * hold XPath placeholders such as [@name]. A markup column holds block tags that repeat rows for
 * each matching node, and a format column holds row settings such as height. MakeTemplate builds
 * such a template with Aspose.Cells. Transform saves it to bytes, opens it in the provider, runs
 * the XML through it and reads the output back with NPOI's HSSF reader, so the output has to be a
 * binary .xls workbook. The tests check repeated rows, row and column hide functions, merged
 * cells, number formatting and splitting across sheets past the .xls row limit.
 */
using System.IO;
using System.Linq;
using System.Xml;
using Aspose.Cells;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using ObleDor.Data.Squeezer.Provider.Excel;
using Xunit;

namespace OfflineApplication.Tests.ExcelTemplates
{
    public class ExcelProviderTests
    {
        /// <summary>
        /// Template: data columns A-B, format column C, markup column D; an empty second sheet has no markup.
        /// </summary>
        private static Workbook MakeTemplate()
        {
            var template = new Workbook();
            template.Worksheets[0].Name = "Data";
            Cells cells = template.Worksheets[0].Cells;
            // Column D carries the block tags; rows holding only markup do not appear in the
            // output, so template row 1 becomes output row 0.
            cells[0, 3].PutValue("<list>");
            // A function in a markup row's data column applies to the whole column; it hides
            // column B when the root has @noB.
            cells[0, 1].PutValue("hide(@noB)");
            cells[1, 0].PutValue("Список: [@title]");
            cells.Merge(1, 0, 1, 2);
            cells[1, 2].PutValue("height=20");
            cells[2, 3].PutValue("<item>");
            cells[3, 0].PutValue("[@name]");
            cells[3, 1].PutValue("[@qty]");
            // Giving the quantity cell a number style is what makes "5" come out numeric below.
            Style number = cells[3, 1].GetStyle();
            number.Number = 1;
            cells[3, 1].SetStyle(number);
            // A hide function in the item's markup cell drops that item's row when its XPath
            // matches.
            cells[3, 3].PutValue("hide(@skip)");
            cells[4, 3].PutValue("</item>");
            // count() is evaluated against the XML, so hidden items are still counted.
            cells[5, 0].PutValue("Итого: [count(item)], скрыто [count(item[@skip])]");
            cells[6, 3].PutValue("</list>");
            // The added sheet has no markup and does not appear in the output.
            template.Worksheets.Add();
            return template;
        }

        private static HSSFWorkbook Transform(Workbook template, string xml)
        {
            var provider = new ExcelProvider();
            provider.OpenTemplate(template.SaveToStream().ToArray());
            var data = new XmlDocument();
            data.LoadXml(xml);
            // The transformed workbook is saved to bytes and reopened with NPOI so the checks read
            // the produced file, not the provider's objects.
            return new HSSFWorkbook(new MemoryStream(provider.Transform(data).SaveToStream().ToArray()));
        }

        [Fact]
        public void TransformRepeatsRowsFillsXPathCellsAndAppliesRowFunctionsAndFormatTags()
        {
            HSSFWorkbook book = Transform(MakeTemplate(), "<list title='Склад'><item name='a' qty='5'/><item name='b' qty='007'/><item name='c' qty='1' skip='1'/></list>");

            Assert.Equal(1, book.NumberOfSheets);
            ISheet sheet = book.GetSheetAt(0);
            Assert.Equal("Data", sheet.SheetName);
            Assert.Equal("Список: Склад", sheet.GetRow(0).GetCell(0).StringCellValue);
            // height=20 from the format column applies to the title row, and the merged A-B range
            // moves up with it to A1:B1.
            Assert.Equal(20, sheet.GetRow(0).HeightInPoints);
            Assert.Equal(1, sheet.NumMergedRegions);
            Assert.Equal("A1:B1", sheet.GetMergedRegion(0).FormatAsString());
            Assert.Equal("a", sheet.GetRow(1).GetCell(0).StringCellValue);
            Assert.Equal(5d, sheet.GetRow(1).GetCell(1).NumericCellValue);
            // A leading-zero code stays text in a number-formatted cell.
            Assert.Equal("b", sheet.GetRow(2).GetCell(0).StringCellValue);
            Assert.Equal("007", sheet.GetRow(2).GetCell(1).StringCellValue);
            // The item with @skip is hidden; the count still sees all three items.
            Assert.Equal("Итого: 3, скрыто 1", sheet.GetRow(3).GetCell(0).StringCellValue);
            // Item c was hidden, so the total lands on row 3 and nothing follows.
            Assert.Null(sheet.GetRow(4));
            // Column B keeps a width here because @noB is absent.
            Assert.True(sheet.GetColumnWidth(1) > 0);

            // a sheet whose block has no closing tag is left out, as one without markup
            Workbook unclosed = MakeTemplate();
            // Clearing the </list> cell leaves the block without a closing tag.
            unclosed.Worksheets[0].Cells[6, 3].PutValue("");
            Assert.NotEqual("Data", Transform(unclosed, "<list/>").GetSheetAt(0).SheetName);
        }

        [Fact]
        public void ColumnFunctionHidesColumnWhenXPathMatches()
        {
            HSSFWorkbook book = Transform(MakeTemplate(), "<list title='x' noB='1'><item name='a' qty='5'/></list>");

            // The column is hidden by zero width, while its cell value is still written.
            Assert.Equal(0, book.GetSheetAt(0).GetColumnWidth(1));
            Assert.Equal(5d, book.GetSheetAt(0).GetRow(1).GetCell(1).NumericCellValue);
        }

        [Fact]
        public void RowsPastTheXlsLimitGoToFurtherSheets()
        {
            var template = new Workbook();
            template.Worksheets[0].Name = "Data";
            Cells cells = template.Worksheets[0].Cells;
            cells[0, 2].PutValue("<list>");
            cells[1, 2].PutValue("<i>");
            cells[2, 0].PutValue("[.]");
            cells[3, 2].PutValue("</i>");
            cells[4, 2].PutValue("</list>");

            // 65538 items are two more than the 65536 rows an .xls sheet can hold.
            HSSFWorkbook book = Transform(template, "<list>" + string.Concat(Enumerable.Range(1, 65538).Select(i => "<i>" + i + "</i>")) + "</list>");

            Assert.Equal(2, book.NumberOfSheets);
            // When the rows spill over, the sheet name gets a numeric suffix.
            Assert.Equal("Data_1", book.GetSheetAt(0).SheetName);
            // LastRowNum is zero-based, so 65535 means all 65536 rows are filled, and the last
            // holds item 65536.
            Assert.Equal(65535, book.GetSheetAt(0).LastRowNum);
            Assert.Equal("65536", book.GetSheetAt(0).GetRow(65535).GetCell(0).StringCellValue);
            Assert.Equal("Data_2", book.GetSheetAt(1).SheetName);
            // The second sheet holds items 65537 and 65538 on rows 0 and 1.
            Assert.Equal("65538", book.GetSheetAt(1).GetRow(1).GetCell(0).StringCellValue);
            Assert.Null(book.GetSheetAt(1).GetRow(2));
        }
    }
}
