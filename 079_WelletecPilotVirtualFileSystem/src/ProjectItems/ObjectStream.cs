using System;
using System.IO;
using System.Linq;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.VirtualFileSystem.ProjectItems
{
    /// <summary>
    /// The content of a project file in the local file storage: the object's actual revision when
    /// it has one, else the body the server holds. The first write makes a new writable revision
    /// over the read-only one (a frozen revision or the server's body) and makes it the actual one.
    /// Open while references are held (each StreamRef is one).
    /// </summary>
    internal class ObjectStream : RefStream
    {
        private readonly IObject _object;

        private readonly IFileStorage _fileStorage;

        private readonly IObjectStreamListener _listener;

        private FileStorageStream _stream;

        private int _refCount;

        private long _position;

        public ObjectStream(IObject obj, IFileStorage fileStorage, IObjectStreamListener listener)
        {
            _object = obj;
            _fileStorage = fileStorage;
            _listener = listener;
        }

        /// <summary>
        /// The body file of the object's actual snapshot; null while nothing was sent.
        /// </summary>
        public INFile BodyFile => _object.ActualFileSnapshot?.Files.FirstOrDefault();

        public Guid? FileId => _fileStorage.GetActualFileId(_object.Id) ?? BodyFile?.Id;

        /// <summary>
        /// A local revision not yet frozen for sending.
        /// </summary>
        public bool IsEdited
        {
            get
            {
                var actual = _fileStorage.GetActualFileId(_object.Id);
                return actual != null && actual != BodyFile?.Id && !_fileStorage.IsFrozen(actual.Value);
            }
        }

        public bool IsFull => FileId is Guid id ? _fileStorage.IsFull(id) : true;

        public DateTime LastWriteTime
        {
            get
            {
                var id = FileId;
                if (id == null)
                    return _object.Created;
                var time = _fileStorage.GetLastWriteTime(id.Value);
                return time == default ? BodyFile?.Modified ?? _object.Created : time;
            }
            set
            {
                if (FileId is Guid id)
                    _fileStorage.SetLastWriteTime(id, value);
            }
        }

        public override void AddRef()
        {
            if (_refCount++ == 0)
                _stream = OpenActual();
        }

        public override void RemoveRef()
        {
            if (_refCount == 0 || --_refCount > 0)
                return;
            _stream?.Dispose();
            _stream = null;
        }

        private FileStorageStream OpenActual()
        {
            var actual = _fileStorage.GetActualFileId(_object.Id);
            if (actual != null && _fileStorage.Exists(actual.Value))
                return _fileStorage.Open(actual.Value);
            var body = BodyFile;
            if (body == null)
                return FileStorageStream.Empty;
            return _fileStorage.Exists(body.Id) ? _fileStorage.Open(body.Id) : _fileStorage.Create(body);
        }

        /// <summary>
        /// A write to a read-only revision goes to a new revision over it.
        /// </summary>
        private FileStorageStream Writable()
        {
            if (!_stream.IsReadOnly)
                return _stream;
            var revision = _fileStorage.Create(Guid.NewGuid(), _stream);
            _fileStorage.SetActualFileId(_object.Id, revision.FileId);
            _stream.Dispose();
            _stream = revision;
            _listener.InvalidateState();
            return _stream;
        }

        /// <summary>
        /// The actual revision is frozen (it is what a commit sends) and its id returned.
        /// </summary>
        public Guid FreezeCurrentRevision()
        {
            var id = FileId ?? throw new InvalidOperationException("The file has no content");
            if (_fileStorage.GetActualFileId(_object.Id) == null)
                _fileStorage.SetActualFileId(_object.Id, id);
            _fileStorage.Freeze(id);
            if (_stream != null && _stream.FileId == id)
                _stream.IsReadOnly = true;
            return id;
        }

        /// <summary>
        /// Local changes are dropped: the server's body is the content again.
        /// </summary>
        public void DeleteChanges()
        {
            var actual = _fileStorage.GetActualFileId(_object.Id);
            if (actual == null)
                return;
            _fileStorage.ClearActualFileId(_object.Id);
            if (_stream != null)
            {
                _stream.Dispose();
                _stream = OpenActual();
            }
            _listener.InvalidateState();
        }

        public override void Flush()
        {
            _stream?.Flush();
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            switch (origin)
            {
                case SeekOrigin.Begin: _position = offset; break;
                case SeekOrigin.Current: _position += offset; break;
                case SeekOrigin.End: _position = Length + offset; break;
            }
            return _position;
        }

        public override void SetLength(long value)
        {
            Writable().SetLength(value);
            _listener.OnWriteActivity();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            _stream.Position = _position;
            var read = _stream.Read(buffer, offset, count);
            _position += read;
            return read;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            var stream = Writable();
            stream.Position = _position;
            stream.Write(buffer, offset, count);
            _position += count;
            _listener.OnWriteActivity();
        }

        public override bool CanRead => true;

        public override bool CanSeek => true;

        public override bool CanWrite => true;

        public override long Length => _stream?.Length ?? (FileId is Guid id && _fileStorage.Exists(id) ? _fileStorage.GetFileLength(id) : BodyFile?.Size ?? 0);

        public override long Position
        {
            get => _position;
            set => _position = value;
        }
    }
}
