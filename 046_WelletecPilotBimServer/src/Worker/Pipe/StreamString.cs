/*
 * Frames strings on a stream as a two-byte length followed by the UTF-8 bytes. A caller sends one
 * frame with SendCommand and then reads one back with ReadAnswer on the same connected stream.
 */
using System;
using System.IO;
using System.Text;

namespace Welletec.Pilot.BimServer.Worker.Pipe
{
    public class StreamString
    {
        private Stream ioStream;

        public StreamString(Stream ioStream)
        {
            this.ioStream = ioStream;
        }

        public int SendCommand(string outString)
        {
            byte[] outBuffer = Encoding.UTF8.GetBytes(outString);
            int len = outBuffer.Length;
            // Convert.ToUInt16 throws OverflowException above 65535 bytes, and BitConverter writes
            // the length in the machine's byte order.
            byte[] bufLength = BitConverter.GetBytes(Convert.ToUInt16(outBuffer.Length));

            ioStream.Write(bufLength, 0, 2);
            ioStream.Write(outBuffer, 0, len);

            ioStream.Flush();
            // Returns the bytes written, e.g. "abc" gives 3 + 2 = 5.
            return len + 2;
        }

        public string ReadAnswer()
        {
            byte[] bufLength = { 0, 0 };
            ioStream.Read(bufLength, 0, 2);
            int byteLength = BitConverter.ToInt16(bufLength, 0);

            byte[] inBuffer = new byte[byteLength];
            int offset = 0;
            // Loops because one Read may return fewer bytes than asked, and stops if the stream
            // ends.
            while (offset < byteLength)
            {
                int read = ioStream.Read(inBuffer, offset, byteLength - offset);
                if (read == 0)
                    break;
                offset += read;
            }

            string answer = Encoding.UTF8.GetString(inBuffer, 0, byteLength);
            return answer;
        }
    }
}
