/*
 * Keeps the live file archives in memory in a list, with every access locked on the list itself.
 * Archives are built through a factory, from parameters at construction and from records when
 * added. At most one archive is flagged writable at a time, and only an archive that is not
 * writable may be deleted.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server
{
    internal class LockedArchiveList : IFileArchiveManagement
    {
        private readonly IWritableFileArchiveFactory _factory;

        public LockedArchiveList(List<IFileArchiveParameter> faParameters) : this(faParameters, new WritableFileArchiveFactory()) { }

        private readonly List<IWritableFileArchive> _faList = new List<IWritableFileArchive>();

        public LockedArchiveList(List<IFileArchiveParameter> faParameters, IWritableFileArchiveFactory factory)
        {
            _factory = factory;
            foreach (var parameter in faParameters)
            {
                _faList.Add(_factory.CreateFromParameter(parameter));
            }
        }

        public Task<IFileArchiveAsync> AddFileArchiveAsync(Guid faId, FileArchiveRecord faRecord, string faName)
        {
            var fileArchive = _factory.CreateFromRecord(faRecord, faId);
            lock (_faList)
                _faList.Add(fileArchive);
            return Task.FromResult((IFileArchiveAsync)fileArchive);
        }

        /// <summary>
        /// First throws InvalidOperationException when no archive has the id; the returned task
        /// carries the result of Remove.
        /// </summary>
        public Task DeleteFileArchiveAsync(Guid id)
        {
            lock (_faList)
                return Task.FromResult(_faList.Remove(_faList.First(fa => fa.Id == id)));
        }

        /// <summary>
        /// Sets IsWritable to true on the archive with the id and false on every other one; an
        /// unknown id leaves none writable.
        /// </summary>
        public Task SetWritableAsync(Guid id)
        {
            lock (_faList)
                foreach (var fileArchive in _faList)
                    fileArchive.IsWritable = fileArchive.Id == id;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Refuses an id already in use, or a root folder already in use when compared ignoring
        /// case under the current culture.
        /// </summary>
        public bool CanAddFileArchive(Guid id, string folder)
        {
            lock (_faList)
                return !_faList.Any(fa => fa.Id == id || fa.RootFolder.Equals(folder, StringComparison.CurrentCultureIgnoreCase));
        }

        /// <summary>
        /// True only for an archive that exists and is not the writable one.
        /// </summary>
        public bool CanDeleteArchive(Guid id)
        {
            lock (_faList)
            {
                var fileArchive = _faList.FirstOrDefault(fa => fa.Id == id);
                return _faList.Count > 0 && fileArchive != null && !fileArchive.IsWritable;
            }
        }

        /// <summary>
        /// Returns null when no archive has the id.
        /// </summary>
        public IFileArchiveAsync Get(Guid id)
        {
            IWritableFileArchive result;
            lock (_faList)
            {
                result = _faList.FirstOrDefault(fa => fa.Id == id);
            }
            return result;
        }

        public void Dispose()
        {
            lock (_faList)
            {
                for (int i = 0; i < _faList.Count; i++)
                    _faList[i].Dispose();
            }
        }

        /// <summary>
        /// Wraps the live list instead of copying it, so later adds and removes show through the
        /// returned collection.
        /// </summary>
        public ReadOnlyCollection<IWritableFileArchive> Archives
        {
            get
            {
                lock (_faList) 
                    return new ReadOnlyCollection<IWritableFileArchive>(_faList);
            }
        }
    }
}
