using System;
using System.IO;

namespace Welletec.Pilot.Transport
{
    /// <summary>
    /// Read-only view of a stream that allows at most a fixed number of bytes. Input that goes on
    /// past the limit throws InputLimitExceededException; input that ends exactly at it does not.
    /// Disposing it disposes the inner stream.
    /// </summary>
    public sealed class LimitedReadStream : Stream
    {
        private readonly Stream _inner;
        private long _remaining;
        private long _read;

        public LimitedReadStream(Stream inner, long maxBytes)
        {
            _inner = inner ?? throw new ArgumentNullException(nameof(inner));
            if (maxBytes < 0)
                throw new ArgumentOutOfRangeException(nameof(maxBytes));
            _remaining = maxBytes;
        }

        /// <summary>
        /// Bytes that may still be read before the limit is reached.
        /// </summary>
        public long Remaining => _remaining;

        public override bool CanRead => _inner.CanRead;
        public override bool CanSeek => false;
        public override bool CanWrite => false;
        public override long Length => throw new NotSupportedException();

        public override long Position
        {
            get => _read;
            set => throw new NotSupportedException();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            if (count == 0)
                return 0;

            if (_remaining == 0)
            {
                // At the limit: one probe byte tells the end of the input from input that is too
                // long.
                var probe = new byte[1];
                if (_inner.Read(probe, 0, 1) == 0)
                    return 0;
                throw new InputLimitExceededException();
            }

            var n = _inner.Read(buffer, offset, (int)Math.Min(count, _remaining));
            _remaining -= n;
            _read += n;
            return n;
        }

        public override void Flush()
        {
        }

        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();

        public override void SetLength(long value) => throw new NotSupportedException();

        public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _inner.Dispose();
            base.Dispose(disposing);
        }
    }
}
