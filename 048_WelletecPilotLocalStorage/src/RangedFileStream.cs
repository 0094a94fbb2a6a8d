/*
 * Wraps a file stream and records in a ".map" sidecar which byte spans have been written, so
 * callers can ask whether a range or the whole file is present. Each Write and SetLength updates
 * the in-memory RangeCollection and rewrites the whole map file. Opening loads an existing map,
 * and a cached full flag is cleared whenever data or length changes could leave gaps.
 */
using System.Collections.Generic;
using System.IO;
using Welletec.Pilot.LocalStorage.PlatformSpecific;
using File = Pri.LongPath.File;

namespace Welletec.Pilot.LocalStorage
{
    public class RangedFileStream : Stream
    {
        private readonly FileStream _stream;
        private readonly string _fileMap;
        private readonly RangeCollection _ranges;
        private bool _wasFull;

        public static RangedFileStream Create(string filePath)
        {
            // FileMode.CreateNew throws if the file already exists. The share flags let other
            // handles read, write or delete it while it is open, and the new file is made sparse.
            var stream = File.Open(filePath,
                FileMode.CreateNew, FileAccess.ReadWrite, FileShare.Delete | FileShare.Read | FileShare.Write);
            SparseFileHelper.MakeSparse(stream);

            return new RangedFileStream(stream, filePath);
        }

        public static RangedFileStream Open(string filePath)
        {
            return new RangedFileStream(File.Open(filePath,
                FileMode.Open, FileAccess.ReadWrite, FileShare.Delete | FileShare.Read | FileShare.Write), filePath);
        }

        public bool IsFull
        {
            get
            {
                // The cached full state holds until ClearData, a resize or a write past the end
                // resets it.
                if (_wasFull)
                    return true;

                // A zero-length file counts as full, since CheckRange treats a zero length as
                // covered.
                var result = _ranges.CheckRange(0, Length, out _);
                if (result)
                    _wasFull = true;

                return result;
            }
        }

        private RangedFileStream(FileStream stream, string filePath)
        {
            _stream = stream;
            _fileMap = RangedFileHelper.MapFile(filePath);
            // A missing map means no span is known to hold data yet.
            _ranges = File.Exists(_fileMap)
                ? RangeCollection.Deserialize(File.ReadAllBytes(_fileMap))
                : new RangeCollection();
        }

        public bool CheckRange(long offset, long length, out IEnumerable<Range> missingRanges)
        {
            return _ranges.CheckRange(offset, length, out missingRanges);
        }

        public void ClearData()
        {
            // Очищаем диапазоны без изменения размера файла
            long currentLength = _stream.Length;
            // Cutting the file to zero and growing it back discards its contents while keeping the
            // same length.
            _stream.SetLength(0);
            _stream.SetLength(currentLength);
            
            // Очищаем диапазоны в памяти и на диске
            _ranges.Clear();
            File.WriteAllBytes(_fileMap, _ranges.Serialize());
            _wasFull = false;
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return _stream.Read(buffer, offset, count);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            // A write reaching past the current end grows the file, so the cached full flag is
            // dropped.
            if (_stream.Position + count > _stream.Length)
                _wasFull = false;
            _stream.Write(buffer, offset, count);
            // Position has advanced by count after the write, so the written span starts at
            // Position - count.
            _ranges.Add(_stream.Position - count, count);
            // The whole map is rewritten after each write, at a cost that grows with the number of
            // ranges.
            File.WriteAllBytes(_fileMap, _ranges.Serialize());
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
            // The old length is captured before resizing so RangeCollection can trim or extend by
            // the difference.
            var oldLength = Length;
            SetLengthCore(value);
            _ranges.SetLength(oldLength, value);
            File.WriteAllBytes(_fileMap, _ranges.Serialize());
        }

        /// <summary>
        /// This resizes the file and clears the full flag but leaves the ranges and the map file
        /// unchanged.
        /// </summary>
        public void SetLengthCore(long value)
        {
            _wasFull = false;
            _stream.SetLength(value);
        }

        public override bool CanRead => _stream.CanRead;
        public override bool CanSeek => _stream.CanSeek;
        public override bool CanWrite => _stream.CanWrite;
        public override long Length => _stream.Length;

        public override long Position
        {
            get { return _stream.Position; }
            set { _stream.Position = value; }
        }

        public RangeCollection Ranges => _ranges;

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            // The file stream is disposed only when disposing is true. The map needs no final
            // write, because it was saved after each change.
            if (disposing)
                _stream.Dispose();
        }
    }
}
