/*
 * Reads and writes a container file made of length-prefixed byte blocks, and wraps zlib
 * compression with a four-byte length header. GetImportFileParts and MergeExportFileParts are a
 * pair: each block is stored as a four-byte length in the machine's byte order followed by its
 * bytes, in list order. ZlibCompressed and ZlibUncompress are a second pair: compression prepends
 * the uncompressed length as four big-endian bytes, and decompression skips those four bytes
 * before inflating the rest.
 */
using Ionic.Zlib;
using Ixmebex.KnxPanel.Properties;
using System;
using System.Collections.Generic;
using System.IO;

namespace Ixmebex.KnxPanel.Model
{
    public class FkpFile
    {
        /// <summary>
        /// Iterator: the file is opened on the first MoveNext and stays open until enumeration ends
        /// or the enumerator is disposed. Example on a little-endian machine: bytes 03 00 00 00 61
        /// 62 63 yield one three-byte part and then stop.
        /// </summary>
        public static IEnumerable<byte[]> GetImportFileParts(string path)
        {
            long currentPosition = 0;
            using (FileStream inputFile = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                while (currentPosition < inputFile.Length)
                {
                    inputFile.Position = currentPosition;
                    byte[] lengthBytes = new byte[4];
                    inputFile.Read(lengthBytes, 0, 4);
                    // If fewer than four bytes remain, the unread bytes stay zero, but
                    // currentPosition then passes the end, so the remaining length goes negative
                    // and the check below throws.
                    int partLength = BitConverter.ToInt32(lengthBytes, 0);
                    currentPosition += 4;
                    // A truncated file or a bad length is refused rather than read as zeros.
                    if (partLength < 0 || partLength > inputFile.Length - currentPosition)
                        throw new Exception(Resources.ErrorMessage_InvalidFormat);
                    inputFile.Position = currentPosition;
                    byte[] importFilePart = new byte[partLength];
                    inputFile.Read(importFilePart, 0, partLength);
                    currentPosition += partLength;

                    yield return importFilePart;
                }
            }
        }

        /// <summary>
        /// FileMode.Create truncates any existing file; an empty list produces an empty file. The
        /// length prefix uses BitConverter's machine byte order, so GetImportFileParts reads it
        /// back correctly on a machine with the same byte order.
        /// </summary>
        public static void MergeExportFileParts(List<byte[]> exportParts, string path)
        {
            using (FileStream exportFile = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                exportFile.Position = 0;
                for (int i = 0; i < exportParts.Count; i++)
                {
                    exportFile.Write(BitConverter.GetBytes(exportParts[i].Length), 0, 4);
                    exportFile.Write(exportParts[i], 0, exportParts[i].Length);
                }
            }
        }

        /// <summary>
        /// Expects the layout written by ZlibCompressed: a four-byte header and then a zlib stream.
        /// Decompression starts at offset 4, and the stream is inflated to its end into a new
        /// array.
        /// </summary>
        public static byte[] ZlibUncompress(byte[] compressedBytes)
        {
            using (MemoryStream compressed = new MemoryStream(compressedBytes))
            {
                compressed.Position = 0;
                byte[] lengthBytes = new byte[4];
                compressed.Read(lengthBytes, 0, 4);
                compressed.Position = 4;
                using (MemoryStream uncompressed = new MemoryStream())
                {
                    using (ZlibStream zstream = new ZlibStream(compressed, CompressionMode.Decompress))
                    {
                        zstream.CopyTo(uncompressed);
                        return uncompressed.ToArray();
                    }
                }
            }
        }

        /// <summary>
        /// The ZlibStream wraps the input stream in compress mode, so reading from it produces
        /// compressed bytes. The result is a four-byte header holding the uncompressed length,
        /// followed by the zlib data. Example: a 300-byte input gets the header 00 00 01 2C.
        /// </summary>
        public static byte[] ZlibCompressed(byte[] uncompressedBytes)
        {
            using (ZlibStream zstream = new ZlibStream(new MemoryStream(uncompressedBytes), CompressionMode.Compress, CompressionLevel.Default))
            {
                using (MemoryStream result = new MemoryStream())
                {
                    using (MemoryStream outStream = new MemoryStream())
                    {
                        zstream.CopyTo(outStream);
                        byte[] compressed = outStream.ToArray();
                        byte[] length = BitConverter.GetBytes(Convert.ToUInt32(uncompressedBytes.Length));
                        // BitConverter uses the machine's byte order, so on little-endian machines
                        // the bytes are reversed and the header is always big-endian.
                        if (BitConverter.IsLittleEndian)
                        {
                            Array.Reverse(length);
                        }

                        result.Write(length, 0, 4);
                        result.Write(compressed, 0, compressed.Length);

                        return result.ToArray();
                    }
                }
            }
        }
    }
}
