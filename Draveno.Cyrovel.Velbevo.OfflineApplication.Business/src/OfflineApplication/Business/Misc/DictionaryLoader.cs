/*
 * Compresses and decompresses byte arrays entirely in memory in three formats: Aced, GZip, and Zip
 * holding one entry. Each Pack method pairs with the matching Unpack, and MustBeLoaded answers
 * true for any id.
 */
using System;
using System.IO;
using Aced.Compression;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.GZip;
using ICSharpCode.SharpZipLib.Zip;
using Draveno.Cyrovel.Velbevo.Reports;

namespace OfflineApplication.Business.Misc
{
    public class DictionaryLoader : IDictionaryLoader
    {

        public byte[] Unpack(byte[] compressedData)
        {
            return AcedInflator.Instance.Decompress(compressedData, 0, 0, 0);
        }

        public byte[] Pack(byte[] sourceData)
        {
            return AcedDeflator.Instance.Compress(sourceData, 0, sourceData.Length, AcedCompressionLevel.Normal, 0, 0);
        }

        public byte[] UnpackGZip(byte[] compressedData)
        {
            using (MemoryStream ms = new MemoryStream(compressedData))
            using (GZipInputStream gzipStream = new GZipInputStream(ms))
            using (MemoryStream output = new MemoryStream())
            {
                // Reads 16 KB at a time until Read returns 0, so input of any size is copied
                // whole.
                byte[] buffer = new byte[16384];
                int st = -1;
                st = gzipStream.Read(buffer, 0, buffer.Length);
                while (st > 0)
                {
                    output.Write(buffer, 0, st);
                    st = gzipStream.Read(buffer, 0, buffer.Length);
                }
                gzipStream.Close();
                buffer = null;
                return output.ToArray();
            }
        }

        public byte[] PackGZip(byte[] sourceData)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (GZipOutputStream gzipStream = new GZipOutputStream(ms))
                {
                    gzipStream.Write(sourceData, 0, sourceData.Length);
                    gzipStream.Finish();
                    gzipStream.Close();
                }
                // MemoryStream.ToArray still works on a closed stream, so the bytes can be read
                // after the GZip stream has been finished and closed.
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Only the first entry is read; any exception returns the given array itself, so data that
        /// fails to unpack passes through unchanged.
        /// </summary>
        public byte[] UnpackZip(byte[] compressedData)
        {
            using (MemoryStream ms = new MemoryStream(compressedData))
            using (ZipInputStream zipStream = new ZipInputStream(ms))
            {
                try
                {
                    zipStream.GetNextEntry();
                    var buffer = new byte[16384];
                    using (var output = new MemoryStream())
                    {
                        StreamUtils.Copy(zipStream, output, buffer);
                        return output.ToArray();
                    }
                }
                catch(Exception)
                {
                    return compressedData;
                }
            }
        }

        /// <summary>
        /// Returns true whatever id is given.
        /// </summary>
        public bool MustBeLoaded(string id)
        {
            return true;
        }

        public byte[] PackZip(byte[] sourceData)
        {
            using (MemoryStream ms = new MemoryStream())
            using (ZipOutputStream zipStream = new ZipOutputStream(ms))
            {
                // A new random entry name is used on each call, so packing the same data twice can
                // give different bytes; UnpackZip reads the first entry whatever its name.
                var zipFile = new ZipEntry(Path.GetRandomFileName());
                zipStream.PutNextEntry(zipFile);
                zipStream.Write(sourceData, 0, sourceData.Length);
                zipStream.Finish();
                zipStream.Close();
                return ms.ToArray();
            }
        }
    }
}
