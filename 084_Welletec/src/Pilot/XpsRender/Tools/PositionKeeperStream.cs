/*
 * Gives each caller its own Position over a shared stream. Every Read, Write and Seek locks the
 * inner stream, moves it to this wrapper's Position, runs the operation and stores the resulting
 * position back. So two wrappers over one 100-byte stream can sit at 40 and 0 at the same time.
 * Registration is forwarded to the inner stream when it is a RegistrableStream.
 */
using System;
using System.IO;

namespace Welletec.Pilot.XpsRender.Tools
{
    public class PositionKeeperStream : RegistrableStream
    {
        private readonly Stream _stream;

        public PositionKeeperStream(Stream stream)
        {
            _stream = stream;
        }

        public override void Flush()
        {
            lock (_stream)
            {
                _stream.Flush();
            }
        }

        /// <summary>
        /// A seek with SeekOrigin.Current is relative to this wrapper's Position, because the inner
        /// stream is moved there first.
        /// </summary>
        public override long Seek(long offset, SeekOrigin origin)
        {
            lock (_stream)
            {
                _stream.Position = Position;
                var result = _stream.Seek(offset, origin);
                Position = _stream.Position;
                return result;
            }
        }

        public override void SetLength(long value)
        {
            lock (_stream)
            {
                _stream.SetLength(value);
            }
        }

        /// <summary>
        /// Example: with Position at 10, reading 5 bytes moves the inner stream to 10, reads, and
        /// leaves Position at 15 for this wrapper only.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            lock (_stream)
            {
                _stream.Position = Position;
                var result = _stream.Read(buffer, offset, count);
                Position = _stream.Position;
                return result;
            }
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            lock (_stream)
            {
                _stream.Position = Position;
                _stream.Write(buffer, offset, count);
                Position = _stream.Position;
            }
        }

        public override bool CanRead
        {
            get
            {
                lock (_stream)
                {
                    return _stream.CanRead;
                }
            }
        }

        public override bool CanSeek
        {
            get
            {
                lock (_stream)
                {
                    return _stream.CanSeek;
                }
            }
        }

        public override bool CanWrite
        {
            get
            {
                lock (_stream)
                {
                    return _stream.CanWrite;
                }
            }
        }

        public override long Length
        {
            get
            {
                lock (_stream)
                {
                    return _stream.Length;
                }
            }
        }

        /// <summary>
        /// Setting Position only records the value; the inner stream moves at the next Read, Write
        /// or Seek. The value starts at 0.
        /// </summary>
        public override long Position { get; set; }

        public override bool IsRegistered => _stream is RegistrableStream registrable && registrable.IsRegistered;

        public override void Register()
        {
            if (_stream is RegistrableStream registrable)
            {
                registrable.Register();
                return;
            }
            // A plain inner stream, such as the original stream passed to DocumentContext, cannot
            // be registered.
            throw new NotSupportedException();
        }
    }
}
