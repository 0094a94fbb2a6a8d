using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace Welletec.Pilot.XpsRender.Tools
{
    /// <summary>
    /// Reads the PDF/A conformance level declared in XMP metadata by scanning the raw bytes
    /// of a stream for the <c>pdfaid:part</c> element and reading the neighbouring
    /// <c>pdfaid:conformance</c> element.
    /// </summary>
    public static class PdfAConformanceReader
    {
        /// <summary>
        /// Scans 1 MiB chunks. A match beginning in the last WINDOW bytes of a full chunk is
        /// deferred, so the conformance search on the next pass has context on both sides.
        /// </summary>
        private const int CHUNK_SIZE = 1 << 20;
        private const int WINDOW = 2 * 1024;

        private static readonly Regex PartRegex = new Regex(
            @"pdfaid:part\s*(?:=\s*[""']\s*|>\s*)([1-4])", RegexOptions.Compiled);
        private static readonly Regex ConformanceRegex = new Regex(
            @"pdfaid:conformance\s*(?:=\s*[""']\s*|>\s*)([A-Za-z])", RegexOptions.Compiled);
        private static readonly Encoding Latin1 = Encoding.GetEncoding(28591);

        /// <summary>
        /// Reads the conformance declared by the first <c>pdfaid:part</c> element found in the stream.
        /// Returns <c>null</c> if the stream carries no PDF/A conformance metadata this reader
        /// understands.
        /// </summary>
        public static string Read(Stream stream)
        {
            if (stream == null || !stream.CanRead || !stream.CanSeek)
                return null;

            try
            {
                stream.Position = 0;
                var buffer = new byte[CHUNK_SIZE];
                var filled = 0;
                while (true)
                {
                    while (filled < buffer.Length)
                    {
                        var read = stream.Read(buffer, filled, buffer.Length - filled);
                        if (read <= 0)
                            break;
                        filled += read;
                    }
                    var eof = filled < buffer.Length;
                    var text = Latin1.GetString(buffer, 0, filled);
                    // For a full chunk, the match limit is filled - WINDOW. This is 1,046,528 for
                    // a 1 MiB chunk.
                    var found = Find(text, eof ? filled : filled - WINDOW);
                    if (found != null || eof)
                        return found;

                    // Keep a tail of the buffer so a <c>pdfaid:part</c> token split across the
                    // chunk boundary still matches on the next iteration.
                    const int keep = 4 * 1024;
                    // The 4 KiB kept is larger than the 2 KiB deferred zone, so a deferred match
                    // also keeps up to 2 KiB of text before it. Any match found in the retained
                    // tail on the next pass was already rejected only for its position, not its
                    // content.
                    Buffer.BlockCopy(buffer, filled - keep, buffer, 0, keep);
                    filled = keep;
                }
            }
            catch (IOException)
            {
                return null;
            }
            catch (ObjectDisposedException)
            {
                return null;
            }
        }

        /// <summary>
        /// A match at or beyond the limit returns null even when it is genuine, and the caller
        /// retries it after refilling the buffer. The conformance letter is searched within 2 KiB
        /// on each side of the part match and is lower-cased, so part 2 with "B" gives "PDF/A-2b".
        /// </summary>
        private static string Find(string text, int limit)
        {
            var m = PartRegex.Match(text);
            if (!m.Success || m.Index >= limit)
                return null;
            var start = Math.Max(0, m.Index - WINDOW);
            var end = Math.Min(text.Length, m.Index + WINDOW);
            var c = ConformanceRegex.Match(text.Substring(start, end - start));
            var result = $"PDF/A-{m.Groups[1].Value}";
            return c.Success ? result + c.Groups[1].Value.ToLowerInvariant() : result;
        }
    }
}
