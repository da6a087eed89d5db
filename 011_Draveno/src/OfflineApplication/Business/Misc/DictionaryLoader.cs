/*
 * Compresses and decompresses dictionary data as whole byte arrays held in memory. It offers three
 * pack/unpack pairs: the Aced compressor, a GZip stream, and a single-entry ZIP archive. The class
 * keeps no state, so each call stands alone.
 */
using System;
using System.IO;
using System.IO.Compression;
using Draveno.Cyrovel.Velbevo.Reports;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.GZip;
using ICSharpCode.SharpZipLib.Zip;
using Aced.Compression;

namespace OfflineApplication.Business.Misc
{
    /// <summary>
    /// Распаковка данных из справочников.
    /// </summary>
    public class DictionaryLoader : IDictionaryLoader
    {
        public byte[] Unpack(byte[] compressedData)
        {
            return AcedInflator.Instance.Decompress(compressedData, 0, 0, 0);
        }

        public byte[] Pack(byte[] sourceData)
        {
            // Compresses the whole array at the Normal level.
            return AcedDeflator.Instance.Compress(sourceData, 0, sourceData.Length,
                    AcedCompressionLevel.Normal, 0, 0);
        }

        public byte[] UnpackGZip(byte[] compressedData)
        {
            using (MemoryStream memoryStream = new MemoryStream(compressedData))
            {
                using (GZipInputStream s = new GZipInputStream(memoryStream))
                {
                    using (MemoryStream pStream = new MemoryStream())
                    {
                        // Reads in 16 KB chunks until Read returns 0 at the end of the stream.
                        byte[] buffer = new byte[16384];
                        int size = -1;
                        size = s.Read(buffer, 0, buffer.Length);
                        while (size > 0)
                        {
                            pStream.Write(buffer, 0, size);
                            size = s.Read(buffer, 0, buffer.Length);

                        } // end while
                        s.Close();
                        buffer = null;
                        return (pStream.ToArray());
                    } // end using
                } // end using

            } // end using
        }

        public byte[] PackGZip(byte[] sourceData)
        {
            using (MemoryStream pStream = new MemoryStream())
            {
                using (GZipOutputStream gostream = new GZipOutputStream(pStream))
                {
                    gostream.Write(sourceData, 0, sourceData.Length);
                    // Finish writes the GZip trailer; the ToArray below still works even if
                    // closing the GZip stream closes pStream, because MemoryStream allows ToArray
                    // after close.
                    gostream.Finish();
                    gostream.Close();
                } // end using

                return (pStream.ToArray());
            } // end using
        }

        public byte[] UnpackZip(byte[] compressedData)
        {
            using (var inputStream = new MemoryStream(compressedData))
            {
                using (var zipIn = new ZipInputStream(inputStream))
                {
                    try
                    {
                        // Only the first entry is positioned and copied; any further entries are
                        // ignored.
                        zipIn.GetNextEntry();
                        byte[] buffer = new byte[16384];

                        using (MemoryStream pStream = new MemoryStream())
                        {
                            StreamUtils.Copy(zipIn, pStream, buffer);
                            return pStream.ToArray();
                        }
                    }
                    catch (Exception)
                    {
                        // On any failure, for example input that is not a ZIP archive, the input
                        // bytes are returned unchanged.
                        return compressedData;
                    }
                }
            }
        }

        public bool MustBeLoaded(string id)
        {
            // Returns true for every id.
            return true;
        }

        public byte[] PackZip(byte[] sourceData)
        {
            using (MemoryStream pStream = new MemoryStream())
            {
                using (ZipOutputStream zostream = new ZipOutputStream(pStream))
                {
                    // UnpackZip never reads this name back; it takes the first entry whatever it
                    // is called.
                    ZipEntry ze = new ZipEntry(Path.GetRandomFileName());
                    zostream.PutNextEntry(ze);
                    zostream.Write(sourceData, 0, sourceData.Length);
                    // Finish writes the archive's central directory before the bytes are taken.
                    zostream.Finish();
                    zostream.Close();
                } // end using

                return (pStream.ToArray());
            } // end using
        }
    }
}
