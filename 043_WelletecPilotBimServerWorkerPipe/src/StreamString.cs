/*
 * Frames strings over a stream as a two-byte big-endian length followed by that many bytes of
 * UTF-16 text. SendCommand writes one frame and flushes it, and ReadAnswer reads one frame back,
 * so both ends of the stream must use this same layout.
 */
using System.IO;
using System.Text;

namespace Welletec.Pilot.BimServer.Worker.Pipe
{
    public class StreamString
    {
        private readonly Stream _ioStream;
        private readonly UnicodeEncoding _streamEncoding;

        public StreamString(Stream ioStream)
        {
            _ioStream = ioStream;
            _streamEncoding = new UnicodeEncoding();
        }

        public string ReadAnswer()
        {
            var length = 0;
            // The high byte comes first: bytes 0x01 and 0x2C give 300, which decodes to 150 UTF-16
            // characters.
            length = _ioStream.ReadByte() * 256;
            length += _ioStream.ReadByte();
            var inBuffer = new byte[length];
            var offset = 0;
            while (offset < length)
            {
                var read = _ioStream.Read(inBuffer, offset, length - offset);
                // A zero-byte read means the stream has ended, so the unfilled tail of the buffer
                // stays zero-filled and is decoded as it is.
                if (read == 0)
                {
                    break;
                }
                offset += read;
            }

            return _streamEncoding.GetString(inBuffer);
        }

        public int SendCommand(string outString)
        {
            var outBuffer = _streamEncoding.GetBytes(outString);
            var len = outBuffer.Length;
            // The two-byte prefix cannot hold more than 65535, so any longer payload is cut to
            // that many bytes.
            if (len > ushort.MaxValue)
            {
                len = ushort.MaxValue;
            }
            _ioStream.WriteByte((byte) (len / 256));
            _ioStream.WriteByte((byte) (len & 255));
            _ioStream.Write(outBuffer, 0, len);
            _ioStream.Flush();

            // The return value counts the whole encoded string plus the two prefix bytes, measured
            // before any capping.
            return outBuffer.Length + 2;
        }
    }
}
