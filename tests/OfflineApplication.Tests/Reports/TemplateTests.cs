/*
 * Checks loading of the sample template: header fields, title items with their dictionaries, links
 * from sections to their owner, and cell formats. It also checks that writing and reloading gives
 * identical XML and hash. A second test feeds broken variants and expects an exception for each,
 * and it also calls the string-based CanLoad check.
 */
using System;
using System.Linq;
using System.Text;
using Draveno.Cyrovel.Velbevo.Reports.Templates;
using Draveno.Cyrovel.Velbevo.Reports.Templates.Loaders;
using Xunit;

namespace OfflineApplication.Tests.Reports
{
    public class TemplateTests
    {
        [Fact]
        public void TemplateLoadsLinksAndWritesBackEqual()
        {
            var template = Samples.LoadTemplate();

            Assert.Equal(600001, template.Code);
            Assert.Equal(WsrtPeriodType.Quarterly, template.PeriodType);
            Assert.Equal(3, template.TitleItems.Count);
            Assert.Equal("Мясо", template.TitleItems.Single(t => t.FieldId == "okved").Dictionary.Terms[0].Value);
            var section = template.Sections.Single(s => s.Code == 2);
            Assert.Same(template, section.OwnerTemplate);
            // Row 1 of section 2 has no cells of its own, so its codes come from the default cell
            // of column 2; if the row had cells, the expected array would be compared with null
            // and fail.
            Assert.Equal(new[] { "01", "02" }, section.Rows.GetByCode(1).Cells.Count == 0
                ? section.Columns.GetByCode("2").DefaultCell.Dictionary.Terms.Select(t => t.Id.ToString()).ToArray() : null);
            // With no filters, GetValueRows lists the row codes of section 1.
            Assert.Equal(new[] { "1", "2" }, template.Sections.Single(s => s.Code == 1).GetValueRows(null, null));
            Assert.Equal(WsrtCellFormatType.Number, template.Sections.Single(s => s.Code == 1).Columns.GetByCode("3").DefaultCell.CellFormat.FormatType);

            // Reloading the written bytes must reproduce the same XML and hash and report no
            // difference in controls.
            var again = WsrtTemplate.LoadFromBytes(template.GetXmlBytes());
            Assert.Equal(template.GetXmlString(), again.GetXmlString());
            Assert.Equal(template.GetTemplateHash(), again.GetTemplateHash());
            // The hash text holds JSON objects for code 1 of both type B and type M.
            Assert.Contains("{\"code\":\"1\",\"type\":\"B\"", template.GetTemplateHash());
            Assert.Contains("{\"code\":\"1\",\"type\":\"M\"", template.GetTemplateHash());
            Assert.Null(template.GetControlsDiffDescriptionOrNull(again));
            // a report file names its form by code and OKUD
            Assert.Equal("0601001", new WsrtTemplateId(Encoding.UTF8.GetBytes("<report code=\"600001\" OKUD=\"601001\"/>")).Okud);
        }

        [Fact]
        public void MalformedTemplateIsRefused()
        {
            // An unknown column type makes loading throw a format error whose message names the
            // attribute.
            var badType = Samples.TemplateXml.Replace(@"type=""F"" name=""Всего""", @"type=""X"" name=""Всего""");
            var ex = Assert.Throws<FormatException>(() => WsrtTemplate.LoadFromBytes(Encoding.UTF8.GetBytes(badType)));
            Assert.Contains("type", ex.Message);
            var noCode = Samples.TemplateXml.Replace(@"<metaForm code=""600001""", "<metaForm");
            Assert.Throws<FormatException>(() => WsrtTemplate.LoadFromBytes(Encoding.UTF8.GetBytes(noCode)));
            // A root named report instead of metaForm, and an unclosed element, are refused as
            // format errors, while empty input throws InvalidOperationException instead.
            Assert.Throws<FormatException>(() => WsrtTemplate.LoadFromBytes(Encoding.UTF8.GetBytes("<report code=\"1\"/>")));
            Assert.Throws<FormatException>(() => WsrtTemplate.LoadFromBytes(Encoding.UTF8.GetBytes("<metaForm code=\"1\">")));
            Assert.Throws<InvalidOperationException>(() => WsrtTemplate.LoadFromBytes(new byte[0]));

            // the loader checks a template given as its content
            string errors;
            // CanLoad returns its error text through the out parameter, which the assertion shows
            // as its message on failure.
            Assert.True(new WsrtLoader_2010().CanLoad(Samples.TemplateXml, out errors), errors);
            Assert.False(new WsrtLoader_2010().CanLoad(badType, out errors));
        }
    }
}
