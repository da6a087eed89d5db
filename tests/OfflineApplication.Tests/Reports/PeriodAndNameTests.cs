/*
 * Tests for period captions, report file names and identifiers, and package descriptions in the
 * reports library. PeriodFormatter turns a period type and number, or a combined code such as 402,
 * into Russian captions, and parses month names back to numbers. An out-of-range number gives an
 * error text instead of an exception. File names are built by WsrReport.CreateFileName, parsed by
 * WsrtReportFileName.TryParse and edited by WsrReportFileNameHelper. WsrReportId reads the code,
 * period and title identifiers straight from report XML bytes. A PackageDescription is serialized
 * with XmlSerializer and read back through PackageDescription.Create to check its document and
 * signature lookups.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using Draveno.Cyrovel.Velbevo.Reports;
using Draveno.Cyrovel.Velbevo.Reports.Formatters;
using Draveno.Cyrovel.Velbevo.Reports.Packages;
using Draveno.Cyrovel.Velbevo.Reports.Reports;
using Draveno.Cyrovel.Velbevo.Reports.Templates;
using Xunit;

namespace OfflineApplication.Tests.Reports
{
    public class PeriodAndNameTests
    {
        [Fact]
        public void PeriodCaptions()
        {
            // The combined code 402 stands for quarter 2, the same 0402 that appears in file names
            // below.
            Assert.Equal("2 квартал 2024 года", PeriodFormatter.GetPeriodCaption(402, 2024));
            Assert.Equal("2024 год", PeriodFormatter.GetPeriodCaption(WsrtPeriodType.Annual, 1, 2024));
            Assert.Equal("за март 2024 года", PeriodFormatter.GetPeriodForCaption(WsrtPeriodType.Monthly, 3, 2024));
            Assert.Equal("за 2 декаду", PeriodFormatter.GetPeriodForCaption(WsrtPeriodType.Decadely, 2));
            Assert.Equal("3й квартал", PeriodFormatter.GetPeriodCaptionLikeInDb(WsrtPeriodType.Quarterly, 3));
            Assert.Equal(5, PeriodFormatter.GetPeriodNumber(WsrtPeriodType.Monthly, "май"));
            // A text that is no month name parses to 0 rather than throwing.
            Assert.Equal(0, PeriodFormatter.GetPeriodNumber(WsrtPeriodType.Monthly, "5 квартал"));
            // Quarterly has four periods, so number 5 gives this message as the caption rather
            // than an exception.
            Assert.Equal("Номер периода (5) больше количества соответствующих периодов (4) в году",
                         PeriodFormatter.GetPeriodCaption(WsrtPeriodType.Quarterly, 5));
            Assert.Equal("Номер периода (0) меньше единицы", PeriodFormatter.GetPeriodForCaption(WsrtPeriodType.Biannual, 0));
        }

        [Fact]
        public void ReportIdAndFileNames()
        {
            var report = new WsrReport(2024, 2, Samples.LoadTemplate());
            report.SetTitleValue("okpo", "1234567");
            report.SetTitleValue("name", "Ромашка");
            // The sample form is quarterly, so setting period 5 is rejected.
            Assert.Throws<ArgumentException>(() => report.PeriodNumber = 5);
            Assert.Equal("2", report.StatekPeriodNumber);

            var name = report.CreateFileName(new Dictionary<string, string> { { "name", "Ромашка" } });
            // The OKUD and the OKPO are zero-padded, the period is written as 0402, and the
            // dictionary value is appended as extra info.
            Assert.Equal("0600001_012_004_01234567_2024_0402_Ромашка.xml", name);
            // With no extra info, the empty part leaves a double underscore before the timestamp,
            // written as yyyyMMddHHmm (202403051407), and the guid.
            Assert.Equal("0600001_012_004_01234567_2024_0402__202403051407_" + Guid.Empty.ToString().Replace('0', '1') + ".xml",
                         report.CreateFileName(null, new Guid(Guid.Empty.ToString().Replace('0', '1')), new DateTime(2024, 3, 5, 14, 7, 0)));

            WsrtReportFileName parsed;
            Assert.True(WsrtReportFileName.TryParse(name, out parsed));
            Assert.Equal("01234567", parsed.Okpo);
            Assert.Equal(new[] { "Ромашка" }, parsed.ExtInfo);
            // ToString rebuilds exactly the parsed name.
            Assert.Equal(name, parsed.ToString());
            // A name with an unpadded OKUD and OKPO does not parse.
            Assert.False(WsrtReportFileName.TryParse("600001_012_004_1_2024_0402.xml", out parsed));
            Assert.Equal("0600001_012_004_01234567_2023_0404_Ромашка",
                         WsrReportFileNameHelper.ChangeReportPeriodInFileName(name, 4, 2023, WsrtPeriodType.Quarterly));
            Assert.Equal("0600001_012_004_01234567_2024_0402_Ромашка", WsrReportFileNameHelper.GetFileNameMeanPart(name));

            var id = new WsrReportId(report.GetXmlBytes(false, false));
            Assert.Equal(600001, id.Code);
            Assert.Equal(402, id.Period);
            Assert.Equal("01234567", id.GetIdentifier("okpo"));
            // The name item is not among the identifiers WsrReportId parses, so asking for it
            // throws.
            Assert.Throws<FormatException>(() => id.GetIdentifier("name"));

            var noPeriod = Encoding.UTF8.GetBytes("<report code=\"1\" form=\"2\"><title><item name=\"okpo\" value=\"1\"/></title></report>");
            Assert.Throws<FormatException>(() => new WsrReportId(noPeriod));
            // AllowEmptyPeriod accepts the same bytes and reports HasPeriod as false.
            Assert.False(new WsrReportId(noPeriod, WsrReportIdCheckConditions.AllowEmptyPeriod).HasPeriod);
        }

        [Fact]
        public void PackageDescriptionWrittenAndFoundBack()
        {
            var package = new PackageDescription(PackageDescription.PackageVersion, PackageDescription.DocFlowType, "flow-1");
            package.SetSender(PackageDescription.RespondentType, "01234567");
            package.AddXmlDocument("d1", "report.xml", PackageDescription.ReportDocument, true, false, "orig.xml")
                   .AddSignature("report.sig", PackageDescription.RespondentRole);
            package.AddBinaryDocument("d2", "cert.cer", PackageDescription.CerfiticateDocument, false, false);

            PackageDescription read;
            using (var stream = new MemoryStream())
            {
                new XmlSerializer(typeof(PackageDescription)).Serialize(stream, package);
                // The stream is rewound so that Create reads what was just written, not from its
                // end.
                stream.Position = 0;
                read = PackageDescription.Create(stream);
            }

            Assert.Equal("flow-1", read.DocflowId);
            Assert.Equal("01234567", read.Sender.SubjectId);
            // Documents are found by their type string and return their file name.
            Assert.Equal("report.xml", read.FindDocument("ОТЧЕТ"));
            Assert.Equal("orig.xml", read.FindOriginalDocumentName(PackageDescription.ReportDocument));
            Assert.Equal("report.sig", read.FindDocumentSignature(PackageDescription.ReportDocument, PackageDescription.RespondentRole));
            // A document without a signature for the role gives string.Empty, not null.
            Assert.Equal(string.Empty, read.FindDocumentSignature(PackageDescription.CerfiticateDocument, PackageDescription.RespondentRole));
            // xUnit's Throws matches the exact type, so Create must throw a plain Exception on XML
            // that is not a package.
            Assert.Throws<Exception>(() => PackageDescription.Create(new MemoryStream(Encoding.UTF8.GetBytes("<не-пакет/>"))));
        }
    }
}
