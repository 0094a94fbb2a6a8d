/*
 * Frames UTF-16 strings on a stream as a two-byte big-endian length followed by the encoded bytes.
 * Both the pipe client and the server use it in both directions.
 */
using System;
using System.IO;
using System.Text;

namespace Welletec.Pilot.Pipes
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
            // The high byte comes first: a header of 1, 44 gives a length of 1 × 256 + 44 = 300
            // bytes.
            int len = _ioStream.ReadByte() * 256;
            len += _ioStream.ReadByte();
            var inBuffer = new byte[len];
            int offset = 0;
            while (offset < len)
            {
                // Read may return fewer bytes than asked, so the loop keeps going until the frame
                // is full. If the stream ends early, the remaining bytes stay zero.
                int read = _ioStream.Read(inBuffer, offset, len - offset);
                if (read == 0)
                    break;
                offset += read;
            }

            return _streamEncoding.GetString(inBuffer);
        }

        public int SendCommand(string outString)
        {
            byte[] outBuffer = _streamEncoding.GetBytes(outString);
            int len = outBuffer.Length;
            if (len > UInt16.MaxValue)
            {
                len = UInt16.MaxValue;
            }
            // UTF-16 uses two bytes per character, so "Hi" encodes to 4 bytes and the header
            // written is 0, 4.
            _ioStream.WriteByte((byte)(len / 256));
            _ioStream.WriteByte((byte)(len & 255));
            _ioStream.Write(outBuffer, 0, len);
            _ioStream.Flush();

            return outBuffer.Length + 2;
        }
    }
}
