/*
 * Turns a TIFF stream into PDF pages whose image bytes are produced later. Read follows the chain
 * of IFDs starting from the header, and Reader parses each IFD into a tag dictionary. CreatePage
 * checks those tags and builds one PdfImageData per strip with its color space, filter and a
 * WriteData callback. Each callback reads its strip from the same stream only when invoked. It
 * either copies CCITT or Deflate data through unchanged, or decompresses the strip, undoes bit
 * order and predictor, and drops extra samples in WritePixels. The stream must therefore stay open
 * and readable until every part has been written.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Welletec.Pilot.Common.Pdf
{
    internal static class TiffImageReader
    {
        /// <summary>
        /// Numbers of the TIFF fields this reader looks at.
        /// </summary>
        private const int TagImageWidth = 256;
        private const int TagImageLength = 257;
        private const int TagBitsPerSample = 258;
        private const int TagCompression = 259;
        private const int TagPhotometric = 262;
        private const int TagFillOrder = 266;
        private const int TagStripOffsets = 273;
        private const int TagSamplesPerPixel = 277;
        private const int TagRowsPerStrip = 278;
        private const int TagStripByteCounts = 279;
        private const int TagXResolution = 282;
        private const int TagYResolution = 283;
        private const int TagPlanarConfiguration = 284;
        private const int TagT4Options = 292;
        private const int TagResolutionUnit = 296;
        private const int TagPredictor = 317;
        private const int TagColorMap = 320;

        /// <summary>
        /// Reads every page (IFD) of a baseline TIFF. Each strip becomes one part of its page.
        /// CCITT fax and Deflate strips are embedded as they are; uncompressed, PackBits and LZW
        /// strips, and any strip with extra (alpha) samples, are decoded and written raw, since
        /// PDF/A-1 allows no LZW and no transparency. Gray, RGB and palette images of 1 or 8 bits in
        /// one plane are supported.
        /// </summary>
        public static IList<PdfPage> Read(Stream stream, string fileName, bool littleEndian)
        {
            // The byte order is chosen by the caller; the first IFD offset is the 32-bit value at
            // byte 4 of the header.
            var reader = new Reader(stream, littleEndian);
            var pages = new List<PdfPage>();
            var seen = new HashSet<long>();
            var ifdOffset = (long)reader.ReadUInt32(4);
            while (ifdOffset != 0)
            {
                // A chain that loops back is cut off instead of being read forever.
                if (!seen.Add(ifdOffset))
                    break;

                // ReadIfd replaces ifdOffset with the next IFD's offset, and 0 ends the chain.
                var tags = reader.ReadIfd(ifdOffset, out ifdOffset);
                pages.Add(CreatePage(stream, tags, fileName));
            }

            // A file whose first IFD offset is 0 yields no page and is rejected.
            if (pages.Count == 0)
                throw new NotSupportedException(string.Format("В tiff '{0}' нет страниц", fileName));
            return pages;
        }

        private static PdfPage CreatePage(Stream stream, Dictionary<int, TiffTag> tags, string fileName)
        {
            // Missing tags fall back to defaults: one 1-bit sample, no compression, photometric 1,
            // most significant bit first, and one strip for the whole image. Width and height
            // default to 0, which is rejected below.
            var width = (int)GetValue(tags, TagImageWidth, 0);
            var height = (int)GetValue(tags, TagImageLength, 0);
            var bits = (int)GetValue(tags, TagBitsPerSample, 1);
            var compression = (int)GetValue(tags, TagCompression, 1);
            var photometric = (int)GetValue(tags, TagPhotometric, 1);
            var fillOrder = (int)GetValue(tags, TagFillOrder, 1);
            var samples = (int)GetValue(tags, TagSamplesPerPixel, 1);
            // RowsPerStrip is a 32-bit value; the TIFF default 2^32 − 1 is clamped to int.MaxValue
            // here and then reset to height below.
            var rowsPerStrip = (int)Math.Min(GetValue(tags, TagRowsPerStrip, height), int.MaxValue);
            var planar = (int)GetValue(tags, TagPlanarConfiguration, 1);
            var t4Options = GetValue(tags, TagT4Options, 0);
            var predictor = (int)GetValue(tags, TagPredictor, 1);
            // Zero, or a value above height, also makes the whole image one strip.
            if (rowsPerStrip <= 0 || rowsPerStrip > height)
                rowsPerStrip = height;

            if (width <= 0 || height <= 0 || !tags.ContainsKey(TagStripOffsets) || !tags.ContainsKey(TagStripByteCounts))
                throw new NotSupportedException(string.Format("Структура tiff '{0}' повреждена", fileName));
            if (planar != 1)
                throw new NotSupportedException(string.Format("'{0}': tiff с раздельными плоскостями цвета не поддерживается", fileName));
            if (bits != 1 && bits != 8)
                throw new NotSupportedException(string.Format("'{0}': tiff с {1} битами на отсчет не поддерживается", fileName, bits));

            int colorSamples;
            string colorSpace;
            // 0 WhiteIsZero and 1 BlackIsZero are both gray, and WhiteIsZero is inverted later
            // through Decode. 2 is RGB, and 3 is a palette turned into an Indexed color space.
            switch (photometric)
            {
                case 0:
                case 1:
                    colorSamples = 1;
                    colorSpace = "/DeviceGray";
                    break;
                case 2:
                    colorSamples = 3;
                    colorSpace = "/DeviceRGB";
                    break;
                case 3:
                    colorSamples = 1;
                    colorSpace = CreateIndexedColorSpace(tags, bits, fileName);
                    break;
                default:
                    throw new NotSupportedException(string.Format("'{0}': фотометрия tiff {1} не поддерживается", fileName, photometric));
            }

            // Samples beyond the color samples, such as alpha, are allowed and stripped later;
            // fewer than the color space needs is an error.
            if (samples < colorSamples)
                throw new NotSupportedException(string.Format("Структура tiff '{0}' повреждена", fileName));
            // One-bit data is only taken as a single sample, so the extra-sample path in
            // WritePixels, which indexes whole bytes, only ever sees 8-bit data.
            if (bits == 1 && samples != 1)
                throw new NotSupportedException(string.Format("'{0}': однобитный tiff с {1} отсчетами не поддерживается", fileName, samples));

            var page = new PdfPage { PixelWidth = width, PixelHeight = height };
            ReadResolution(tags, page);

            // Strips are paired by index; if the two arrays differ in length, the shorter one
            // decides how many strips are read.
            var offsets = tags[TagStripOffsets].Values;
            var counts = tags[TagStripByteCounts].Values;
            // Codes 2, 3 and 4 are CCITT modified Huffman, T4 and T6, which carry only bilevel
            // data.
            var isFax = compression == 2 || compression == 3 || compression == 4;
            if (isFax && bits != 1)
                throw new NotSupportedException(string.Format("Структура tiff '{0}' повреждена", fileName));

            for (var i = 0; i < offsets.Length && i < counts.Length; i++)
            {
                // The last strip holds the remaining rows. With height 100 and 30 rows per strip,
                // the strips get 30, 30, 30 and 10 rows; a fifth offset would give −20 and stop
                // the loop.
                var rows = Math.Min(rowsPerStrip, height - i * rowsPerStrip);
                if (rows <= 0)
                    break;

                // These are per-iteration locals, so each WriteData callback keeps its own strip
                // position and length.
                var offset = offsets[i];
                var count = counts[i];
                var part = new PdfImageData
                {
                    PixelWidth = width,
                    PixelHeight = rows,
                    BitsPerComponent = bits,
                    ColorSpace = colorSpace
                };

                if (isFax)
                {
                    // The fax codes say which runs are black; BlackIs1 makes a BlackIsZero image
                    // come out the same way round as TIFF readers show it.
                    var k = compression == 4 ? -1 : compression == 3 && (t4Options & 1) != 0 ? 1 : 0;
                    var parms = new StringBuilder();
                    parms.AppendFormat(CultureInfo.InvariantCulture, "/K {0} /Columns {1} /Rows {2}", k, width, rows);
                    if (photometric == 1)
                        parms.Append(" /BlackIs1 true");
                    // Code 2 always starts each row on a byte boundary, and T4 option bit 2 says
                    // fill bits were added to do the same.
                    if (compression == 2 || (compression == 3 && (t4Options & 4) != 0))
                        parms.Append(" /EncodedByteAlign true");
                    part.Filter = "/CCITTFaxDecode";
                    part.DecodeParms = parms.ToString();
                    // FillOrder 2 stores each byte's bits least significant first, so the copy is
                    // asked to reverse them.
                    var reverse = fillOrder == 2;
                    part.WriteData = output => ImageIo.CopyRange(stream, offset, count, output, reverse);
                }
                else
                {
                    // For WhiteIsZero gray, Decode [1 0] maps sample 0 to white.
                    if (photometric == 0)
                        part.Decode = colorSamples == 1 ? "[1 0]" : null;

                    // Bytes per decoded row, rounded up to whole bytes: width 10 at 1 bit gives 2,
                    // and RGBA at 8 bits with width 10 gives 40.
                    var rowBytes = (width * samples * bits + 7) / 8;
                    // Deflate data is passed through only without extra samples, since PDF cannot
                    // drop them; otherwise the strip falls through to decoding.
                    if ((compression == 8 || compression == 32946) && samples == colorSamples)
                    {
                        // Deflate strips are zlib streams, which PDF reads as they are; TIFF
                        // predictor 2 is PDF predictor 2.
                        part.Filter = "/FlateDecode";
                        // Colors is the sample count, equal to the color samples on this path, so
                        // the PDF predictor steps over whole pixels.
                        if (predictor == 2)
                            part.DecodeParms = string.Format(CultureInfo.InvariantCulture, "/Predictor 2 /Colors {0} /BitsPerComponent {1} /Columns {2}", samples, bits, width);
                        part.WriteData = output => ImageIo.CopyRange(stream, offset, count, output, false);
                    }
                    else
                    {
                        // Bit order only matters below 8 bits, so 8-bit strips are never reversed.
                        var reverse = fillOrder == 2 && bits == 1;
                        var stripRows = rows;
                        // The steps keep a fixed order: bits are reversed before the predictor is
                        // undone, and the predictor is undone on full rows before extra samples
                        // are dropped, because its differences span every sample of a pixel.
                        part.WriteData = output =>
                        {
                            // The expected length is one full strip; it sizes the output buffers
                            // and is where PackBits decoding stops.
                            var data = Decompress(stream, offset, count, compression, rowBytes * stripRows, fileName);
                            if (reverse)
                            {
                                for (var j = 0; j < data.Length; j++)
                                    data[j] = ImageIo.ReversedBits[data[j]];
                            }

                            // Only 8-bit predictor data is undone here, one byte per sample.
                            if (predictor == 2 && bits == 8)
                                UndoHorizontalPredictor(data, rowBytes, samples);

                            WritePixels(output, data, width, stripRows, rowBytes, samples, colorSamples, bits);
                        };
                    }
                }

                page.Parts.Add(part);
            }

            return page;
        }

        private static void ReadResolution(Dictionary<int, TiffTag> tags, PdfPage page)
        {
            // ResolutionUnit 2 (inches), also the default, keeps the value. Unit 3 (centimetres)
            // multiplies by 2.54, so 118.11 per cm gives 300 dpi. Unit 1 or any other unit leaves
            // DpiX and DpiY unset.
            var unit = GetValue(tags, TagResolutionUnit, 2);
            var factor = unit == 2 ? 1.0 : unit == 3 ? 2.54 : 0;
            if (factor <= 0)
                return;

            // Uses the exact rational; a missing, zero or zero-denominator resolution leaves that
            // axis unset.
            if (tags.TryGetValue(TagXResolution, out var x) && x.Rational > 0)
                page.DpiX = x.Rational * factor;
            if (tags.TryGetValue(TagYResolution, out var y) && y.Rational > 0)
                page.DpiY = y.Rational * factor;
        }

        /// <summary>
        /// The TIFF color map holds all red values, then all green, then all blue, 16 bits each.
        /// </summary>
        private static string CreateIndexedColorSpace(Dictionary<int, TiffTag> tags, int bits, string fileName)
        {
            // Indices of 1 or 8 bits give 2 or 256 palette entries, and the map must hold three
            // 16-bit values per entry.
            var entries = 1 << bits;
            if (!tags.TryGetValue(TagColorMap, out var map) || map.Values.Length < entries * 3)
                throw new NotSupportedException(string.Format("'{0}': в tiff нет палитры", fileName));

            var hex = new StringBuilder(entries * 6);
            for (var i = 0; i < entries; i++)
            {
                for (var c = 0; c < 3; c++)
                    hex.Append(((int)(map.Values[c * entries + i] >> 8)).ToString("X2", CultureInfo.InvariantCulture));
            }

            // hival is entries − 1, and the lookup string holds 6 hex digits per entry, red then
            // green then blue.
            return string.Format(CultureInfo.InvariantCulture, "[/Indexed /DeviceRGB {0} <{1}>]", entries - 1, hex);
        }

        /// <summary>
        /// Reads the whole strip into memory and decodes it. The result may be shorter or longer
        /// than expected, and WritePixels evens that out.
        /// </summary>
        private static byte[] Decompress(Stream stream, long offset, long count, int compression, int expected, string fileName)
        {
            var source = ImageIo.ReadBytes(stream, offset, (int)count);
            switch (compression)
            {
                case 1:
                    return source;
                case 5:
                    return LzwDecode(source, expected);
                case 8:
                case 32946:
                    // TIFF Deflate strips are zlib-wrapped, so ZLibStream reads them directly.
                    using (var inflater = new ZLibStream(new MemoryStream(source), CompressionMode.Decompress))
                    using (var result = new MemoryStream(expected))
                    {
                        inflater.CopyTo(result);
                        return result.ToArray();
                    }
                case 32773:
                    return PackBitsDecode(source, expected);
                default:
                    throw new NotSupportedException(string.Format("'{0}': сжатие tiff {1} не поддерживается", fileName, compression));
            }
        }

        /// <summary>
        /// Writes the rows without the extra samples; short strips are padded with zeros.
        /// </summary>
        private static void WritePixels(Stream output, byte[] data, int width, int rows, int rowBytes, int samples, int colorSamples, int bits)
        {
            // Without extra samples the strip is written as is, cut or zero-padded to exactly
            // rowBytes × rows; a 120-byte strip decoded to 100 bytes gets 20 zero bytes.
            if (samples == colorSamples)
            {
                var length = rowBytes * rows;
                output.Write(data, 0, Math.Min(length, data.Length));
                if (data.Length < length)
                    output.Write(new byte[length - data.Length], 0, length - data.Length);
                return;
            }

            // Only 8-bit data reaches this path, so each sample is one byte. For RGBA, pixel x
            // starts at x × 4 and its first three bytes are kept.
            var row = new byte[width * colorSamples];
            for (var y = 0; y < rows; y++)
            {
                var start = y * rowBytes;
                for (var x = 0; x < width; x++)
                {
                    for (var c = 0; c < colorSamples; c++)
                    {
                        var index = start + x * samples + c;
                        // Bytes missing from a short strip become 0.
                        row[x * colorSamples + c] = index < data.Length ? data[index] : (byte)0;
                    }
                }

                output.Write(row, 0, row.Length);
            }
        }

        /// <summary>
        /// Each byte after a row's first pixel is stored as the difference from the same sample of
        /// the previous pixel, so adding left to right restores it. With 3 samples, [10, 20, 30, 5,
        /// 5, 5] becomes [10, 20, 30, 15, 25, 35]. Sums wrap modulo 256, and a trailing partial row
        /// is left alone.
        /// </summary>
        private static void UndoHorizontalPredictor(byte[] data, int rowBytes, int samples)
        {
            for (var start = 0; start + rowBytes <= data.Length; start += rowBytes)
            {
                for (var i = samples; i < rowBytes; i++)
                    data[start + i] = (byte)(data[start + i] + data[start + i - samples]);
            }
        }

        /// <summary>
        /// A header n from 0 to 127 copies the next n + 1 bytes, −1 to −127 repeats the next byte 1
        /// − n times, and −128 is skipped. A literal run cut off by the end of the data copies only
        /// what is there.
        /// </summary>
        private static byte[] PackBitsDecode(byte[] source, int expected)
        {
            var result = new MemoryStream(expected);
            var i = 0;
            // The length check comes before each header, so the last run can add a few bytes
            // beyond expected.
            while (i < source.Length && result.Length < expected)
            {
                var n = (sbyte)source[i++];
                if (n >= 0)
                {
                    var length = Math.Min(n + 1, source.Length - i);
                    result.Write(source, i, length);
                    i += length;
                }
                else if (n != -128 && i < source.Length)
                {
                    var value = source[i++];
                    for (var j = 0; j < 1 - n; j++)
                        result.WriteByte(value);
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// TIFF LZW: codes of 9 to 12 bits, most significant bit first, 256 clears the table, 257
        /// ends the data, and the code width grows one code early.
        /// </summary>
        private static byte[] LzwDecode(byte[] source, int expected)
        {
            const int clear = 256;
            const int end = 257;
            var table = new List<byte[]>(4096);
            var result = new MemoryStream(expected);
            var bitPosition = 0L;
            var width = 9;
            byte[] previous = null;

            // After a reset the table holds the 256 single-byte strings plus two null slots for
            // the clear and end codes, so the first new code is 258.
            void ResetTable()
            {
                table.Clear();
                for (var i = 0; i < 256; i++)
                    table.Add(new[] { (byte)i });
                table.Add(null);
                table.Add(null);
                width = 9;
            }

            ResetTable();
            // Reads until fewer than width bits remain, so data without an end code still
            // finishes.
            while (bitPosition + width <= source.Length * 8L)
            {
                var code = 0;
                for (var b = 0; b < width; b++, bitPosition++)
                    code = (code << 1) | ((source[bitPosition >> 3] >> (7 - (int)(bitPosition & 7))) & 1);

                if (code == end)
                    break;
                if (code == clear)
                {
                    ResetTable();
                    previous = null;
                    continue;
                }

                byte[] entry;
                // A known code gives its stored string. The code about to be added means previous
                // plus its first byte. Anything else stops decoding and keeps what was produced,
                // including a code of 258 or more right after a clear.
                if (code < table.Count && table[code] != null)
                    entry = table[code];
                else if (code == table.Count && previous != null)
                    entry = Append(previous, previous[0]);
                else
                    break;

                result.Write(entry, 0, entry.Length);
                // The first code after a reset adds no entry, and the table stops growing at 4096
                // entries, the 12-bit limit.
                if (previous != null && table.Count < 4096)
                    table.Add(Append(previous, entry[0]));
                previous = entry;

                // Width grows when the table is one short of the next power of two: once it holds
                // 511 entries, codes are read as 10 bits.
                if (table.Count + 1 >= 1 << width && width < 12)
                    width++;
            }

            return result.ToArray();
        }

        private static byte[] Append(byte[] prefix, byte value)
        {
            var result = new byte[prefix.Length + 1];
            Buffer.BlockCopy(prefix, 0, result, 0, prefix.Length);
            result[prefix.Length] = value;
            return result;
        }

        /// <summary>
        /// Returns a tag's first value, or defaultValue when the tag is absent or empty.
        /// </summary>
        private static long GetValue(Dictionary<int, TiffTag> tags, int tag, long defaultValue)
        {
            return tags.TryGetValue(tag, out var value) && value.Values.Length > 0 ? value.Values[0] : defaultValue;
        }

        /// <summary>
        /// Values holds every value as an integer, with rationals as their truncated quotient;
        /// Rational keeps only the first rational exactly and stays 0 otherwise.
        /// </summary>
        private sealed class TiffTag
        {
            public long[] Values = new long[0];
            public double Rational;
        }

        private sealed class Reader
        {
            private readonly Stream _stream;
            private readonly bool _littleEndian;

            public Reader(Stream stream, bool littleEndian)
            {
                _stream = stream;
                _littleEndian = littleEndian;
            }

            public uint ReadUInt32(long offset)
            {
                return ToUInt32(ImageIo.ReadBytes(_stream, offset, 4), 0);
            }

            /// <summary>
            /// Reads the entry count, then all 12-byte entries plus the 4-byte next-IFD offset in
            /// one read. Each entry holds tag, type, value count, and either the value itself or
            /// its offset.
            /// </summary>
            public Dictionary<int, TiffTag> ReadIfd(long offset, out long nextOffset)
            {
                var countBytes = ImageIo.ReadBytes(_stream, offset, 2);
                var count = ToUInt16(countBytes, 0);
                var entries = ImageIo.ReadBytes(_stream, offset + 2, count * 12 + 4);
                var tags = new Dictionary<int, TiffTag>();
                for (var i = 0; i < count; i++)
                {
                    var e = i * 12;
                    var tag = ToUInt16(entries, e);
                    var type = ToUInt16(entries, e + 2);
                    var valueCount = ToUInt32(entries, e + 4);
                    var size = TypeSize(type);
                    // Skips unknown types, empty entries and counts above 2^24, so size × count is
                    // at most 2^27 and fits an int.
                    if (size == 0 || valueCount == 0 || valueCount > 1 << 24)
                        continue;

                    var total = (int)(size * valueCount);
                    // Values of 4 bytes or less sit in the entry's last field itself; larger ones
                    // are read from the offset stored there.
                    var data = total <= 4
                        ? CopyOf(entries, e + 8, total)
                        : ImageIo.ReadBytes(_stream, ToUInt32(entries, e + 8), total);
                    // A repeated tag number overwrites the earlier entry.
                    tags[tag] = Parse(type, (int)valueCount, data);
                }

                nextOffset = ToUInt32(entries, count * 12);
                return tags;
            }

            private TiffTag Parse(int type, int count, byte[] data)
            {
                var result = new TiffTag { Values = new long[count] };
                for (var i = 0; i < count; i++)
                {
                    switch (type)
                    {
                        case 1:
                        case 2:
                        case 7:
                            result.Values[i] = data[i];
                            break;
                        case 3:
                            result.Values[i] = ToUInt16(data, i * 2);
                            break;
                        case 4:
                            result.Values[i] = ToUInt32(data, i * 4);
                            break;
                        case 5:
                            var numerator = ToUInt32(data, i * 8);
                            var denominator = ToUInt32(data, i * 8 + 4);
                            // A zero denominator gives 0 and leaves Rational at 0, which
                            // ReadResolution treats as missing.
                            result.Values[i] = denominator == 0 ? 0 : numerator / denominator;
                            if (i == 0 && denominator != 0)
                                result.Rational = numerator / (double)denominator;
                            break;
                    }
                }

                return result;
            }

            private static int TypeSize(int type)
            {
                switch (type)
                {
                    case 1:
                    case 2:
                    case 7:
                        return 1;
                    case 3:
                        return 2;
                    case 4:
                        return 4;
                    case 5:
                        return 8;
                    default:
                        return 0;
                }
            }

            private static byte[] CopyOf(byte[] source, int offset, int count)
            {
                var result = new byte[count];
                Buffer.BlockCopy(source, offset, result, 0, count);
                return result;
            }

            /// <summary>
            /// Follows the file's byte order; the result is 0 to 65535 as an int.
            /// </summary>
            private int ToUInt16(byte[] buffer, int offset)
            {
                return _littleEndian
                    ? buffer[offset] | (buffer[offset + 1] << 8)
                    : (buffer[offset] << 8) | buffer[offset + 1];
            }

            private uint ToUInt32(byte[] buffer, int offset)
            {
                return _littleEndian
                    ? buffer[offset] | ((uint)buffer[offset + 1] << 8) | ((uint)buffer[offset + 2] << 16) | ((uint)buffer[offset + 3] << 24)
                    : ImageIo.ReadUInt32BigEndian(buffer, offset);
            }
        }
    }
}
