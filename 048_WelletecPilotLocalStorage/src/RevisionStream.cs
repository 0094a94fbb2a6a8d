/*
 * Serves one revision of a file as a seekable stream whose bytes are fetched on demand.
 * RangedFileStream holds the local sparse copy and reports which ranges are present. Read clamps
 * the request to the file length, calls Fill to copy in any absent bytes from the base revision or
 * the file archive, and then reads locally. Write and SetLength go straight to the local copy
 * unless the revision is read-only. The factory methods create the folder and size the new copy
 * before wrapping it; Dispose also closes the base revision and reports a complete copy to the
 * file storage.
 */
using System;
using System.IO;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;

namespace Welletec.Pilot.LocalStorage
{
    /// <summary>
    /// One file of the local file storage: a sparse file with a map of the ranges it holds. A range
    /// it lacks is filled on read, from the base revision when it has one, else from the server's
    /// file archive (while it downloads, the file is shown to the sync listener). Writes go to this
    /// revision only; a read-only revision refuses them. When the revision is closed full, the
    /// file storage records it.
    /// </summary>
    public class RevisionStream : FileStorageStream
    {
        /// <summary>
        /// Fill copies absent ranges in pieces of at most this many bytes; for example, a missing
        /// range of 2.5 MiB takes two full pieces and one of 0.5 MiB.
        /// </summary>
        private const int DOWNLOAD_CHUNK_SIZE = 1048576;

        private readonly RangedFileStream _stream;
        private readonly Guid _fileId;
        private readonly string _title;
        private readonly FileStorageStream _baseStream;
        private readonly IFileArchiveApi _downloadConnection;
        private readonly ISyncListener _syncListener;
        private readonly IFileStorage _fileStorage;

        private RevisionStream(RangedFileStream stream, Guid fileId, string title, FileStorageStream baseStream,
            IFileArchiveApi downloadConnection, ISyncListener syncListener, IFileStorage fileStorage)
        {
            _stream = stream;
            _fileId = fileId;
            _title = title;
            // A missing base becomes the Empty instance, and every later check compares against
            // Empty by reference instead of testing for null.
            _baseStream = baseStream ?? Empty;
            _downloadConnection = downloadConnection;
            _syncListener = syncListener;
            _fileStorage = fileStorage;
        }

        /// <summary>
        /// A new local copy of a file of the server, of the file's size and holding nothing yet.
        /// </summary>
        public static RevisionStream Create(INFile file, string filePath, IFileArchiveApi downloadConnection, ISyncListener syncListener, IFileStorage fileStorage)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));
            var stream = RangedFileStream.Create(filePath);
            // Sizing the copy up front gives Length its final value before any byte is present, so
            // Read can clamp to it.
            stream.SetLengthCore(file.Size);
            return new RevisionStream(stream, file.Id, file.Name, Empty, downloadConnection, syncListener, fileStorage);
        }

        /// <summary>
        /// A new revision over a base revision: it reads as the base until written.
        /// </summary>
        public static RevisionStream Create(string filePath, Guid fileId, FileStorageStream baseStream, IFileArchiveApi downloadConnection, ISyncListener syncListener, IFileStorage fileStorage)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));
            var stream = RangedFileStream.Create(filePath);
            // The copy takes the base's length, and every range starts out absent, so each first
            // read of a range copies it from the base.
            stream.SetLengthCore(baseStream.Length);
            return new RevisionStream(stream, fileId, null, baseStream, downloadConnection, syncListener, fileStorage);
        }

        public static RevisionStream Open(string filePath, Guid fileId, FileStorageStream baseStream, IFileArchiveApi downloadConnection, ISyncListener syncListener, IFileStorage fileStorage)
        {
            // A null base here also falls back to Empty, so the absent ranges of a reopened copy
            // are then downloaded from the archive.
            return new RevisionStream(RangedFileStream.Open(filePath), fileId, null, baseStream, downloadConnection, syncListener, fileStorage);
        }

        public override Guid FileId => _fileId;

        public override bool IsReadOnly { get; set; }

        public override bool IsFull => _stream.IsFull;

        public override bool HasRange(long offset, long length)
        {
            // True only when every byte of the range is present locally; nothing is fetched.
            return _stream.CheckRange(offset, length, out _);
        }

        public override void ClearData()
        {
            _stream.ClearData();
            // The storage is told the copy is no longer full, so the copy is not taken as complete
            // after its data is dropped.
            _fileStorage?.SetIsFull(_fileId, false);
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            var position = _stream.Position;
            // Example: length 100, position 90 and count 50 give 10; a position at or past the end
            // gives 0, and the method returns at once.
            count = (int)Math.Max(0, Math.Min(count, Length - position));
            if (count == 0)
                return 0;

            Fill(position, count);
            // Fill moves the inner position while it writes fetched pieces, so the position is set
            // back before the local read.
            _stream.Position = position;
            return _stream.Read(buffer, offset, count);
        }

        /// <summary>
        /// Fills the missing ranges of [offset, offset + length) from the base or the server.
        /// </summary>
        private void Fill(long offset, long length)
        {
            if (_stream.CheckRange(offset, length, out var missingRanges))
                return;

            var downloading = false;
            try
            {
                foreach (var range in missingRanges)
                {
                    for (var start = range.Start; start < range.End;)
                    {
                        var size = (int)Math.Min(DOWNLOAD_CHUNK_SIZE, range.End - start);
                        byte[] chunk;
                        if (_baseStream != Empty)
                        {
                            chunk = new byte[size];
                            _baseStream.Position = start;
                            var read = 0;
                            // Reads loop because a stream may return fewer bytes than asked for; a
                            // zero read means the base has ended, and the piece is cut down to
                            // what was read.
                            while (read < size)
                            {
                                var n = _baseStream.Read(chunk, read, size - read);
                                if (n == 0)
                                    break;
                                read += n;
                            }
                            if (read < size)
                                Array.Resize(ref chunk, read);
                        }
                        else
                        {
                            if (_downloadConnection == null)
                                throw new InvalidOperationException($"The file {_fileId} is not held locally and there is no connection to load it");
                            // The sync listener is told once per Fill call, at the first piece
                            // that needs the archive, and the finally block removes the file even
                            // when a fetch throws.
                            if (!downloading)
                            {
                                downloading = true;
                                _syncListener?.AddSyncObject(_fileId, _title);
                            }
                            chunk = _downloadConnection.GetFileChunk(_fileId, start, size);
                        }

                        // An empty piece would leave start where it is and repeat the loop
                        // forever, so it ends the fill with an exception instead.
                        if (chunk == null || chunk.Length == 0)
                            throw new EndOfStreamException($"No data for the file {_fileId} at {start}");

                        _stream.Position = start;
                        // The fetched piece is written to the inner stream directly, not through
                        // this class's Write, so read-only revisions can still be filled.
                        _stream.Write(chunk, 0, chunk.Length);
                        // Advancing by the actual piece length lets a short base read go on from
                        // where it stopped on the next pass.
                        start += chunk.Length;
                    }
                }
            }
            finally
            {
                if (downloading)
                    _syncListener?.RemoveSyncObject(_fileId);
            }
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            if (IsReadOnly)
                throw new InvalidOperationException($"The file {_fileId} is read-only");
            _stream.Write(buffer, offset, count);
        }

        public override void Flush() => _stream.Flush();

        public override long Seek(long offset, SeekOrigin origin) => _stream.Seek(offset, origin);

        public override void SetLength(long value)
        {
            if (IsReadOnly)
                throw new InvalidOperationException($"The file {_fileId} is read-only");
            _stream.SetLength(value);
        }

        public override bool CanRead => true;
        public override bool CanSeek => true;
        public override bool CanWrite => !IsReadOnly;
        public override long Length => _stream.Length;

        public override long Position
        {
            get => _stream.Position;
            set => _stream.Position = value;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Fullness is read before the inner stream is closed and reported to the storage
                // only after it is closed.
                var isFull = _stream.IsFull;
                _stream.Dispose();
                // The revision owns its base revision and closes it too; the shared Empty instance
                // is never closed.
                if (_baseStream != Empty)
                    _baseStream.Dispose();
                if (isFull)
                    _fileStorage?.SetIsFull(_fileId, true);
            }
            base.Dispose(disposing);
        }
    }
}
