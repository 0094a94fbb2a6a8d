using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Welletec.Pilot.Common.Pdf
{
    /// <summary>
    /// Writes a PDF file object by object: ids are allocated first, objects may then be written in
    /// any order, and the cross-reference table is written last. Only what PdfAConstructor needs.
    /// </summary>
    internal sealed class PdfWriter : IDisposable
    {
        private readonly Stream _output;
        private readonly bool _leaveOpen;
        private readonly Dictionary<int, long> _offsets = new Dictionary<int, long>();
        private long _position;
        private int _lastId;

        public PdfWriter(Stream output, bool leaveOpen)
        {
            _output = output;
            _leaveOpen = leaveOpen;
        }

        /// <summary>
        /// The second line is a comment of bytes above 127, so that tools treat the file as
        /// binary, as PDF/A asks.
        /// </summary>
        public void WriteHeader(string version)
        {
            WriteAscii("%PDF-" + version + "\n");
            WriteBytes(new byte[] { (byte)'%', 0xE2, 0xE3, 0xCF, 0xD3, (byte)'\n' });
        }

        public int AllocateId()
        {
            return ++_lastId;
        }

        public void WriteObject(int id, string body)
        {
            BeginObject(id);
            WriteAscii(body);
            WriteAscii("\nendobj\n");
        }

        public void WriteStreamObject(int id, string dictionaryEntries, byte[] data, bool compress)
        {
            WriteStreamObject(id, dictionaryEntries, output => output.Write(data, 0, data.Length), compress);
        }

        /// <summary>
        /// dictionaryEntries are the entries of the stream dictionary without the brackets and
        /// without /Length. With compress the data is deflated and /Filter /FlateDecode is added,
        /// so the entries must not name a filter of their own.
        /// </summary>
        public void WriteStreamObject(int id, string dictionaryEntries, Action<Stream> writeData, bool compress)
        {
            byte[] data;
            using (var buffer = new MemoryStream())
            {
                if (compress)
                {
                    using (var deflate = new ZLibStream(buffer, CompressionLevel.Optimal, true))
                        writeData(deflate);
                }
                else
                {
                    writeData(buffer);
                }

                data = buffer.ToArray();
            }

            var dictionary = new StringBuilder("<< ");
            if (!string.IsNullOrEmpty(dictionaryEntries))
                dictionary.Append(dictionaryEntries).Append(' ');
            if (compress)
                dictionary.Append("/Filter /FlateDecode ");
            dictionary.AppendFormat(CultureInfo.InvariantCulture, "/Length {0} >>", data.Length);

            BeginObject(id);
            WriteAscii(dictionary.ToString());
            WriteAscii("\nstream\n");
            WriteBytes(data);
            WriteAscii("\nendstream\nendobj\n");
        }

        /// <summary>
        /// Writes the cross-reference table and the trailer; every allocated id must have been
        /// written by then.
        /// </summary>
        public void WriteXrefAndTrailer(int rootId, int infoId, byte[] documentId)
        {
            for (var id = 1; id <= _lastId; id++)
            {
                if (!_offsets.ContainsKey(id))
                    throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Объект {0} не записан", id));
            }

            var xrefOffset = _position;
            var xref = new StringBuilder();
            xref.AppendFormat(CultureInfo.InvariantCulture, "xref\n0 {0}\n", _lastId + 1);
            // Every entry is exactly 20 bytes, its line break included.
            xref.Append("0000000000 65535 f \n");
            for (var id = 1; id <= _lastId; id++)
                xref.AppendFormat(CultureInfo.InvariantCulture, "{0:D10} 00000 n \n", _offsets[id]);

            var hexId = ToHex(documentId);
            xref.AppendFormat(
                CultureInfo.InvariantCulture,
                "trailer\n<< /Size {0} /Root {1} 0 R /Info {2} 0 R /ID [<{3}> <{3}>] >>\nstartxref\n{4}\n%%EOF\n",
                _lastId + 1,
                rootId,
                infoId,
                hexId,
                xrefOffset);
            WriteAscii(xref.ToString());
        }

        /// <summary>
        /// A PDF text string: ASCII text in parentheses with \, ( and ) escaped; any other text as
        /// UTF-16BE with a byte order mark, in hex.
        /// </summary>
        public static string ToTextString(string value)
        {
            var isAscii = true;
            foreach (var c in value)
            {
                if (c < 32 || c > 126)
                {
                    isAscii = false;
                    break;
                }
            }

            if (isAscii)
                return "(" + value.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)") + ")";

            var bytes = new List<byte> { 0xFE, 0xFF };
            bytes.AddRange(Encoding.BigEndianUnicode.GetBytes(value));
            return "<" + ToHex(bytes.ToArray()) + ">";
        }

        public void Dispose()
        {
            _output.Flush();
            if (!_leaveOpen)
                _output.Dispose();
        }

        private void BeginObject(int id)
        {
            if (id <= 0 || id > _lastId)
                throw new ArgumentOutOfRangeException(nameof(id), id, "Id не выделен");
            if (_offsets.ContainsKey(id))
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Объект {0} уже записан", id));

            _offsets[id] = _position;
            WriteAscii(string.Format(CultureInfo.InvariantCulture, "{0} 0 obj\n", id));
        }

        private void WriteAscii(string text)
        {
            WriteBytes(Encoding.ASCII.GetBytes(text));
        }

        private void WriteBytes(byte[] bytes)
        {
            _output.Write(bytes, 0, bytes.Length);
            _position += bytes.Length;
        }

        private static string ToHex(byte[] bytes)
        {
            var result = new StringBuilder(bytes.Length * 2);
            foreach (var b in bytes)
                result.Append(b.ToString("X2", CultureInfo.InvariantCulture));
            return result.ToString();
        }
    }
}
