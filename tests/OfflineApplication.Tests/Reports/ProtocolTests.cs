/*
 * Checks protocols, the result documents built from report validation. A filled report is
 * validated, turned into a protocol, written to bytes and loaded back, and then the loaded title,
 * groups and status are compared. Other tests check that protocol XML outside the schema, or with
 * an incomplete title, is refused. The last test checks a not-loaded protocol, and a stub whose
 * controls are filtered by code ranges. Write is the shared step that turns a protocol into the
 * byte array that Protocol.Load reads.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Draveno.Cyrovel.Velbevo.Reports;
using Draveno.Cyrovel.Velbevo.Reports.Protocol;
using Xunit;

namespace OfflineApplication.Tests.Reports
{
    /// <summary>
    /// Validation runs DalmeVia controls, so these tests join the collection that runs on its own.
    /// </summary>
    [Collection("DalmeVia")]
    public class ProtocolTests
    {
        private static WsrReport FilledReport(string total, string export)
        {
            var report = new WsrReport(2024, 2, Samples.LoadTemplate());
            report.SetTitleValue("okpo", "12345678");
            ((WsrValueContainer)report.FindReportObject("[1][1][3]")).Value = total;
            ((WsrValueContainer)report.FindReportObject("[1][2][3]")).Value = export;
            return report;
        }

        private static byte[] Write(Protocol protocol)
        {
            using (var stream = new MemoryStream())
            {
                protocol.WriteToStream(stream, true, false);
                return stream.ToArray();
            }
        }

        [Fact]
        public void ProtocolFromValidationWrittenLoadedAndValidated()
        {
            var report = FilledReport("40", "50");
            // With total 40 and export 50, control 1 (total not below export) fails into the error
            // group. Control 2 (quarter 2, total at least 100, tip false) fails into the warning
            // group. Control 3 sums only the export, 50, and passes.
            var protocol = Protocol.CreateProtocolFromFlk("report.xml", report.Validate(), report);

            var loaded = Protocol.Load(Write(protocol));

            Assert.Equal(ProtocolStatus.Errors, loaded.Status);
            Assert.Equal("Не пройдены обязательные контроли", loaded.Message);
            Assert.Equal("report.xml", loaded.Title.File);
            Assert.Equal(2024, loaded.Title.Year);
            // Period holds the raw code, 402 for the second quarter, not the quarter number.
            Assert.Equal(402, loaded.Title.Period);
            Assert.Equal("12345678", loaded.Title.Okpo);
            Assert.Equal(new[] { ProtocolStatus.Errors, ProtocolStatus.Warnings }, loaded.Groups.Select(g => g.Type).ToArray());
            var error = loaded.Groups[0].Controls.Single();
            Assert.Equal(1, error.Idc);
            Assert.Equal("40", error.Left);
            Assert.Equal("Раздел 1, Строка 1, Графа 3", error.Gr_st);
            Assert.Equal(ProtocolStatus.Errors, loaded.SolveStatus());
            // The name is the report file name, then the status, then .xml.
            Assert.Equal("report.xml.Errors.xml", loaded.GetProtocolFileName());
            Assert.Equal(Encoding.GetEncoding(1251).WebName, loaded.Encoding.WebName);
        }

        [Fact]
        public void ProtocolOutsideSchemaIsRefused()
        {
            var xml = "<?xml version=\"1.0\"?><protocol status=\"unknown\"><title><item name=\"file\" value=\"a.xml\"/></title></protocol>";
            bool isValid;
            string errors;

            Protocol.Validate(Encoding.UTF8.GetBytes(xml), out isValid, out errors);

            Assert.False(isValid);
            Assert.Contains("status", errors);
            // Assert.Throws matches the exact type, so Load must throw Exception itself, not a
            // subclass.
            Assert.Throws<Exception>(() => Protocol.Load(Encoding.UTF8.GetBytes(xml)));
            // This protocol has a known status, but its title lacks the file item, and Load
            // rejects it with FormatException.
            var noFile = "<protocol status=\"ok\"><title><item name=\"year\" value=\"2024\"/></title></protocol>";
            Assert.Throws<FormatException>(() => Protocol.Load(Encoding.UTF8.GetBytes(noFile)));
        }

        [Fact]
        public void NotLoadProtocolAndCodeFilter()
        {
            var protocol = Protocol.CreateNotLoadProtocol("r.xml", LoadStatus.XmlSchema, "Схема", null, "Повторите");
            Assert.Equal(ProtocolStatus.NotLoad, Protocol.Load(Write(protocol)).Groups.Single().Type);
            Assert.Equal("Отчет не загружен Повторите", protocol.Message);

            var stub = Protocol.CreateStub("r.xml", ProtocolStatus.Warnings, null);
            stub.RemoveErrorsAndWarnings(new[] { new IntRange(2, 5) });
            // After filtering with the range 2 to 5, the single group holds two controls, both
            // with Idc 2.
            Assert.Equal(new[] { 2, 2 }, stub.Groups.Single().Controls.Select(c => c.Idc));
            stub.RemoveErrorsAndWarnings(new IntRange[0]);
            // An empty range list leaves no group at all, and a protocol with no groups solves to
            // Ok.
            Assert.Empty(stub.Groups);
            Assert.Equal(ProtocolStatus.Ok, stub.SolveStatus());
        }
    }
}
