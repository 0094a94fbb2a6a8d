/*
 * Holds the model shared by the image readers and the PDF writer, plus the code that opens image
 * files and the byte helpers they use. PdfImageReader opens a file, looks at its first four bytes
 * and passes the stream to the PNG, JPEG or TIFF reader. It keeps that stream until it is
 * disposed, because every PdfImageData.WriteData callback reads from it later. ImageIo supplies
 * exact-length reads, ranged copies with optional bit reversal, and big-endian integer parsing.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Welletec.Pilot.Common.Pdf
{
    internal sealed class PdfImageData
    {
        public int PixelWidth;
        public int PixelHeight;
        public int BitsPerComponent = 8;
        public string ColorSpace = "/DeviceRGB";
        /// <summary>
        /// Filter, DecodeParms and Decode are added to the image dictionary only when they are
        /// non-null. DecodeParms holds only the contents, without the &lt;&lt; &gt;&gt; delimiters.
        /// </summary>
        public string Filter;
        public string DecodeParms;
        public string Decode;
        /// <summary>
        /// WriteData is called once with the PDF output and must write the image data in the form
        /// that Filter describes.
        /// </summary>
        public Action<Stream> WriteData;
    }

    internal sealed class PdfPage
    {
        public int PixelWidth;
        /// <summary>
        /// WritePage divides each part's PixelHeight by this value, so the parts fill the page only
        /// when their heights add up to it.
        /// </summary>
        public int PixelHeight;
        public double DpiX = 96;
        public double DpiY = 96;
        public IList<PdfImageData> Parts = new List<PdfImageData>();
    }

    internal sealed class PdfImageReader : IDisposable
    {
        /// <summary>
        /// This stream is owned by the reader and closed in Dispose.
        /// </summary>
        private readonly Stream _stream;

        private PdfImageReader(Stream stream, IList<PdfPage> pages)
        {
            _stream = stream;
            Pages = pages;
        }

        public IList<PdfPage> Pages { get; private set; }

        public static PdfImageReader Open(string fileName)
        {
            var stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read, 64 * 1024);
            // If parsing fails, no reader takes ownership of the stream, so it is disposed here
            // before the exception is rethrown.
            try
            {
                return new PdfImageReader(stream, ReadPages(stream, fileName));
            }
            catch (Exception)
            {
                stream.Dispose();
                throw;
            }
        }

        public void Dispose()
        {
            _stream.Dispose();
        }

        private static IList<PdfPage> ReadPages(Stream stream, string fileName)
        {
            var signature = new byte[4];
            if (!ImageIo.TryReadExactly(stream, signature, 0, signature.Length))
                throw new NotSupportedException(string.Format("Файл '{0}' слишком короткий для изображения", fileName));

            // The first four bytes are matched against the PNG signature, then the JPEG start
            // marker FF D8, then the two TIFF byte-order headers "II*\0" and "MM\0*".
            if (signature[0] == 0x89 && signature[1] == 0x50 && signature[2] == 0x4E && signature[3] == 0x47)
                return PngImageReader.Read(stream, fileName);
            if (signature[0] == 0xFF && signature[1] == 0xD8)
                return JpegImageReader.Read(stream, fileName);

            var littleEndian = signature[0] == 0x49 && signature[1] == 0x49;
            var bigEndian = signature[0] == 0x4D && signature[1] == 0x4D;
            if ((littleEndian && signature[2] == 0x2A && signature[3] == 0x00) ||
                (bigEndian && signature[2] == 0x00 && signature[3] == 0x2A))
            {
                return TiffImageReader.Read(stream, fileName, littleEndian);
            }

            throw new NotSupportedException(string.Format("Файл '{0}' не является png, jpeg или tiff", fileName));
        }
    }

    internal static class ImageIo
    {
        /// <summary>
        /// Maps each byte to the byte with its bit order reversed, for example 0x01 → 0x80 and 0x0B
        /// → 0xD0.
        /// </summary>
        public static readonly byte[] ReversedBits = CreateReversedBits();

        public static bool TryReadExactly(Stream stream, byte[] buffer, int offset, int count)
        {
            // Stream.Read may return fewer bytes than requested, so the loop keeps reading. A
            // return of 0 means the stream ended first, and the method reports false.
            while (count > 0)
            {
                var read = stream.Read(buffer, offset, count);
                if (read <= 0)
                    return false;

                offset += read;
                count -= read;
            }

            return true;
        }

        public static void ReadExactly(Stream stream, byte[] buffer, int offset, int count)
        {
            if (!TryReadExactly(stream, buffer, offset, count))
                throw new EndOfStreamException("Файл изображения оборван");
        }

        public static byte[] ReadBytes(Stream stream, long offset, int count)
        {
            stream.Position = offset;
            var buffer = new byte[count];
            ReadExactly(stream, buffer, 0, count);
            return buffer;
        }

        /// <summary>
        /// The copy runs in 64 KiB chunks. A count of 0 writes nothing, and a source shorter than
        /// offset + count throws EndOfStreamException.
        /// </summary>
        public static void CopyRange(Stream source, long offset, long count, Stream target, bool reverseBits)
        {
            source.Position = offset;
            var buffer = new byte[65536];
            while (count > 0)
            {
                // The cast is safe because the value never exceeds the buffer length.
                var length = (int)Math.Min(buffer.Length, count);
                ReadExactly(source, buffer, 0, length);
                if (reverseBits)
                {
                    for (var i = 0; i < length; i++)
                        buffer[i] = ReversedBits[buffer[i]];
                }

                target.Write(buffer, 0, length);
                count -= length;
            }
        }

        public static uint ReadUInt32BigEndian(byte[] buffer, int offset)
        {
            return ((uint)buffer[offset] << 24) |
                ((uint)buffer[offset + 1] << 16) |
                ((uint)buffer[offset + 2] << 8) |
                buffer[offset + 3];
        }

        public static int ReadUInt16BigEndian(byte[] buffer, int offset)
        {
            return (buffer[offset] << 8) | buffer[offset + 1];
        }

        private static byte[] CreateReversedBits()
        {
            var result = new byte[256];
            for (var value = 0; value < 256; value++)
            {
                var reversed = 0;
                for (var i = 0; i < 8; i++)
                {
                    if ((value & (1 << i)) != 0)
                        reversed |= 1 << (7 - i);
                }

                result[value] = (byte)reversed;
            }

            return result;
        }
    }
}
