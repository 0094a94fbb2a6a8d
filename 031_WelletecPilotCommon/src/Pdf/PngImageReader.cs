/*
 * Turns a PNG file into a single PDF page holding one image. Read scans the chunks, keeping the
 * header fields, the palette, the resolution and only the positions of the IDAT chunks, then
 * checks them and picks one of two image forms. Neither form reads pixel data at that point: both
 * WriteData delegates go back to the captured stream when the PDF writer calls them. The stream
 * must therefore stay open and seekable until the page is written. The pass-through form copies
 * the compressed data unchanged; the decoded form inflates it, undoes the row filters and writes
 * 8-bit colour samples.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Welletec.Pilot.Common.Pdf
{
    internal static class PngImageReader
    {
        /// <summary>
        /// Expects a stream that starts with the PNG signature. Gray, RGB and palette images of at
        /// most 8 bits are embedded as they are, with the PNG predictors; images with alpha or 16
        /// bits are decoded and written as 8-bit pixels without alpha, since PDF/A-1 allows neither.
        /// Interlaced images are not supported.
        /// </summary>
        public static IList<PdfPage> Read(Stream stream, string fileName)
        {
            // Skips the 8-byte signature without checking it.
            stream.Position = 8;
            int width = 0, height = 0, bitDepth = 0, colorType = -1, interlace = 0;
            byte[] palette = null;
            double dpiX = 0, dpiY = 0;
            // Offset and length of each IDAT chunk in file order; their data joined in that order
            // makes the single zlib stream.
            var idat = new List<KeyValuePair<long, int>>();
            var header = new byte[8];
            // Each chunk starts with a 4-byte big-endian length and a 4-byte ASCII type. The loop
            // also ends when a full header cannot be read, as at the end of the stream.
            while (ImageIo.TryReadExactly(stream, header, 0, header.Length))
            {
                var length = (int)ImageIo.ReadUInt32BigEndian(header, 0);
                var type = Encoding.ASCII.GetString(header, 4, 4);
                var dataOffset = stream.Position;
                switch (type)
                {
                    case "IHDR":
                        // Of the 13 IHDR bytes, only the two sizes and the bytes at 8 (depth), 9
                        // (colour type) and 12 (interlace) are used.
                        var ihdr = ImageIo.ReadBytes(stream, dataOffset, 13);
                        width = (int)ImageIo.ReadUInt32BigEndian(ihdr, 0);
                        height = (int)ImageIo.ReadUInt32BigEndian(ihdr, 4);
                        bitDepth = ihdr[8];
                        colorType = ihdr[9];
                        interlace = ihdr[12];
                        break;
                    case "PLTE":
                        // The palette is kept as raw RGB triples, as stored.
                        palette = ImageIo.ReadBytes(stream, dataOffset, length);
                        break;
                    case "pHYs":
                        var phys = ImageIo.ReadBytes(stream, dataOffset, 9);
                        // Unit 1 is pixels per metre; 3780 per metre is 96 dpi.
                        if (phys[8] == 1)
                        {
                            dpiX = ImageIo.ReadUInt32BigEndian(phys, 0) * 0.0254;
                            dpiY = ImageIo.ReadUInt32BigEndian(phys, 4) * 0.0254;
                        }
                        break;
                    case "IDAT":
                        // Only the location is recorded; the data is read later, inside WriteData.
                        idat.Add(new KeyValuePair<long, int>(dataOffset, length));
                        break;
                }

                // IEND ends the scan even if more bytes follow.
                if (type == "IEND")
                    break;

                // Skips the chunk data and its CRC.
                stream.Position = dataOffset + length + 4;
            }

            // Checked after the scan, so a file with no IHDR (width left at 0) or with no IDAT
            // fails here with NotSupportedException naming the file.
            if (width <= 0 || height <= 0 || idat.Count == 0)
                throw new NotSupportedException(string.Format("Структура png '{0}' повреждена", fileName));
            if (interlace != 0)
                throw new NotSupportedException(string.Format("'{0}': png с чересстрочной разверткой не поддерживается", fileName));
            // Colour type 3 stores palette indexes, so it cannot be embedded without PLTE.
            if (colorType == 3 && palette == null)
                throw new NotSupportedException(string.Format("'{0}': в png нет палитры", fileName));

            // Resolution falls back to 96 dpi on an axis when pHYs is missing or not given in
            // metres.
            var page = new PdfPage
            {
                PixelWidth = width,
                PixelHeight = height,
                DpiX = dpiX > 0 ? dpiX : 96,
                DpiY = dpiY > 0 ? dpiY : 96
            };

            // Types 4 and 6 carry alpha. For example, 8-bit RGB (type 2) is passed through, while
            // 8-bit RGBA (type 6) or 16-bit gray is decoded.
            var hasAlpha = colorType == 4 || colorType == 6;
            if (!hasAlpha && bitDepth <= 8)
                page.Parts.Add(CreatePassThrough(stream, idat, width, height, bitDepth, colorType, palette));
            else
                page.Parts.Add(CreateDecoded(stream, idat, width, height, bitDepth, colorType));

            return new List<PdfPage> { page };
        }

        /// <summary>
        /// Samples per pixel for each PNG colour type: gray 1, RGB 3, palette index 1, gray with
        /// alpha 2, RGBA 4. Any other type throws.
        /// </summary>
        private static int GetChannels(int colorType)
        {
            switch (colorType)
            {
                case 0: return 1;
                case 2: return 3;
                case 3: return 1;
                case 4: return 2;
                case 6: return 4;
                default: throw new NotSupportedException(string.Format(CultureInfo.InvariantCulture, "Тип цвета png {0} не поддерживается", colorType));
            }
        }

        /// <summary>
        /// The IDAT data is a zlib stream with the PNG row filters, which PDF reads itself through
        /// /FlateDecode with /Predictor 15.
        /// </summary>
        private static PdfImageData CreatePassThrough(Stream stream, List<KeyValuePair<long, int>> idat, int width, int height, int bitDepth, int colorType, byte[] palette)
        {
            // Called first, so an unknown colour type throws before anything is built.
            var channels = GetChannels(colorType);
            var colorSpace = colorType == 2 ? "/DeviceRGB" : "/DeviceGray";
            // The /Indexed space takes the highest index and the palette in hex. A 48-byte palette
            // gives 16 entries, highest index 15 and 96 hex digits; bytes past the last whole
            // triple are left out.
            if (colorType == 3)
                colorSpace = string.Format(CultureInfo.InvariantCulture, "[/Indexed /DeviceRGB {0} <{1}>]", palette.Length / 3 - 1, ToHex(palette, palette.Length / 3 * 3));

            // Predictor 15 tells the reader that each row starts with a PNG filter byte, and
            // Colors, BitsPerComponent and Columns fix the row length. For example, 8-bit RGB that
            // is 100 pixels wide has 300 bytes per row after the filter byte.
            return new PdfImageData
            {
                PixelWidth = width,
                PixelHeight = height,
                BitsPerComponent = bitDepth,
                ColorSpace = colorSpace,
                Filter = "/FlateDecode",
                DecodeParms = string.Format(CultureInfo.InvariantCulture, "/Predictor 15 /Colors {0} /BitsPerComponent {1} /Columns {2}", channels, bitDepth, width),
                WriteData = output =>
                {
                    // The chunks are copied back to back in order, still compressed.
                    foreach (var chunk in idat)
                        ImageIo.CopyRange(stream, chunk.Key, chunk.Value, output, false);
                }
            };
        }

        /// <summary>
        /// Decodes the rows, takes the high byte of 16-bit samples and drops alpha; the pixels
        /// are written raw, for the writer to compress.
        /// </summary>
        private static PdfImageData CreateDecoded(Stream stream, List<KeyValuePair<long, int>> idat, int width, int height, int bitDepth, int colorType)
        {
            // Only whole-byte samples are handled here; any other depth throws.
            if (bitDepth != 8 && bitDepth != 16)
                throw new NotSupportedException(string.Format(CultureInfo.InvariantCulture, "Глубина цвета png {0} при типе {1} не поддерживается", bitDepth, colorType));

            var channels = GetChannels(colorType);
            // Colour samples kept per pixel: 1 for gray and gray with alpha, 3 for RGB and RGBA.
            // Alpha is always the last sample, so it is the one skipped.
            var colorChannels = colorType == 4 || colorType == 0 ? 1 : 3;
            var bytesPerSample = bitDepth / 8;
            var bytesPerPixel = channels * bytesPerSample;
            // Filtered row length without the filter byte; 16-bit RGBA that is 10 pixels wide has
            // 4 × 2 × 10 = 80 bytes.
            var rowLength = width * bytesPerPixel;

            return new PdfImageData
            {
                PixelWidth = width,
                PixelHeight = height,
                BitsPerComponent = 8,
                ColorSpace = colorChannels == 1 ? "/DeviceGray" : "/DeviceRGB",
                WriteData = output =>
                {
                    // All IDAT data is first gathered in memory so it can be inflated as one zlib
                    // stream.
                    var compressed = new MemoryStream();
                    foreach (var chunk in idat)
                        ImageIo.CopyRange(stream, chunk.Key, chunk.Value, compressed, false);
                    compressed.Position = 0;

                    using (var inflater = new ZLibStream(compressed, CompressionMode.Decompress))
                    {
                        // previous starts as zeros, which is what the filters assume for the row
                        // above the first.
                        var previous = new byte[rowLength];
                        var current = new byte[rowLength];
                        var filter = new byte[1];
                        var pixels = new byte[width * colorChannels];
                        for (var y = 0; y < height; y++)
                        {
                            // Each row is one filter byte followed by rowLength filtered bytes.
                            ImageIo.ReadExactly(inflater, filter, 0, 1);
                            ImageIo.ReadExactly(inflater, current, 0, rowLength);
                            Unfilter(filter[0], current, previous, bytesPerPixel);

                            for (var x = 0; x < width; x++)
                            {
                                // Takes the first byte of each kept sample, which for big-endian
                                // 16-bit data is the high byte. For 16-bit RGBA, the green of
                                // pixel 1 (c = 1) is read at byte (1 × 4 + 1) × 2 = 10.
                                for (var c = 0; c < colorChannels; c++)
                                    pixels[x * colorChannels + c] = current[(x * channels + c) * bytesPerSample];
                            }

                            // One output row is width × colorChannels bytes, with no filter byte.
                            output.Write(pixels, 0, pixels.Length);
                            // Swapping reuses the two buffers: the row just restored becomes the
                            // reference for the next row, and the old one is overwritten by the
                            // next read.
                            var swap = previous;
                            previous = current;
                            current = swap;
                        }
                    }
                }
            };
        }

        /// <summary>
        /// Undoes one row filter in place, working left to right so each left neighbour is already
        /// restored when it is used. Bytes in the first pixel take 0 for left and up-left.
        /// </summary>
        private static void Unfilter(byte filter, byte[] row, byte[] previous, int bytesPerPixel)
        {
            for (var i = 0; i < row.Length; i++)
            {
                int left = i >= bytesPerPixel ? row[i - bytesPerPixel] : 0;
                int up = previous[i];
                int upLeft = i >= bytesPerPixel ? previous[i - bytesPerPixel] : 0;
                int predictor;
                switch (filter)
                {
                    case 0: predictor = 0; break;
                    case 1: predictor = left; break;
                    case 2: predictor = up; break;
                    // The sum is halved as an int before wrapping, so 200 and 100 give 150.
                    case 3: predictor = (left + up) / 2; break;
                    case 4: predictor = Paeth(left, up, upLeft); break;
                    // A filter type above 4 throws.
                    default: throw new NotSupportedException(string.Format(CultureInfo.InvariantCulture, "Фильтр строки png {0} не поддерживается", filter));
                }

                // The byte cast wraps the sum modulo 256; for example, 200 + 100 stores 44.
                row[i] = (byte)(row[i] + predictor);
            }
        }

        /// <summary>
        /// Returns whichever of left, up and up-left is closest to left + up - up-left, with ties
        /// going to left, then up. For a = 10, b = 20, c = 15: p = 15 and the distances are 5, 5
        /// and 0, so c is returned.
        /// </summary>
        private static int Paeth(int a, int b, int c)
        {
            var p = a + b - c;
            var pa = Math.Abs(p - a);
            var pb = Math.Abs(p - b);
            var pc = Math.Abs(p - c);
            if (pa <= pb && pa <= pc)
                return a;
            return pb <= pc ? b : c;
        }

        /// <summary>
        /// Writes the first count bytes as upper-case two-digit hex; 10 and 255 become "0AFF".
        /// </summary>
        private static string ToHex(byte[] bytes, int count)
        {
            var result = new StringBuilder(count * 2);
            for (var i = 0; i < count; i++)
                result.Append(bytes[i].ToString("X2", CultureInfo.InvariantCulture));
            return result.ToString();
        }
    }
}
