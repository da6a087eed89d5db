/*
 * Converts universal-exchange data between streams and a UdefObject. The data is stored in two
 * parts. The first is an XML description, handled by XmlSerializer through the datainfo types:
 * metadata, period, encoding, delimiter and column definitions. The second is a delimited text
 * part with one line per row. Reading must run in order: ReadDescription builds the object and its
 * columns, then ReadData parses lines using that object's encoding, delimiter and columns. Writing
 * mirrors this, and TestSerializeAndDeserialize chains all four calls to copy a file pair into
 * "-new" files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Xml.Serialization;
using UniversalDataExchangeFormat.Format;

namespace UniversalDataExchangeFormat.Serialization
{
    /// <summary>
    /// Осуществляет сериализацию и десериализацию данных универсального формата обмена между потоками и объектом <see cref="UdefObject"/> 
    /// </summary>
    public class UdefSerializer
    {
        /// <summary>
        /// Both WriteData and ReadData fall back to this when the object's delimiter is null or
        /// empty, so the two sides agree; for example, fields a, b, c are written as "a#b#c".
        /// </summary>
        private const string DefaultColumnDataDelimeter = "#";

        #region write general

        /// <summary>
        /// Записывает описательную часть универсального формата обмена в файл
        /// </summary>
        /// <param name="src">The SRC.</param>
        /// <param name="dest">The dest.</param>
        public void WriteDescription(UdefObject src, Stream dest)
        {
            var udefDesc = new datainfo();

            udefDesc.formatversion = src.FormatVersion;
            // A missing DataVersion is written as DateTime.MinValue with versionSpecified false,
            // so XmlSerializer leaves the version out. ReadDescription turns that back into null.
            udefDesc.version = src.DataVersion.HasValue ? src.DataVersion.Value : DateTime.MinValue;
            udefDesc.versionSpecified = src.DataVersion.HasValue;

            datainfoInfo udefInfo = udefDesc.info = new datainfoInfo();
            // <info>
            udefInfo.description = src.DataDescription;
            udefInfo.task = new datainfoInfoTask();
            udefInfo.task.code = src.StatWorkCode;
            udefInfo.task.OKUD = src.OKUD;
            udefInfo.period = new datainfoInfoPeriod();
            udefInfo.period.periodicity = src.PeriodNsiPeriodicity;
            udefInfo.period.year = src.PeriodYear;
            udefInfo.period.number = src.PeriodNsiCode;
            udefInfo.period.name = src.PeriodName;
            udefInfo.filename = src.FileName;
            udefInfo.crc = new datainfoInfoCrc();
            udefInfo.crc.algorithm = src.CrcAlgorithm;
            udefInfo.date = src.Date;
            udefInfo.encoding = src.Encoding;
            udefInfo.delimiter = src.Delimeter;
            udefInfo.customparameters = src.CustomParameters;
            // </info>

            // <data>
            List<datainfoDataColumn> columns = new List<datainfoDataColumn>();
            // Columns go into the XML in the order the object enumerates them.
            foreach (UdefColumn column in src.Columns)
            {
                datainfoDataColumn c = new datainfoDataColumn();
                c.n = column.Number;
                c.type = column.Type;
                c.uid = column.Uid;
                c.name = column.Name;
                c.code = column.KspCode;
                c.okei = column.OkeiCode;
                c.okeiname = column.OkeiName;
                c.cumulative = column.IsCummulative;
                columns.Add(c);
            }
            udefDesc.data = new datainfoData();
            udefDesc.data.column = columns.ToArray();
            // </data>

            // serialize
            XmlSerializer serializer = new XmlSerializer(typeof(datainfo));
            // Serialize writes straight into dest and does not close it, so the caller still owns
            // the stream.
            serializer.Serialize(dest, udefDesc); 
        }

        /// <summary>
        /// Записывает информацию о данных (строки, поля) универсального формата обмена в файл
        /// </summary>
        /// <param name="src">The SRC.</param>
        /// <param name="dest">The dest.</param>
        public void WriteData(UdefObject src, Stream dest)
        {
            // The encoding comes from the object itself, so ReadData must see the same object
            // settings to decode the text correctly.
            var encoding = src.GetEncoding();

            int rowsCount = src.RowsCount;
            int currentRow = 0;
            string delim = string.IsNullOrEmpty(src.Delimeter) ? DefaultColumnDataDelimeter : src.Delimeter;

            // Disposing the StreamWriter flushes the text and also closes dest, so dest cannot be
            // used after this method.
            using (var sw = new StreamWriter(dest, encoding))
            {
                foreach (UdefRow row in src.Rows)
                {
                    var str = new StringBuilder();
                    // Fields are written in the row's enumeration order. ReadData instead places
                    // values by column Number, so a round trip only keeps values in their columns
                    // when these two orders match.
                    foreach (var field in row)
                    {
                        UdefColumn col = field.Key;
                        object value = field.Value;
                        str.Append(col.FormatData(value));
                        str.Append(delim);
                    }
                    // Drops the trailing delimiter. This assumes the row has at least one field;
                    // an empty row makes the start index negative and Remove throws.
                    str.Remove(str.Length - delim.Length, delim.Length);
                    // Line breaks go only between rows. For example, with RowsCount 3, rows 1 and
                    // 2 end with a newline and row 3 does not. This relies on RowsCount equalling
                    // the number of rows enumerated.
                    sw.Write(str + (++currentRow < rowsCount ? Environment.NewLine : ""));
                }
            }
        }
        #endregion

        #region read general

        /// <summary>
        /// Считывает описательную часть универсального формата обмена из файла
        /// </summary>
        /// <param name="src">The SRC.</param>
        /// <exception cref="System.ArgumentNullException">src - источник данных не указан</exception>
        /// <exception cref="System.Runtime.Serialization.SerializationException">Не удалось десериализиовать объект универсального формата обмена данными</exception>
        public UdefObject ReadDescription(Stream src)
        {
            if (src is null)
                throw new ArgumentNullException("src");

            var serializer = new XmlSerializer(typeof(datainfo));
            // The "as" cast turns a root of another type into null, which is reported below.
            // Malformed XML makes Deserialize throw InvalidOperationException instead.
            var dataInfo = serializer.Deserialize(src) as datainfo;

            if (dataInfo is null)
                throw new SerializationException("Не удалось десериализиовать объект универсального формата обмена данными");

            var udef = new UdefObject();

            udef.FormatVersion = dataInfo.formatversion;
            // This reverses the Specified handling in WriteDescription, so an absent version
            // element becomes null.
            udef.DataVersion = dataInfo.versionSpecified ? dataInfo.version : (DateTime?)null;


            // The info element is required. Its task, period and crc children are optional, and
            // when one is missing the matching properties keep the defaults of a new UdefObject.
            var source = dataInfo.info;

            // создание описательной части
           
            if (source is null)
                throw new SerializationException("Не найден элемент data-info.info");

          
            udef.DataDescription = source.description;

            if (!(source.task is null))
            {
                udef.StatWorkCode = source.task.code;
                udef.OKUD = source.task.OKUD;
            }

            if (!(source.period is null))
            {
                udef.PeriodNsiPeriodicity = source.period.periodicity;
                udef.PeriodYear = source.period.year;
                udef.PeriodNsiCode = source.period.number;
                udef.PeriodName = source.period.name;
            }

            udef.FileName = source.filename;
            

            if (!(source.crc is null))
            {
                udef.CrcAlgorithm = source.crc.algorithm;
            }

            udef.Date = source.date;
            udef.Encoding = source.encoding;
            udef.Delimeter = source.delimiter;
            udef.CustomParameters = source.customparameters;

            // создание столбцов данны
            if (dataInfo.data is null)
                throw new SerializationException("Не найден элемент data-info.data");

            foreach (datainfoDataColumn col in dataInfo.data.column)
            {
                UdefColumn column = new UdefColumn(col.n, col.code);
                // DataType is always String on read, whatever col.type holds, so ReadData stores
                // the raw text of each field.
                column.DataType = UdefDataType.String;
                column.Type = col.type;
                column.Uid = col.uid;
                column.Name = col.name;
                column.OkeiCode = col.okei;
                column.OkeiName = col.okeiname;
                column.IsCummulative = col.cumulative;
                udef.AddColumn(column);
            }

            return udef;
        }

        /// <summary>
        /// Считывает информацию о данных (строки, поля) универсального формата обмена из файла
        /// </summary>
        /// <param name="src">The SRC.</param>
        /// <param name="dest">The dest.</param>
        /// <exception cref="System.ArgumentNullException">dest; src</exception>
        public void ReadData(Stream src, UdefObject dest)
        {
            if (src is null)
                throw new ArgumentNullException("src");

            if (dest is null)
                throw new ArgumentNullException("dest");

            // The encoding and delimiter are resolved exactly as in WriteData; both come from the
            // description that ReadDescription must have loaded first.
            var encoding = dest.GetEncoding();
            string delim = string.IsNullOrEmpty(dest.Delimeter) ? DefaultColumnDataDelimeter : dest.Delimeter;
            var delims = new string[] { delim };
            var columns = dest.Columns;

            // Disposing the reader also closes src.
            using (var sr = new StreamReader(src, encoding))
            {
                // ReadLine accepts \n, \r\n or \r and still returns a final line that has no
                // newline, which matches the way WriteData omits one after the last row.
                string line = sr.ReadLine();
                while (!(line is null))
                {
                    // StringSplitOptions.None keeps empty fields so positions still line up; for
                    // example, "a##c" gives ["a", "", "c"].
                    var columnData = line.Split(delims, StringSplitOptions.None);
                    UdefRow dataRow = new UdefRow(columns);

                    foreach (var column in columns)
                    {
                        // Column numbers start at 1, so column 3 reads columnData[2]. Extra fields
                        // are ignored, but a line with fewer fields than the highest Number throws
                        // IndexOutOfRangeException.
                        dataRow[column] = columnData[column.Number - 1]; 
                    }

                    dest.AddRow(dataRow);
                    line = sr.ReadLine();
                }
            }
        }
        #endregion

        /// <summary>
        /// Round-trips a description file and a data file. It reads both into one object and writes
        /// them back next to the originals with "-new" added to the file name stems.
        /// </summary>
        public void TestSerializeAndDeserialize(string descFilePath, string dataFilePath)
        {
            UdefObject src;
            // The class keeps no instance state, so using a new serializer behaves the same as
            // calling methods on this one.
            UdefSerializer serializer = new UdefSerializer();
            using (var fileStream = new FileStream(descFilePath, FileMode.Open))
            {
                src = serializer.ReadDescription(fileStream);
            }

            using (var fileStream = new FileStream(dataFilePath, FileMode.Open))
            {
                serializer.ReadData(fileStream, src);
            }

            // Adds "-new" after the file name stem; for example, D:\in\desc.xml becomes
            // D:\in\desc-new.xml. Replace applies to every occurrence of the stem anywhere in the
            // full path, not just the file name.
            descFilePath = descFilePath.Replace(Path.GetFileNameWithoutExtension(descFilePath), Path.GetFileNameWithoutExtension(descFilePath) + "-new");
            dataFilePath = dataFilePath.Replace(Path.GetFileNameWithoutExtension(dataFilePath), Path.GetFileNameWithoutExtension(dataFilePath) + "-new");
            // FileMode.Create overwrites any existing "-new" file. The description is written
            // before the data, in the same order the files are read.
            using (var fileStream = new FileStream(descFilePath, FileMode.Create))
            {
                serializer.WriteDescription(src, fileStream);
            }
            using (var fileStream = new FileStream(dataFilePath, FileMode.Create))
            {
                serializer.WriteData(src, fileStream);
            }
        }
    }
}
