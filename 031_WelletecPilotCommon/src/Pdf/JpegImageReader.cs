/*
 * Finds the frame header of a JPEG file and turns the file into one PDF page that embeds the JPEG
 * bytes as they are. Read walks the marker segments after the start marker until it reaches a
 * start-of-frame segment. On the way it takes pixel density from a JFIF APP0 segment or an Exif
 * APP1 segment, and when both appear the later one wins. It then rejects anything that is not
 * 8-bit, baseline, grey or RGB. The returned image part keeps a reference to the stream, so the
 * stream must stay open until the PDF writer calls WriteData.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Welletec.Pilot.Common.Pdf
{
    internal static class JpegImageReader
    {
        public static IList<PdfPage> Read(Stream stream, string fileName)
        {
            // 0xFFD8: SOI уже проверен, ищем маркер 0xFFC0..0xFFCF, кроме 0xFFC4, 0xFFC8 и 0xFFCC.
            stream.Position = 2;
            var length = new byte[2];
            int width = 0, height = 0, components = 0, bits = 0;
            var baseline = false;
            var found = false;
            double dpiX = 0, dpiY = 0;
            // The loop ends when a frame header is found, at end of stream, or at EOI (D9) or SOS
            // (DA). Entropy-coded data follows SOS and has no length field, so scanning cannot
            // continue past it, and a file that reaches SOS first fails below.
            while (!found)
            {
                var prefix = stream.ReadByte();
                if (prefix < 0)
                    break;

                if (prefix != 0xFF)
                    throw new NotSupportedException(string.Format("Структура jpeg '{0}' повреждена", fileName));

                int marker;
                // Any number of 0xFF fill bytes may come before the marker code.
                do
                {
                    marker = stream.ReadByte();
                } while (marker == 0xFF);

                if (marker < 0 || marker == 0xD9 || marker == 0xDA)
                    break;

                // TEM and RST0–RST7/SOI are standalone markers with no length field, so there is
                // nothing to skip.
                if (marker == 0x01 || (marker >= 0xD0 && marker <= 0xD8))
                    continue;

                ImageIo.ReadExactly(stream, length, 0, 2);
                var segmentLength = ImageIo.ReadUInt16BigEndian(length, 0);
                // The segment length counts its own two bytes, so anything below 2 cannot be
                // valid.
                if (segmentLength < 2)
                    throw new NotSupportedException(string.Format("Структура jpeg '{0}' повреждена", fileName));

                // The end of the segment is computed before any payload is read, so the seek below
                // works however many bytes a handler consumed. For example, length 16 read with
                // the position at 100 gives next = 114.
                var next = stream.Position + segmentLength - 2;
                if (IsStartOfFrame(marker))
                {
                    var header = new byte[6];
                    ImageIo.ReadExactly(stream, header, 0, header.Length);
                    bits = header[0];
                    height = ImageIo.ReadUInt16BigEndian(header, 1);
                    width = ImageIo.ReadUInt16BigEndian(header, 3);
                    components = header[5];
                    // Only SOF0 (baseline) and SOF1 (extended sequential) count as baseline;
                    // progressive and lossless frames fail the check after the loop.
                    baseline = marker == 0xC0 || marker == 0xC1;
                    found = true;
                }
                else if (marker == 0xE0 && segmentLength - 2 >= 12)
                {
                    // The 12-byte minimum covers the identifier, version, units and both densities
                    // that the handler reads up to offset 11.
                    ReadJfifResolution(stream, segmentLength - 2, ref dpiX, ref dpiY);
                }
                else if (marker == 0xE1 && segmentLength - 2 > 6 && segmentLength - 2 < 1024 * 1024)
                {
                    ReadExifResolution(stream, segmentLength - 2, ref dpiX, ref dpiY);
                }

                // Every segment ends with a seek to its computed end, including those that were
                // read and those that were ignored.
                stream.Position = next;
            }

            if (!found)
                throw new NotSupportedException(string.Format("В файле '{0}' не найден заголовок кадра jpeg", fileName));
            if (!baseline)
                throw new NotSupportedException(string.Format("'{0}': progressive jpeg нельзя вложить в pdf, фильтр DCTDecode работает только с baseline; пересохраните изображение как baseline jpeg или png", fileName));
            if (bits != 8)
                throw new NotSupportedException(string.Format("'{0}': jpeg с точностью {1} бит не поддерживается, нужен 8-битный", fileName, bits));
            // One component maps to /DeviceGray and three to /DeviceRGB; every other count is
            // rejected.
            if (components != 1 && components != 3)
                throw new NotSupportedException(string.Format("'{0}': jpeg с {1} компонентами (скорее всего cmyk) не поддерживается - в PDF/A-1b с sRGB OutputIntent можно использовать только серый и rgb", fileName, components));

            var page = new PdfPage
            {
                PixelWidth = width,
                PixelHeight = height,
                DpiX = dpiX > 0 ? dpiX : 96,
                DpiY = dpiY > 0 ? dpiY : 96
            };
            // The length is captured now because WriteData runs later and copies the whole file
            // from offset 0, markers included, as the /DCTDecode stream.
            var fileLength = stream.Length;
            page.Parts.Add(new PdfImageData
            {
                PixelWidth = width,
                PixelHeight = height,
                BitsPerComponent = 8,
                ColorSpace = components == 1 ? "/DeviceGray" : "/DeviceRGB",
                Filter = "/DCTDecode",
                WriteData = output => ImageIo.CopyRange(stream, 0, fileLength, output, false)
            });
            return new List<PdfPage> { page };
        }

        private static bool IsStartOfFrame(int marker)
        {
            // C4, C8 and CC fall inside the SOF range but are not frame headers, so they are
            // excluded.
            return marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC;
        }

        private static void ReadJfifResolution(Stream stream, int payloadLength, ref double dpiX, ref double dpiY)
        {
            var buffer = new byte[payloadLength];
            ImageIo.ReadExactly(stream, buffer, 0, payloadLength);
            // A segment whose identifier is not "JFIF" followed by a zero byte is ignored, and the
            // density values stay as they were.
            if (buffer[0] != 'J' || buffer[1] != 'F' || buffer[2] != 'I' || buffer[3] != 'F' || buffer[4] != 0)
                return;

            // Payload offsets 5–6 hold the version, offset 7 the units, and 8–11 the X and Y
            // densities in big-endian order.
            var units = buffer[7];
            var x = ImageIo.ReadUInt16BigEndian(buffer, 8);
            var y = ImageIo.ReadUInt16BigEndian(buffer, 10);
            if (x <= 0 || y <= 0)
                return;

            // Units 1 means dots per inch. Units 2 means dots per centimetre and is multiplied by
            // 2.54, so 118 gives 299.72 dpi. Units 0 leaves the values unchanged.
            if (units == 1)
            {
                dpiX = x;
                dpiY = y;
            }
            else if (units == 2)
            {
                dpiX = x * 2.54;
                dpiY = y * 2.54;
            }
        }

        /// <summary>
        /// The payload is "Exif", two zero bytes and then a TIFF header at offset 6. Every offset
        /// inside TIFF is relative to that header, which is why 6 is added to each one. Only the
        /// first IFD is scanned, and the resolution unit defaults to 2 (inches).
        /// </summary>
        private static void ReadExifResolution(Stream stream, int payloadLength, ref double dpiX, ref double dpiY)
        {
            var buffer = new byte[payloadLength];
            ImageIo.ReadExactly(stream, buffer, 0, payloadLength);
            if (buffer[0] != 'E' || buffer[1] != 'x' || buffer[2] != 'i' || buffer[3] != 'f' || buffer[4] != 0)
                return;
            if (payloadLength < 14)
                return;

            bool littleEndian;
            // The TIFF byte-order mark chooses the endianness used by every later read.
            if (buffer[6] == 'I' && buffer[7] == 'I')
                littleEndian = true;
            else if (buffer[6] == 'M' && buffer[7] == 'M')
                littleEndian = false;
            else
                return;

            var tiffOffset = (int)ReadUInt32(buffer, 10, littleEndian);
            var directory = 6 + tiffOffset;
            if (directory + 2 > payloadLength)
                return;

            var count = ReadUInt16(buffer, directory, littleEndian);
            double xResolution = 0, yResolution = 0;
            var unit = 2;
            for (var i = 0; i < count; i++)
            {
                // Each IFD entry is 12 bytes: tag, type, count and a value or offset field. A
                // truncated entry list makes the method return without touching dpiX or dpiY.
                var entry = directory + 2 + i * 12;
                if (entry + 12 > payloadLength)
                    return;

                var tag = ReadUInt16(buffer, entry, littleEndian);
                var type = ReadUInt16(buffer, entry + 2, littleEndian);
                if (tag == 0x0128 && type == 3)
                {
                    // A SHORT value sits at the start of the value field, and ReadUInt16 honours
                    // the byte order.
                    unit = ReadUInt16(buffer, entry + 8, littleEndian);
                }
                else if ((tag == 0x011A || tag == 0x011B) && type == 5)
                {
                    // A RATIONAL is stored out of line, so the value field holds an offset to two
                    // 32-bit integers. For example, 300/1 gives 300.
                    var valueOffset = 6 + (int)ReadUInt32(buffer, entry + 8, littleEndian);
                    if (valueOffset + 8 > payloadLength)
                        continue;

                    var numerator = ReadUInt32(buffer, valueOffset, littleEndian);
                    var denominator = ReadUInt32(buffer, valueOffset + 4, littleEndian);
                    if (denominator == 0)
                        continue;

                    if (tag == 0x011A)
                        xResolution = (double)numerator / denominator;
                    else
                        yResolution = (double)numerator / denominator;
                }
            }

            // Both resolutions must be present and positive; otherwise the values from an earlier
            // JFIF segment are kept.
            if (xResolution <= 0 || yResolution <= 0)
                return;
            // Unit 3 means centimetres and is converted to inches with 2.54.
            if (unit == 3)
            {
                xResolution *= 2.54;
                yResolution *= 2.54;
            }

            dpiX = xResolution;
            dpiY = yResolution;
        }

        private static int ReadUInt16(byte[] buffer, int offset, bool littleEndian)
        {
            return littleEndian
                ? buffer[offset] | (buffer[offset + 1] << 8)
                : (buffer[offset] << 8) | buffer[offset + 1];
        }

        private static uint ReadUInt32(byte[] buffer, int offset, bool littleEndian)
        {
            return (uint)(littleEndian
                ? buffer[offset] | (buffer[offset + 1] << 8) | (buffer[offset + 2] << 16) | (buffer[offset + 3] << 24)
                : (buffer[offset] << 24) | (buffer[offset + 1] << 16) | (buffer[offset + 2] << 8) | buffer[offset + 3]);
        }
    }
}
