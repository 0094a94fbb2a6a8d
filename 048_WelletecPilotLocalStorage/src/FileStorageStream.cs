/*
 * Defines the stream type that file storages return, adding a file id, a read-only flag, a
 * fullness test and data clearing. A shared empty instance stands for "no base file".
 */
using System;
using System.IO;

namespace Welletec.Pilot.LocalStorage
{
    public abstract class FileStorageStream : Stream
    {
        /// <summary>
        /// This is one shared instance. FileStorageFileSystem compares against it by reference to
        /// tell whether a real base was supplied.
        /// </summary>
        public static readonly FileStorageStream Empty = new EmptyFileStorageStream();

        public abstract Guid FileId { get; }
        public abstract bool IsReadOnly { get; set; }
        public abstract bool IsFull { get; }

        public abstract bool HasRange(long offset, long length);
        public abstract void ClearData();
    }

    /// <summary>
    /// Acts as a zero-length file that is read-only and full, with Guid.Empty as its id. Setting
    /// IsReadOnly is ignored, and HasRange reports false for any query.
    /// </summary>
    internal class EmptyFileStorageStream : FileStorageStream
    {
        private readonly Stream _stream = new MemoryStream(new byte[0]);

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

        public override bool CanRead { get { return _stream.CanRead; } }
        public override bool CanSeek { get { return _stream.CanSeek; } }
        public override bool CanWrite { get { return false; } }
        public override long Length { get { return _stream.Length; } }

        public override long Position
        {
            // Position reads as 0 and ignores assignments, whatever Seek does to the inner stream.
            get { return 0; }
            set { }
        }

        public override Guid FileId { get { return Guid.Empty; } }
        public override bool IsReadOnly { get { return true; } set { } }
        public override bool IsFull { get { return true; } }
        public override bool HasRange(long offset, long length)
        {
            return false;
        }

        public override void ClearData()
        {
        }
    }
}
