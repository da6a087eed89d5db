/*
 * Tests an exchange format made of an XML description and a delimited text data file. A two-column
 * object is written, read back and its rows compared; the serializer copies a description and data
 * file pair; and a data line with too few fields fails the read. Each test instance gets its own
 * temp folder, made in the constructor and deleted with its contents in Dispose. xUnit builds a
 * new instance for each test, so tests never see each other's files.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using UniversalDataExchangeFormat.Format;
using UniversalDataExchangeFormat.Models;
using UniversalDataExchangeFormat.Serialization;
using Xunit;

namespace OfflineApplication.Tests.Udef
{
    public class UdefTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "udef-" + Guid.NewGuid().ToString("N"));

        public UdefTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        private static UdefObject MakeRespondents(string encoding, string delimiter)
        {
            // The file name, the OKUD and the last argument come back as FileName, OKUD and
            // CustomParameters in the reads below. Encoding and delimiter may be null, in which
            // case the defaults are used.
            var udef = new UdefObject("Респонденты", new DateTime(2026, 1, 2), "resp.csv", 2, "0601", "0609501",
                                      new UdefPeriod { Year = 2026, PeriodType = 4, PeriodNumber = 1, PeriodName = "январь" }, "45")
                           {
                               Encoding = encoding,
                               Delimeter = delimiter
                           };
            // Columns are numbered in the order they are added, 1 and 2, and are found later by
            // their KSP code.
            udef.AddColumn(columntype.MANAGED_DEFAULT, "Entity/ShortName", null, "ShortName", UdefDataType.STRING);
            udef.AddColumn(columntype.MANAGED_DEFAULT, "Entity/Okpo/Main", null, "Okpo", UdefDataType.STRING);
            return udef;
        }

        [Fact]
        public void DescriptionAndDataWrittenAndReadBackThroughObjectAndRow()
        {
            var udef = MakeRespondents("windows-1251", ";");
            var rows = new[] { "ООО Ромашка|12345678", "Завод|87654321" }.Select(s =>
                {
                    var row = new UdefRow(udef.Columns);
                    row[udef.GetDataColumnByKspCodeOrNull("Entity/ShortName")] = s.Split('|')[0];
                    row[udef.GetDataColumnByKspCodeOrNull("Entity/Okpo/Main")] = s.Split('|')[1];
                    return row;
                }).ToArray();
            string descPath = Path.Combine(_dir, "resp.xml"), dataPath = Path.Combine(_dir, "resp.csv");
            using (var stream = new FileStream(descPath, FileMode.Create))
                UdefObject.WriteDescription(udef, stream);
            using (var stream = new FileStream(dataPath, FileMode.Create))
                UdefRow.WriteData(udef, stream, rows);

            // Rows are written in the description's encoding and delimiter and separated by
            // Environment.NewLine, with no line break after the last row.
            Assert.Equal("ООО Ромашка;12345678" + Environment.NewLine + "Завод;87654321",
                         File.ReadAllText(dataPath, Encoding.GetEncoding(1251)));

            UdefObject read;
            using (var stream = File.OpenRead(descPath))
                read = UdefObject.ReadDescription(stream);
            // The data is read lazily through the stream factory, so ToArray forces the read
            // before the rows are indexed.
            var readRows = UdefRow.GetDataEnumerable(read, () => File.OpenRead(dataPath)).ToArray();

            Assert.Equal(new[] { "Entity/ShortName", "Entity/Okpo/Main" }, read.Columns.Select(c => c.KspCode));
            Assert.Equal(new[] { 1, 2 }, read.Columns.Select(c => c.Number));
            Assert.Equal("resp.csv", read.FileName);
            Assert.Equal("2026", read.PeriodYear);
            Assert.Equal("0609501", read.OKUD);
            // No DataVersion was set, so none comes back.
            Assert.Null(read.DataVersion);
            Assert.Equal(2, read.RowsCount);
            var okpo = read.GetDataColumnByKspCodeOrNull("Entity/Okpo/Main");
            Assert.Equal(new[] { "12345678", "87654321" }, readRows.Select(r => r[okpo]));
            Assert.Equal("ООО Ромашка", readRows[0].TryGetValue(read.Columns.First()));
        }

        [Fact]
        public void SerializerCopiesFilesWithDefaultDelimiter()
        {
            var udef = MakeRespondents(null, null);
            udef.DataVersion = new DateTime(2025, 5, 6);
            string descPath = Path.Combine(_dir, "resp.xml"), dataPath = Path.Combine(_dir, "rows.csv");
            // The data uses '#', the delimiter used when none is given, and its second line has a
            // third field.
            File.WriteAllText(dataPath, "Первая#1\nВторая#2#лишнее");
            var serializer = new UdefSerializer();
            using (var stream = new FileStream(descPath, FileMode.Create))
                serializer.WriteDescription(udef, stream);

            // The copies are written beside the inputs, with -new added to each file name. Only
            // the description's two columns are copied, so the extra field is dropped.
            serializer.TestSerializeAndDeserialize(descPath, dataPath);

            Assert.Equal("Первая#1" + Environment.NewLine + "Вторая#2", File.ReadAllText(Path.Combine(_dir, "rows-new.csv")));
            UdefObject copy;
            using (var stream = File.OpenRead(Path.Combine(_dir, "resp-new.xml")))
                copy = serializer.ReadDescription(stream);
            // DataVersion and the custom parameters survive the serializer's copy of the
            // description.
            Assert.Equal(new DateTime(2025, 5, 6), copy.DataVersion);
            Assert.Equal("45", copy.CustomParameters);
        }

        [Fact]
        public void LineWithTooFewFieldsFailsTheRead()
        {
            var udef = MakeRespondents(null, "|");
            string dataPath = Path.Combine(_dir, "bad.csv");
            File.WriteAllText(dataPath, "Один|1\nДва");

            // The second line has one field for two columns, so reading it fails. ToArray is
            // needed because the read is lazy.
            Assert.Throws<IndexOutOfRangeException>(() => UdefRow.GetDataEnumerable(udef, () => File.OpenRead(dataPath)).ToArray());
            // This call is not enumerated, so the null stream is caught when GetDataEnumerable
            // itself is called.
            Assert.Throws<ArgumentNullException>(() => UdefRow.GetDataEnumerable(udef, () => null));
        }
    }
}
