/*
 * Two call-data wrappers over a stream. GetStream returns the stream itself, so every reader
 * shares its position, and GetBytes copies the contents once and caches the array. The general
 * version copies from the current position and sees only what is left unread. The MemoryStream
 * version uses ToArray, which returns the whole contents whatever the position.
 */
using System.IO;

namespace Welletec.Pilot.Transport
{
    public class StreamCallData : ICallData
    {
        private readonly Stream _stream;
        private byte[] _bytes;

        public StreamCallData(Stream stream)
        {
            _stream = stream;
        }

        public Stream GetStream()
        {
            return _stream;
        }

        public byte[] GetBytes()
        {
            return _bytes ?? (_bytes = GetBytesCore());
        }

        private byte[] GetBytesCore()
        {
            using (var ms = new MemoryStream())
            {
                _stream.CopyTo(ms);
                return ms.ToArray();
            }
        }
    }

    public class MemoryStreamCallData : ICallData
    {
        private readonly MemoryStream _stream;
        private byte[] _bytes;

        public MemoryStreamCallData(MemoryStream stream)
        {
            _stream = stream;
        }

        public Stream GetStream()
        {
            return _stream;
        }

        public byte[] GetBytes()
        {
            return _bytes ?? (_bytes = GetBytesCore());
        }

        private byte[] GetBytesCore()
        {
            return _stream.ToArray();
        }
    }
}
