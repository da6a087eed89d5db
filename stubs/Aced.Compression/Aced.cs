// Stand-in for the Aced.Compression library: only the two calls of DictionaryLoader
// (AcedDeflator.Compress, AcedInflator.Decompress), doing the work with System.IO.Compression's Deflate.
using System;
using System.IO;
using System.IO.Compression;

namespace Aced.Compression
{
    /// <summary>
    /// Степень сжатия.
    /// </summary>
    public enum AcedCompressionLevel
    {
        Store,
        Fastest,
        Fast,
        Normal,
        Maximum
    }

    /// <summary>
    /// Упаковщик: сжимает часть массива, оставляя в результате пустые места до и после данных.
    /// </summary>
    public class AcedDeflator
    {
        public static readonly AcedDeflator Instance = new AcedDeflator();

        public byte[] Compress(byte[] sourceBytes, int sourceIndex, int sourceLength, AcedCompressionLevel compressionLevel, int beforeGap, int afterGap)
        {
            using (var ms = new MemoryStream())
            {
                ms.Write(new byte[beforeGap], 0, beforeGap);
                var level = compressionLevel == AcedCompressionLevel.Store ? CompressionLevel.NoCompression
                    : compressionLevel == AcedCompressionLevel.Maximum || compressionLevel == AcedCompressionLevel.Normal ? CompressionLevel.Optimal
                    : CompressionLevel.Fastest;
                using (var deflate = new DeflateStream(ms, level, true))
                {
                    deflate.Write(sourceBytes, sourceIndex, sourceLength);
                }
                ms.Write(new byte[afterGap], 0, afterGap);
                return ms.ToArray();
            }
        }
    }

    /// <summary>
    /// Распаковщик данных, сжатых <see cref="AcedDeflator"/>.
    /// </summary>
    public class AcedInflator
    {
        public static readonly AcedInflator Instance = new AcedInflator();

        public byte[] Decompress(byte[] sourceBytes, int sourceIndex, int beforeGap, int afterGap)
        {
            using (var input = new MemoryStream(sourceBytes, sourceIndex, sourceBytes.Length - sourceIndex))
            using (var deflate = new DeflateStream(input, CompressionMode.Decompress))
            using (var output = new MemoryStream())
            {
                output.Write(new byte[beforeGap], 0, beforeGap);
                deflate.CopyTo(output);
                output.Write(new byte[afterGap], 0, afterGap);
                return output.ToArray();
            }
        }
    }
}
