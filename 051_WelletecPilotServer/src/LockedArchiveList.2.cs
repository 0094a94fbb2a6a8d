/*
 * Holds the in-memory list of writable archives, and every read or change after construction
 * happens under a lock on that list. The archives are created by a factory, from parameters at
 * startup or from a record when one is added. At most one archive has IsWritable set after
 * SetWritableAsync runs. The delete checks need the archive to exist and not be the writable one.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server
{
    class LockedArchiveList : IFileArchiveManagement, IDisposable
    {
        private readonly List<IWritableFileArchive> _faList = new List<IWritableFileArchive>();
        private readonly IWritableFileArchiveFactory _factory;

        /// <summary>
        /// Uses the default WritableFileArchiveFactory.
        /// </summary>
        public LockedArchiveList(List<IFileArchiveParameter> faParameters) : this(faParameters, new WritableFileArchiveFactory())
        { }

        public LockedArchiveList(List<IFileArchiveParameter> faParameters, IWritableFileArchiveFactory factory)
        {
            _factory = factory;
            // Filled without the lock, because no other thread can see the list until the
            // constructor returns.
            foreach (var parameter in faParameters)
            {
                _faList.Add(_factory.CreateFromParameter(parameter));
            }
        }

        public Task<IFileArchiveAsync> AddFileArchiveAsync(Guid faId, FileArchiveRecord faRecord, string faName)
        {
            // The archive is created outside the lock so factory work does not block other
            // callers; only the list insert is locked.
            var archive = _factory.CreateFromRecord(faRecord, faId);
            lock (_faList)
            {
                _faList.Add(archive);
            }

            return Task.FromResult<IFileArchiveAsync>(archive);
        }

        public Task DeleteFileArchiveAsync(Guid id)
        {
            lock (_faList)
            {
                // First throws InvalidOperationException when no archive has the id, so callers
                // are expected to call CanDeleteArchive first.
                return Task.FromResult(_faList.Remove(_faList.First(fa => fa.Id == id)));
            }
        }

        public Task SetWritableAsync(Guid id)
        {
            lock (_faList)
            {
                foreach (var fa in _faList)
                {
                    // Sets the flag on every archive, clearing all others, so an unknown id leaves
                    // none writable.
                    fa.IsWritable = fa.Id == id;
                }
            }
            return Task.CompletedTask;
        }

        public bool CanAddFileArchive(Guid id, string folder)
        {
            lock (_faList)
            {
                // False if either the id or the folder is already used; folders are compared
                // ignoring case with the current culture.
                return !_faList.Any(fa => fa.Id == id || fa.RootFolder.Equals(folder, StringComparison.CurrentCultureIgnoreCase));
            }
        }

        public bool CanDeleteArchive(Guid id)
        {
            lock (_faList)
            {
                var archive = _faList.FirstOrDefault(fa => fa.Id == id);
                // Only an existing archive that is not writable can be deleted.
                return _faList.Count > 0 && archive != null && !archive.IsWritable;
            }
        }

        public IFileArchiveAsync Get(Guid id)
        {
            IWritableFileArchive fa;
            lock (_faList)
            {
                // Gives null when no archive has the id.
                fa = _faList.FirstOrDefault(f => f.Id == id);
            }
            return fa;
        }

        /// <summary>
        /// Disposes each archive but leaves them in the list.
        /// </summary>
        public void Dispose()
        {
            lock (_faList)
            {
                for (var i = 0; i < _faList.Count; i++)
                {
                    _faList[i].Dispose();
                }
            }
        }

        public ReadOnlyCollection<IWritableFileArchive> Archives
        {
            get
            {
                lock (_faList)
                {
                    // ReadOnlyCollection wraps the live list rather than copying it, so later adds
                    // and removes show through, and enumerating it is outside the lock.
                    return new ReadOnlyCollection<IWritableFileArchive>(_faList);
                }
            }
        }
    }
}
