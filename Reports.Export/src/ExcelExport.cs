/*
 * Exports a report as an Excel workbook. The report is first written to an XML tree. A template
 * workbook is then generated with one sheet per template section, and ExcelProvider fills that
 * template from the XML. The generated sheets and the XML must agree: the sheet cells refer to
 * section codes, to the @name and @code attributes, and to col values by code, and
 * PrepareXmlDocument writes exactly these. FormatDocument chains the two steps.
 * FormatValidationDocument puts only the title part on top of the report's validation XML.
 * ReportDatesInfo decides which date items reach the title.
 */
using Draveno.Cyrovel.Velbevo.Reports;
using Draveno.Cyrovel.Velbevo.Reports.Formatters;
using Draveno.Cyrovel.Velbevo.Reports.Templates;
using ObleDor.Data.Squeezer;
using ObleDor.Data.Squeezer.Provider.Excel;
using Aspose.Cells;
using System;
using System.IO;
using System.Drawing;
using System.Reflection;
using System.Linq;
using System.Xml;
using System.Collections.Generic;

namespace Reports.Export
{
    public static class ExcelExport
    {
        /// <summary>
        /// Row indexes start at zero. Row 3 holds column captions, row 4 column codes and row 6 the
        /// data row template. Rows 5 and 7 carry the row start and end markers that wrap that data
        /// row.
        /// </summary>
        private const int CAPTION_ROW_INDEX = 3;
        private const int CODE_ROW_INDEX = 4;
        private const int DATA_ROW_INDEX = 6;
        private const string DATE_FORMAT = "dd.MM.yyy";

        /// <summary>
        /// Builds one title entry as an item element. The caption attribute is left out entirely
        /// when the caption is null or empty, so the output never holds an empty caption.
        /// </summary>
        private static XmlElement CreateReportNode(XmlDocument xmlDoc, string name, string value, string caption)
        {
            var item = (XmlElement)xmlDoc.CreateNode(XmlNodeType.Element, "item", null);
            item.SetAttribute("name", name);
            item.SetAttribute("value", value);
            if (!String.IsNullOrEmpty(caption))
            {
                item.SetAttribute("caption", caption);
            }

            return item;
        }

        /// <summary>
        /// Builds the XML tree: a report root with one title element, then, unless titleonly is
        /// set, one section element per template section. Rows and columns follow the template's
        /// order, while values are taken from the report's data. For Multiline rows the method may
        /// add an empty data row to the report itself.
        /// </summary>
        private static XmlDocument PrepareXmlDocument(WsrReport report, string mail, ReportDatesInfo datesInfo, bool titleonly)
        {
            var xmlDoc = new XmlDocument();
            xmlDoc.AppendChild(xmlDoc.CreateElement("report"));
            xmlDoc.DocumentElement.SetAttribute("shifr", report.Shifr);

            var title = xmlDoc.CreateElement("title");
            title.AppendChild(CreateReportNode(xmlDoc, ExportConstants.AbonentAddressField, mail, null));
            title.AppendChild(CreateReportNode(xmlDoc, ExportConstants.PeriodicityNameField, PeriodFormatter.GetPeriodTypeCaptionMale(report.PeriodType), null));
            title.AppendChild(CreateReportNode(xmlDoc, ExportConstants.PeriodNameField, PeriodFormatter.GetPeriodForCaption(report.PeriodType, report.PeriodNumber, report.Year), null));
            title.AppendChild(CreateReportNode(xmlDoc, ExportConstants.FormNameField, report.Template.Name, null));
            title.AppendChild(CreateReportNode(xmlDoc, ExportConstants.FormCodeField, string.Format("{0:0000000}", report.Template.Okud), null));
            title.AppendChild(CreateReportNode(xmlDoc, ExportConstants.ReceivedDateField, datesInfo.Update.ToString("dd MMMM yyyy год"), null));
            // DateTime.MinValue means the date is unknown, so that title item is omitted. Update
            // has no such check and is always written.
            if (datesInfo.Create != DateTime.MinValue)
            {
                title.AppendChild(CreateReportNode(xmlDoc, ExportConstants.CreatedDateField, datesInfo.Create.ToString(DATE_FORMAT), ExportConstants.CreatedDateCaption));
            }
            if (datesInfo.LastReceived != DateTime.MinValue)
            {
                title.AppendChild(CreateReportNode(xmlDoc, ExportConstants.SsoReceivedDateField, datesInfo.LastReceived.ToString(DATE_FORMAT), ExportConstants.ReceivedDateCaption));
            }
            if (datesInfo.Archived != DateTime.MinValue)
            {
                title.AppendChild(CreateReportNode(xmlDoc, ExportConstants.ArchivedDateField, datesInfo.Archived.ToString(DATE_FORMAT), ExportConstants.ArchivedDateCaption));
            }

            // Items from the report's own title follow the fixed items. Their caption comes from
            // the matching template item and is skipped when there is none.
            foreach (var ti in report.TitleItems)
            {
                var item = xmlDoc.CreateElement("item");

                // сохраняем имя
                item.SetAttribute("name", ti.Name);
                // сохраняем описание
                if (ti.TemplateTitleItem != null)
                    item.SetAttribute("caption", ti.TemplateTitleItem.Name);
                // сохраняем значение
                item.SetAttribute("value", ti.Value);
                // добавляем в титульную часть
                title.AppendChild(item);
            }

            // The title is attached before any section, so it is the first child of the root. The
            // title-only export selects it from there.
            xmlDoc.DocumentElement.AppendChild(title);

            if (titleonly)
                return xmlDoc;

            // Iterating the template's sections, not the report's, fixes the order and the set of
            // sections. The data section is then looked up by the template section's code.
            foreach (var section in report.Template.Sections)
            {
                var xmlSection = xmlDoc.CreateElement("section");
                var sec = report.Sections.GetByCode(section.Code);
                xmlSection.SetAttribute("code", section.Code.ToString());
                xmlSection.SetAttribute("name", section.Name);

                foreach (WsrtSectionRow row in section.Rows)
                {
                    var sectionRow = xmlDoc.CreateElement("row");
                    switch (row.RowType)
                    {
                        // Plain rows are heading-like rows: they get a code and name but no col
                        // children.
                        case WsrtSectionRowType.Plain:
                            if (row.Code != null) sectionRow.SetAttribute("code", row.Code.ToString());
                            sectionRow.SetAttribute("name", row.Name);
                            break;
                        // Rows with no code produce a single row holding only the name. Rows with
                        // a code produce one XML row per matching data row.
                        case WsrtSectionRowType.OneTypeRow:
                        case WsrtSectionRowType.Multiline:
                            var needAddRow = false;
                            if (row.Code == null)
                                sectionRow.SetAttribute("name", row.Name);
                            else
                            {
                                WsrSectionRow[] rows;
                                if (row.Code != null)
                                    rows = sec.Rows.GetByCode((int)row.Code);
                                else
                                    rows = new WsrSectionRow[] { };
                                // For Multiline rows, empty data rows are dropped. OneTypeRow
                                // keeps every data row, empty ones included.
                                var rs = new List<WsrSectionRow>();
                                foreach (var rw in rows)
                                {
                                    if (rw.IsEmpty && row.RowType == WsrtSectionRowType.Multiline)
                                        continue;
                                    rs.Add(rw);
                                }
                                // A Multiline row with nothing left still has to appear once. A
                                // blank data row is therefore added to the report section, and
                                // needAddRow blanks its text values further down.
                                if (rs.Count == 0 && row.RowType == WsrtSectionRowType.Multiline)
                                {
                                    rs.Add(sec.AddRow(row));
                                    needAddRow = true;
                                }
                                foreach (var r in rs)
                                {
                                    if (row.Code != null) sectionRow.SetAttribute("code", row.Code.ToString());
                                    string caption = r.GetCaptionForMultiLine();
                                    // A Multiline row uses the data row's own caption and falls
                                    // back to the template name when that caption is empty. Other
                                    // row types always use the template name.
                                    sectionRow.SetAttribute("name", row.RowType == WsrtSectionRowType.Multiline ? string.IsNullOrEmpty(caption) ? row.Name : caption : row.Name);
                                    // Writes s1, s2 and s3 in order and stops at the first empty
                                    // value. For example, when value 2 is empty, s3 is not written
                                    // even if value 3 is set.
                                    for (int i = 1; i <= 3; ++i)
                                    {
                                        var specVal = r.GetSpecific(i);
                                        if (string.IsNullOrEmpty(specVal))
                                            break;
                                        sectionRow.SetAttribute("s" + i, specVal);
                                    }

                                    // Caption columns carry no value and are skipped. Every other
                                    // column gets one col element, so the sheet's col lookups by
                                    // code find an entry.
                                    foreach (var col in section.Columns)
                                    {
                                        if (col.ColumnType != WsrtSectionColumnType.Caption)
                                        {
                                            // The input type and default come from the
                                            // row-specific cell definition when the row defines
                                            // one for this column code, and otherwise from the
                                            // column's default cell.
                                            WsrtSectionColumnDefaultCell cell;
                                            if (row.Cells == null)
                                                cell = col.DefaultCell;
                                            else
                                            {
                                                cell = row.Cells.GetByCode(col.Code);
                                                if (cell == null)
                                                    cell = col.DefaultCell;
                                            }
                                            var val = r.Cols.GetByCode(col.Code) as WsrSectionCol;
                                            string value= null;
                                            if (val != null)
                                            {
                                                value = val.Value;
                                            }
                                            var elem = xmlDoc.CreateElement("col");
                                            elem.SetAttribute("code", col.Code);
                                            // The null-coalescing operator binds tighter than the
                                            // conditional, so non-text cells use the stored value
                                            // or the cell's default. Text cells use the stored
                                            // value, which may be null, or an empty string for a
                                            // newly added row.
                                            elem.SetAttribute("value", cell.InputType == WsrtInputType.Text ? (needAddRow ? string.Empty : value) : value ?? cell.DefaultValue);
                                            sectionRow.AppendChild(elem);
                                        }
                                    }
                                    // Each data row is appended as soon as it is complete, and a
                                    // fresh element is started for the next one. The last fresh
                                    // element stays without attributes and is dropped by the check
                                    // below.
                                    xmlSection.AppendChild(sectionRow);
                                    sectionRow = xmlDoc.CreateElement("row");
                                }
                            }
                            break;
                    }
                    // Only rows that received attributes are appended. This adds Plain and
                    // code-less rows and leaves out the empty element left by the data-row loop,
                    // including when a OneTypeRow has no data rows at all.
                    if (sectionRow.HasAttributes)
                        xmlSection.AppendChild(sectionRow);
                }
                xmlDoc.DocumentElement.AppendChild(xmlSection);
            }
            return xmlDoc;
        }

        /// <summary>
        /// Loads the base workbook and adds one generated sheet per template section. Each sheet
        /// has caption, code and data-template rows and marker cells naming the report, section and
        /// row scopes. The page setup, widths and heights are copied from the title sheet or
        /// derived from it.
        /// </summary>
        private static Workbook PrepareExcelTemplate(WsrtTemplate template, string excelTemplate)
        {
            Workbook workbook;
            // A template file is used only when a path is given and the file exists. Otherwise the
            // embedded ReportTemplate.xls resource is loaded.
            using (var ms = !string.IsNullOrEmpty(excelTemplate) && File.Exists(excelTemplate)
                ? File.OpenRead(excelTemplate)
                : Assembly.GetExecutingAssembly().GetManifestResourceStream("Reports.Export.Resources.ReportTemplate.xls"))
            {
                workbook = new Workbook(ms);
            }
            // The sheet named "Титул" is the source of page setup for every section sheet.
            Worksheet sheetTitle = workbook.Worksheets["Титул"];
            // Places LightGray at palette index 55 so that the LightGray fill set in SetStyle is
            // available in the workbook's palette.
            workbook.ChangePalette(Color.LightGray, 55);
            foreach (var section in template.Sections)
            {
                int col = 1;
                int index = workbook.Worksheets.Add();
                Worksheet sheet = workbook.Worksheets[index];
                // Add appends the sheet at the end, and Move puts it just before the sheet that
                // was previously last. For a template with sheets [Титул, X], the first section
                // lands at index 1 and the second at index 2, giving [Титул, S1, S2, X].
                sheet.Move(index - 1);
                SetPageSetup(sheetTitle.PageSetup, sheet.PageSetup);

                var name = section.Name;
                // These characters are replaced with underscores before the sheet is named, and
                // the name is then cut to 30 characters.
                var badSymbols = @":/?*[]";
                foreach (var ch in badSymbols)
                {
                    name = name.Replace(ch, '_');
                }
                var shName = name.Substring(0, Math.Min(30, name.Length));
                // A rejected name, for example a duplicate, throws on assignment. The retry uses
                // the first 27 characters plus "_01", "_02" and so on, which keeps names at 30
                // characters. The names tried are the cut name and the suffixes _01 to _29, and
                // the loop ends without raising if all of them fail.
                for (int i = 0; i < 30; ++i)
                {
                    try
                    {
                        sheet.Name = shName;
                        break;
                    }
                    catch
                    {
                        shName = name.Substring(0, Math.Min(27, name.Length)) + "_" + (i + 1).ToString("00");
                    }
                }

                // j counts caption columns. The first caption column's data cell shows the row
                // name, the second shows the row code, and any further caption columns get headers
                // only.
                int j = 0;
                // Data columns start at column 1, so column 0 stays empty and gets zero width on
                // A4.
                foreach (var column in section.Columns)
                {
                    if (column.ColumnType == WsrtSectionColumnType.Caption)
                    {
                        sheet.Cells[CAPTION_ROW_INDEX, col].PutValue(column.Name);
                        sheet.Cells[CODE_ROW_INDEX, col].PutValue(column.Code);
                        if (j == 0)
                        {
                            sheet.Cells[DATA_ROW_INDEX, col].PutValue("[@name]");
                        }
                        if (j == 1)
                        {
                            sheet.Cells[DATA_ROW_INDEX, col].PutValue("[@code]");
                        }
                        j++;
                    }
                    else
                    {
                        sheet.Cells[CAPTION_ROW_INDEX, col].PutValue(column.Name);
                        sheet.Cells[CODE_ROW_INDEX, col].PutValue(column.Code);
                        // The data cell refers to the col element whose code matches this column,
                        // which is the one PrepareXmlDocument writes for each non-caption column.
                        sheet.Cells[DATA_ROW_INDEX, col].PutValue(string.Format("[col[@code=\"{0}\"]/@value]", column.Code));
                    }
                    SetStyle(sheet.Cells[CAPTION_ROW_INDEX, col], true);
                    SetStyle(sheet.Cells[CODE_ROW_INDEX, col], true);
                    SetStyle(sheet.Cells[DATA_ROW_INDEX, col], false);

                    col++;
                }
                // After the loop col points past the last data column. Adding 2 leaves two empty
                // columns before the marker column. With five data columns, the data sits in
                // columns 1 to 5 and the markers in column 8.
                col += 2;

                // The markers open report and section scopes in rows 0 and 1, and wrap the data
                // row 6 with row markers in rows 5 and 7. The section marker selects by the same
                // code PrepareXmlDocument writes.
                sheet.Cells[0, col].PutValue("<report>");
                sheet.Cells[1, col].PutValue("<section[@code='" + section.Code + "']>");
                sheet.Cells[2, 1].PutValue(section.Name);
                // Merges row 2 across all data columns (first row 2, first column 1, one row, col
                // - 3 columns). With col = 8 this covers columns 1 to 5. Both end cells are styled
                // so the merged title gets borders.
                sheet.Cells.Merge(2, 1, 1, col - 3);
                SetStyle(sheet.Cells[2, 1], true);
                SetStyle(sheet.Cells[2, col - 3], true);
                sheet.Cells[5, col].PutValue("<row>");
                sheet.Cells[7, col].PutValue("</row>");
                sheet.Cells[8, col].PutValue("</section>");
                sheet.Cells[9, col].PutValue("</report>");

                // Column widths are set before the caption row is auto-fitted, because wrapped
                // text needs its final width to get the right row height.
                SetSizeCell(sheet.Cells, col, sheet.PageSetup);
                sheet.AutoFitRow(CAPTION_ROW_INDEX);
                sheet.AutoFitRow(2);
            }
            return workbook;
        }

        /// <summary>
        /// Gives every cell thin borders on all sides and text wrapping. Header cells also get bold
        /// text, a solid light gray fill and centered alignment. The style is read, changed and
        /// written back as a whole.
        /// </summary>
        private static void SetStyle(Cell cell, bool isTitle)
        {
            var s = cell.GetStyle();
            s.Borders[Aspose.Cells.BorderType.TopBorder].LineStyle = CellBorderType.Thin;
            s.Borders[Aspose.Cells.BorderType.BottomBorder].LineStyle = CellBorderType.Thin;
            s.Borders[Aspose.Cells.BorderType.LeftBorder].LineStyle = CellBorderType.Thin;
            s.Borders[Aspose.Cells.BorderType.RightBorder].LineStyle = CellBorderType.Thin;
            s.IsTextWrapped = true;
            if (isTitle)
            {
                s.Font.IsBold = true;
                s.BackgroundColor = Color.LightGray;
                s.ForegroundColor = Color.LightGray;
                s.HorizontalAlignment = TextAlignmentType.Center;
                s.VerticalAlignment = TextAlignmentType.Center;
                s.Pattern = BackgroundType.Solid;
            }
            cell.SetStyle(s);
        }

        /// <summary>
        /// Sizes the columns of a section sheet. col is the marker column. On A4 the columns are
        /// fitted to the printable width, and on other paper sizes fixed character widths are used.
        /// </summary>
        private static void SetSizeCell(Aspose.Cells.Cells cells, int col, PageSetup ps)
        {
            if (ps.PaperSize == PaperSizeType.PaperA4)
            {
                // Printable width in inches is the page width in millimetres minus the margins
                // times 10, divided by 25.4. For example, portrait with 2 and 2 margins gives (210
                // - 40) / 25.4 ≈ 6.69.
                double hor_width = (ps.Orientation == PageOrientationType.Landscape ? 297 : 210);
                hor_width -= (ps.RightMargin + ps.LeftMargin) * 10;
                hor_width /= 25.4;
                cells.SetRowHeight(CAPTION_ROW_INDEX, 50);
                // Zero width hides column 0 and the two gap columns before the markers. The marker
                // column itself stays visible.
                cells.SetColumnWidth(0, 0);
                cells.SetColumnWidth(col - 1, 0);
                cells.SetColumnWidth(col - 2, 0);
                cells.SetColumnWidthInch(1, hor_width / 100 * 30);
                cells.SetColumnWidthInch(2, hor_width / 100 * 8);
                // Columns 1 and 2 take 30% and 8% of the width, and the remaining 55% is split
                // over columns 3 to col - 3. With col = 8 and width 6.69, each of the three
                // columns gets about 1.23 inches.
                double wdth = hor_width * 0.55 / (col - 5);

                for (int c = 3; c <= col - 3; c++)
                    cells.SetColumnWidthInch(c, wdth);
            }
            else
            {
                // On other paper sizes the widths are in character units. Columns 3 through the
                // marker column each get 25.
                cells.SetRowHeight(CAPTION_ROW_INDEX, 52);
                cells.SetColumnWidth(0, 2);
                cells.SetColumnWidth(1, 40);
                cells.SetColumnWidth(2, 7.4);
                for (int c = 3; c <= col; c++)
                {
                    cells.SetColumnWidth(c, 25);
                }
            }
        }

        /// <summary>
        /// Copies print settings from the title sheet so that the section sheets print the same
        /// way. Header and footer sections 0 to 2 are copied only when the source has one, which
        /// leaves any existing destination text in place otherwise.
        /// </summary>
        private static void SetPageSetup(PageSetup src, PageSetup dst)
        {
            dst.BlackAndWhite = src.BlackAndWhite;
            dst.CenterHorizontally = src.CenterHorizontally;
            dst.CenterVertically = src.CenterVertically;
            dst.FitToPagesTall = src.FitToPagesTall;
            dst.FitToPagesWide = src.FitToPagesWide;
            dst.Zoom = src.Zoom;
            dst.Orientation = src.Orientation;
            dst.PaperSize = src.PaperSize;
            dst.Order = src.Order;
            dst.TopMargin = src.TopMargin;
            dst.BottomMargin = src.BottomMargin;
            dst.LeftMargin = src.LeftMargin;
            dst.RightMargin = src.RightMargin;
            dst.HeaderMargin = src.HeaderMargin;
            dst.FooterMargin = src.FooterMargin;
            for (int i = 0; i < 3; ++i)
            {
                if (src.GetHeader(i) != null)
                    dst.SetHeader(i, src.GetHeader(i));
                if (src.GetFooter(i) != null)
                    dst.SetFooter(i, src.GetFooter(i));
            }
            dst.PrintDraft = src.PrintDraft;
            dst.FirstPageNumber = src.FirstPageNumber;
            dst.PaperSize = src.PaperSize;
            dst.PrintArea = src.PrintArea;
            dst.PrintComments = src.PrintComments;
            dst.PrintErrors = src.PrintErrors;
            dst.PrintGridlines = src.PrintGridlines;
            dst.PrintHeadings = src.PrintHeadings;
            dst.PrintTitleColumns = src.PrintTitleColumns;
            dst.PrintTitleRows = src.PrintTitleRows;

        }

        /// <summary>
        /// Builds the full report XML and the matching template, then lets ExcelProvider merge
        /// them. The template travels to the provider as a byte array taken from a saved stream.
        /// </summary>
        public static Workbook FormatDocument(WsrReport report, string mail, ReportDatesInfo datesInfo,
            string excelTemplate)
        {
            var xmlDoc = PrepareXmlDocument(report, mail, datesInfo, false);
            Workbook excelReportTemplate = PrepareExcelTemplate(report.Template, excelTemplate);
            var provider = new ExcelProvider();
            using (var ms = excelReportTemplate.SaveToStream())
            {
                var buf = new byte[ms.Length];
                // The stream is rewound before reading because its position may not be at the
                // start. The template is opened only when the whole length was read in one call.
                ms.Seek(0, SeekOrigin.Begin);
                if (ms.Read(buf, 0, (int)ms.Length) == (int)ms.Length)
                {
                    provider.OpenTemplate(buf);
                }
            }
            var doc = provider.Transform(xmlDoc);
            // Row heights are recomputed on every worksheet except the first and the last.
            // OnlyAuto = false also refits rows that carry a set height.
            for (int i = 1; i < doc.Worksheets.Count - 1; ++i)
            {
                doc.Worksheets[i].AutoFitRows(new AutoFitterOptions() { OnlyAuto = false });
            }
            return doc;
        }

        /// <summary>
        /// Fills the validation template from the XML returned by the report's validation. Report
        /// attributes and the report title are added to that XML first, when it has a root.
        /// </summary>
        public static Workbook FormatValidationDocument(WsrReport report, string reportName, string excelTemplate)
        {
            XmlDocument xmlDoc = report.Validate().SerializeToXml();
            if (xmlDoc.DocumentElement != null)
            {
                xmlDoc.DocumentElement.SetAttribute("reportName", reportName);
                // The form code is padded to seven digits, so 612 becomes "0000612" and the
                // template name becomes "0000612 - name".
                xmlDoc.DocumentElement.SetAttribute("okud", string.Format("{0:0000000}", report.Template.Okud));
                xmlDoc.DocumentElement.SetAttribute("name", report.Template.Name);
                xmlDoc.DocumentElement.SetAttribute("templateName", string.Format("{0:0000000} - {1}", report.Template.Okud, report.Template.Name));
                xmlDoc.DocumentElement.SetAttribute("period", PeriodFormatter.GetPeriodForCaption(report.PeriodType, report.PeriodNumber, report.Year));
                // The title is built in a separate document with no address and default dates, so
                // only the received date and the report's own title items carry dates. ImportNode
                // with deep copy is needed before the node can be appended to a different
                // XmlDocument.
                var xmlRawDoc = PrepareXmlDocument(report, null, new ReportDatesInfo(), true);
                var xmlTitle = xmlDoc.ImportNode(xmlRawDoc.SelectSingleNode("//title"), true);
                xmlDoc.DocumentElement.AppendChild(xmlTitle);
            }

            // As with the report template, a given existing file wins over the embedded
            // Validation.xls resource.
            using (var ms = !string.IsNullOrEmpty(excelTemplate) && File.Exists(excelTemplate)
                ? File.OpenRead(excelTemplate)
                : Assembly.GetExecutingAssembly().GetManifestResourceStream("Reports.Export.Resources.Validation.xls"))
            {
                var provider = new ObleDor.Data.Squeezer.Provider.Excel.ExcelProvider();
                var workbook = new Workbook(ms);
                // The loaded workbook is saved again to get the byte form that OpenTemplate
                // accepts.
                using (var excelms = workbook.SaveToStream())
                {
                    var buf = new byte[excelms.Length];
                    excelms.Seek(0, SeekOrigin.Begin);
                    if (excelms.Read(buf, 0, (int)excelms.Length) == (int)excelms.Length)
                    {
                        provider.OpenTemplate(buf);
                    }
                }

                return provider.Transform(xmlDoc);
            }
        }
        /// <summary>
        /// Same workbook as FormatDocument, returned as the bytes of its saved stream.
        /// </summary>
        public static byte[] FormatDocumentToByte(WsrReport report, string eMail, ReportDatesInfo datesInfo,
            string excelTemplate)
        {
            return FormatDocument(report, eMail, datesInfo, excelTemplate).SaveToStream().ToArray();
        }
    }

    /// <summary>
    /// Dates shown in the export title. DateTime.MinValue marks a date as unknown, and such a date
    /// is left out of the title, except Update, which is always written.
    /// </summary>
    public class ReportDatesInfo
    {
        public DateTime Create { get; set; }
        public DateTime LastReceived { get; set; }
        public DateTime Update { get; set; }
        public DateTime Archived { get; set; }

        /// <summary>
        /// Update is not set here and keeps DateTime's default, which is also MinValue.
        /// </summary>
        public ReportDatesInfo()
        {
            this.Create = DateTime.MinValue;
            this.LastReceived = DateTime.MinValue;
            this.Archived = DateTime.MinValue;
        }
    }

    /// <summary>
    /// Item names and captions used in the title XML. Field values become item name attributes, and
    /// Caption values become the caption attributes shown next to the date items.
    /// </summary>
    public static class ExportConstants
    {
        public const string CreatedDateField = "__sso_created";
        public const string CreatedDateCaption = "Первоначальная дата поступления в систему WEB-сбора";
        public const string SsoReceivedDateField = "__sso_received";
        public const string ReceivedDateField = "receivedDate";
        public const string ReceivedDateCaption = "Дата последнего поступления отчёта в систему WEB-сбора";
        public const string ArchivedDateField = "__sso_archived";
        public const string ArchivedDateCaption = "Дата последнего поступления отчёта в Электронный архив";
        public const string AbonentNameField = "name";
        public const string AbonentAddressField = "__sso_abonentAddress";
        public const string PeriodicityNameField = "__sso_periodicityName";
        public const string PeriodNameCaption = "Отчётный период";
        public const string PeriodNameField = "__sso_periodName";
        public const string FormNameField = "__sso_formName";
        public const string FormCodeField = "__sso_formCode";
    }
}
