/*
 * Assembles an sRGB display profile as one byte array in ICC version 2 layout: a fixed 128-byte
 * header, a tag table, then the tag data. CreateProfile builds each tag's content with the Xyz,
 * Text, TextDescription and SrgbCurve helpers. It lays the tags out one after another on 4-byte
 * boundaries, recording each one's offset and length in the table. The header is written last
 * because it starts with the total size. Every number is written big-endian, and nothing depends
 * on the clock or on input, so every call returns the same bytes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Welletec.Pilot.Common.Pdf
{
    /// <summary>
    /// Builds an ICC version 2 display profile for sRGB IEC61966-2.1, the output intent profile of
    /// the PDF/A files: D50 white point, Bradford-adapted sRGB primaries and the sRGB tone curve
    /// as a 1024-entry table.
    /// </summary>
    internal static class SrgbIccProfile
    {
        private const string Description = "sRGB IEC61966-2.1";

        public static byte[] CreateProfile()
        {
            // The order of this list is the order of the tag table and of the data. A null value
            // marks a tone curve tag, and the shared curve is put in its place below.
            var tags = new List<KeyValuePair<string, byte[]>>
            {
                new KeyValuePair<string, byte[]>("desc", TextDescription(Description)),
                new KeyValuePair<string, byte[]>("cprt", Text("No copyright, use freely")),
                new KeyValuePair<string, byte[]>("wtpt", Xyz(0.9642, 1.0, 0.8249)),
                new KeyValuePair<string, byte[]>("rXYZ", Xyz(0.4360747, 0.2225045, 0.0139322)),
                new KeyValuePair<string, byte[]>("gXYZ", Xyz(0.3850649, 0.7168786, 0.0971045)),
                new KeyValuePair<string, byte[]>("bXYZ", Xyz(0.1430804, 0.0606169, 0.7141733)),
                new KeyValuePair<string, byte[]>("rTRC", null),
                new KeyValuePair<string, byte[]>("gTRC", null),
                new KeyValuePair<string, byte[]>("bTRC", null),
            };
            var curve = SrgbCurve();

            // The table is a 4-byte tag count plus 12 bytes per tag for signature, offset and
            // size. With nine tags that is 4 + 108 = 112 bytes, so the first tag's data starts at
            // 128 + 112 = 240.
            var tableSize = 4 + tags.Count * 12;
            var offset = 128 + tableSize;
            var table = new MemoryStream();
            var data = new MemoryStream();
            WriteUInt32(table, (uint)tags.Count);
            // Stays -1 until the first null-valued tag writes the curve; later null-valued tags
            // then point at that offset instead of adding another 2060-byte copy.
            var curveOffset = -1;
            foreach (var tag in tags)
            {
                var content = tag.Value ?? curve;
                int tagOffset;
                if (tag.Value == null && curveOffset >= 0)
                {
                    // The three tone curves are the same, so they share one copy.
                    tagOffset = curveOffset;
                }
                else
                {
                    tagOffset = offset + (int)data.Length;
                    data.Write(content, 0, content.Length);
                    while (data.Length % 4 != 0)
                        data.WriteByte(0);
                    if (tag.Value == null)
                        curveOffset = tagOffset;
                }

                // Tag keys must be exactly four ASCII characters, as only the first four bytes are
                // taken.
                table.Write(Encoding.ASCII.GetBytes(tag.Key), 0, 4);
                WriteUInt32(table, (uint)tagOffset);
                WriteUInt32(table, (uint)content.Length);
            }

            // Header, table and data are written in this order and must match the offsets computed
            // above, which assume the header is exactly 128 bytes.
            var size = 128 + table.Length + data.Length;
            var result = new MemoryStream();
            WriteHeader(result, (uint)size);
            table.WriteTo(result);
            data.WriteTo(result);
            return result.ToArray();
        }

        /// <summary>
        /// Writes exactly 128 bytes: six 4-byte fields (24 bytes), 12 date bytes, further fields
        /// reaching 84 bytes, then 44 zero bytes. Class mntr, data space RGB and connection space
        /// XYZ make this a display profile whose tags are in XYZ.
        /// </summary>
        private static void WriteHeader(Stream stream, uint size)
        {
            WriteUInt32(stream, size);
            WriteUInt32(stream, 0); // preferred CMM
            WriteUInt32(stream, 0x02100000); // version 2.1
            WriteAscii(stream, "mntr");
            WriteAscii(stream, "RGB ");
            WriteAscii(stream, "XYZ ");
            // Creation date: 2000-01-01 00:00:00, fixed so the profile bytes never change.
            foreach (var part in new ushort[] { 2000, 1, 1, 0, 0, 0 })
                WriteUInt16(stream, part);
            WriteAscii(stream, "acsp");
            WriteUInt32(stream, 0); // primary platform
            WriteUInt32(stream, 0); // flags
            WriteUInt32(stream, 0); // device manufacturer
            WriteUInt32(stream, 0); // device model
            WriteUInt32(stream, 0); // device attributes
            // Together with the line above this fills the 8-byte device attributes field.
            WriteUInt32(stream, 0);
            WriteUInt32(stream, 0); // perceptual rendering intent
            // The header illuminant is the same D50 white as the wtpt tag; 0.9642 is stored as
            // round(0.9642 × 65536) = 63190.
            WriteS15Fixed16(stream, 0.9642);
            WriteS15Fixed16(stream, 1.0);
            WriteS15Fixed16(stream, 0.8249);
            WriteUInt32(stream, 0); // creator
            stream.Write(new byte[44], 0, 44);
        }

        /// <summary>
        /// Returns a curveType tag: signature, 4 reserved bytes, the entry count, then 1024
        /// big-endian 16-bit samples, 12 + 2048 = 2060 bytes in all.
        /// </summary>
        private static byte[] SrgbCurve()
        {
            const int count = 1024;
            var stream = new MemoryStream();
            WriteAscii(stream, "curv");
            WriteUInt32(stream, 0);
            WriteUInt32(stream, count);
            for (var i = 0; i < count; i++)
            {
                // Spreads i evenly over 0..1, so i = 1023 gives exactly 1.0 and the sample 65535.
                var v = i / (double)(count - 1);
                // The sRGB decoding function has a straight segment up to 0.04045 and a 2.4 power
                // above it. For i = 41, v = 0.04008 lies on the straight part, and 0.04008 / 12.92
                // × 65535 rounds to 203.
                var linear = v <= 0.04045 ? v / 12.92 : Math.Pow((v + 0.055) / 1.055, 2.4);
                WriteUInt16(stream, (ushort)Math.Round(linear * 65535));
            }

            return stream.ToArray();
        }

        /// <summary>
        /// Returns a 20-byte XYZType tag: signature, 4 reserved bytes and three s15Fixed16 numbers.
        /// </summary>
        private static byte[] Xyz(double x, double y, double z)
        {
            var stream = new MemoryStream();
            WriteAscii(stream, "XYZ ");
            WriteUInt32(stream, 0);
            WriteS15Fixed16(stream, x);
            WriteS15Fixed16(stream, y);
            WriteS15Fixed16(stream, z);
            return stream.ToArray();
        }

        /// <summary>
        /// Returns a textType tag: signature, 4 reserved bytes, ASCII text and a terminating zero.
        /// </summary>
        private static byte[] Text(string text)
        {
            var stream = new MemoryStream();
            WriteAscii(stream, "text");
            WriteUInt32(stream, 0);
            WriteAscii(stream, text);
            stream.WriteByte(0);
            return stream.ToArray();
        }

        /// <summary>
        /// The version 2 textDescriptionType: ASCII text, an empty Unicode part and an empty
        /// ScriptCode part.
        /// </summary>
        private static byte[] TextDescription(string text)
        {
            var stream = new MemoryStream();
            WriteAscii(stream, "desc");
            WriteUInt32(stream, 0);
            // The count includes the terminating zero, so the 17-character description gives 18.
            WriteUInt32(stream, (uint)text.Length + 1);
            WriteAscii(stream, text);
            stream.WriteByte(0);
            WriteUInt32(stream, 0); // Unicode language code
            WriteUInt32(stream, 0); // Unicode count
            WriteUInt16(stream, 0); // ScriptCode code
            stream.WriteByte(0); // ScriptCode count
            // These 67 zero bytes fill the fixed-size ScriptCode string that follows its count.
            stream.Write(new byte[67], 0, 67);
            return stream.ToArray();
        }

        private static void WriteAscii(Stream stream, string text)
        {
            var bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// ICC numbers are big-endian, so the most significant byte goes first.
        /// </summary>
        private static void WriteUInt32(Stream stream, uint value)
        {
            stream.WriteByte((byte)(value >> 24));
            stream.WriteByte((byte)(value >> 16));
            stream.WriteByte((byte)(value >> 8));
            stream.WriteByte((byte)value);
        }

        private static void WriteUInt16(Stream stream, ushort value)
        {
            stream.WriteByte((byte)(value >> 8));
            stream.WriteByte((byte)value);
        }

        /// <summary>
        /// Scales by 65536 and rounds, so 1.0 becomes 0x00010000; the unchecked cast keeps a
        /// negative value's two's complement bits.
        /// </summary>
        private static void WriteS15Fixed16(Stream stream, double value)
        {
            WriteUInt32(stream, unchecked((uint)(int)Math.Round(value * 65536)));
        }
    }
}
