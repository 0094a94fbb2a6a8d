/*
 * Wraps a shared RefStream so that each wrapper holds one reference to it. The constructor adds
 * the reference, and Dispose releases it once. Every read, write, seek and property call passes
 * straight through to the shared stream, including its position.
 */
using System.IO;

namespace Welletec.Pilot.VirtualFileSystem.ProjectItems
{
    internal class StreamRef : Stream
    {
        private readonly RefStream _stream;
        private bool _disposed;

        public StreamRef(RefStream stream)
        {
            // The reference is taken before the field is set; if AddRef throws, no wrapper exists
            // to release it.
            stream.AddRef();
            _stream = stream;
        }

        /// <summary>
        /// The `_disposed` guard keeps a repeated Dispose from releasing the reference twice. A
        /// finalizer call with disposing false never releases it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing && !_disposed)
            {
                _disposed = true;
                _stream.RemoveRef();
            }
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
            _stream.SetLength(value);
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return _stream.Read(buffer, offset, count);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            _stream.Write(buffer, offset, count);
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
    }
}
