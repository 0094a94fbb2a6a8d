using System.IO;

namespace Welletec.Pilot.Client.Controls.ObjectCard.Attachments
{
    /// <summary>
    /// Passes every call to the wrapped stream but leaves it open when disposed, so a reader that
    /// disposes what it is given does not close the caller's stream.
    /// </summary>
    public class NonDisposableStreamWrapper : Stream
    {
        private readonly Stream _stream;

        public NonDisposableStreamWrapper(Stream stream)
        {
            _stream = stream;
        }

        public override bool CanRead => _stream.CanRead;
        public override bool CanSeek => _stream.CanSeek;
        public override bool CanWrite => _stream.CanWrite;
        public override long Length => _stream.Length;

        public override long Position
        {
            get => _stream.Position;
            set => _stream.Position = value;
        }

        public override void Flush() => _stream.Flush();
        public override int Read(byte[] buffer, int offset, int count) => _stream.Read(buffer, offset, count);
        public override long Seek(long offset, SeekOrigin origin) => _stream.Seek(offset, origin);
        public override void SetLength(long value) => _stream.SetLength(value);
        public override void Write(byte[] buffer, int offset, int count) => _stream.Write(buffer, offset, count);

        protected override void Dispose(bool disposing)
        {
            // the wrapped stream stays open
        }
    }
}
