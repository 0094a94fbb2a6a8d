/*
 * Provides streams that can be sealed. RegistrableMemoryStream wraps an in-memory buffer that
 * accepts writes until Register is called and then refuses any further Write or SetLength.
 * PositionKeeperStream wraps another stream and keeps its own Position. Before each read, write or
 * seek it moves the shared inner stream to that position under a lock on the inner stream, so
 * several wrappers can read one stream without disturbing each other. Registration passes through
 * the wrapper to the inner stream.
 */
using System;
using System.IO;

namespace Welletec.Pilot.XpsRender.Tools
{
    public abstract class RegistrableStream : Stream
    {
        public abstract bool IsRegistered { get; }

        public abstract void Register();
    }

    public class RegistrableMemoryStream : RegistrableStream
    {
        private readonly MemoryStream _stream;
        private bool _isReadOnly;
        private bool _isRegistered;

        public RegistrableMemoryStream()
        {
            _stream = new MemoryStream();
        }

        public override bool IsRegistered => _isRegistered;

        /// <summary>
        /// Registration is one-way: nothing resets these flags, and reading and seeking still work
        /// afterwards.
        /// </summary>
        public override void Register()
        {
            _isReadOnly = true;
            _isRegistered = true;
        }

        
        public override void Flush()
        {
            _stream.Flush();
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            return _stream.Seek(offset, origin);
        }

        public override void SetLength(long value)
        {
            DemandWrite();
            _stream.SetLength(value);
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return _stream.Read(buffer, offset, count);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            DemandWrite();
            _stream.Write(buffer, offset, count);
        }

        public override bool CanRead => _stream.CanRead;

        public override bool CanSeek => _stream.CanSeek;

        public override bool CanWrite => !_isReadOnly;

        public override long Length => _stream.Length;

        public override long Position
        {
            get => _stream.Position;
            set => _stream.Position = value;
        }

        private void DemandWrite()
        {
            if (_isReadOnly)
            {
                throw new InvalidOperationException("Stream is already registered. Write operation is not allowed.");
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            _stream.Dispose();
        }
    }

    public class PositionKeeperStream : RegistrableStream
    {
        private readonly Stream _stream;

        /// <summary>
        /// A wrapper over a plain, non-registrable stream always reports itself as unregistered.
        /// </summary>
        public override bool IsRegistered => _stream is RegistrableStream s && s.IsRegistered;

        public override void Register()
        {
            if (_stream is RegistrableStream s)
            {
                s.Register();
            }
            else
            {
                throw new NotSupportedException();
            }
        }

        public PositionKeeperStream(Stream stream)
        {
            // Position is not read from the inner stream here, so every new wrapper starts at 0.
            // The class does not override Dispose, so disposing a wrapper leaves the inner stream
            // open.
            _stream = stream;
        }

        public override void Flush()
        {
            lock (_stream)
            {
                _stream.Flush();
            }
        }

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

                // A wrapper at position 500 is pulled back to 200 after SetLength(200); other
                // wrappers over the same stream keep their larger positions.
                if (Position > value)
                {
                    Position = value;
                }
            }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            lock (_stream)
            {
                // Example: wrappers A and B share one stream. A reads 100 bytes and ends at 100,
                // then B reads 10 bytes starting from 0 and ends at 10, and A's next read still
                // starts at 100.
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
        /// A plain per-wrapper value; setting it does not move the inner stream, which moves only
        /// inside the next locked Read, Write or Seek.
        /// </summary>
        public override long Position { get; set; }
    }
}
