/*
 * Builds one merged collision database per journal from the journal's .crbm files, then answers
 * searches with the element ids that take part in any collision. Search looks the journal up, and
 * GetCache merges its files once and stores the resulting path by journal id in a concurrent
 * dictionary. The provider then reads the collisions from that path. The stored path is never
 * refreshed while the instance lives, so later searches see the files as they were on the first
 * call. Dispose removes each merged file both from file storage and from disk.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimUtils.CollisionDetector;
using Welletec.Pilot.BimUtils.CollisionDetector.CollisionSearchService;
using Welletec.Pilot.DataClasses;
using log4net;
using JournalRequest = Welletec.Pilot.BimUtils.CollisionDetector.JournalRequest;
using Welletec.Pilot.BimServer.Process.Data;

namespace Welletec.Pilot.BimServer.Process.CollisionDetector
{
    public class CollisionDetectorSearchService : ICollisionSearchService, IDisposable
    {
        private readonly ICollisionsDatabaseProvider _collisionsDatabaseProvider;
        private readonly IBimCollisionsDatabaseMergerFactory _collisionsDatabaseMergerFactory;
        private readonly IDataSource _dataSource;
        private readonly IFileStorage _fileStorageProvider;
        private readonly ILog _logger;

        /// <summary>
        /// Maps journal id to merged database path; entries are only ever added, and Dispose walks
        /// them to clean up.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, string> _collisionCache = new();

        public CollisionDetectorSearchService(IDataSource dataSource,
            IFileStorage fileStorageProvider,
            ICollisionsDatabaseProvider collisionsDatabaseProvider,
            IBimCollisionsDatabaseMergerFactory collisionsDatabaseMergerFactory,
             ILog logger)
        {
            _dataSource = dataSource;
            _fileStorageProvider = fileStorageProvider;
            _collisionsDatabaseProvider = collisionsDatabaseProvider;
            _collisionsDatabaseMergerFactory = collisionsDatabaseMergerFactory;
            _logger = logger;
        }

        public HashSet<IfcNodeId> Search(Guid journalId)
        {
            var snapshot = _dataSource.GetObject(journalId);
            var cachedFilePath = GetCache(snapshot);

            // GetCache yields an empty path only when the journal was not found, so an unknown id
            // gives an empty set rather than an error.
            if (cachedFilePath == string.Empty)
            {
                return [];
            }
            var collisions = _collisionsDatabaseProvider.GetCollisionResults(cachedFilePath, new JournalRequest());

            // Each collision contributes both of its element ids, and the HashSet drops repeats,
            // so collisions (A,B) and (B,C) give {A,B,C}.
            var nodesIds = collisions.Select(x => new List<IfcNodeId> { x.FirstElementId, x.SecondElementId })
                .SelectMany(y => y);
            return [.. nodesIds];
        }

        private string GetCache(INObject journal)
        {
            if (journal == null)
            {
                return string.Empty;
            }

            if (_collisionCache.TryGetValue(journal.Id, out var cached))
            {
                return cached;
            }

            // The extension match is case-insensitive, so a file named "X.CRBM" is merged too.
            var oldFiles = journal.ActualFileSnapshot.Files
                .Where(f => f.Name.ToLowerInvariant().EndsWith(".crbm"));

            string result;
            // The merged file is created under the journal id, and the writer is disposed before
            // the path is cached and read.
            var filename = _fileStorageProvider.CreateFile(journal.Id, ".crbm");
            using (var writer = _collisionsDatabaseMergerFactory.Create(filename))
            {
                foreach (var oldFile in oldFiles)
                {
                    IFileInfo info = _fileStorageProvider.OpenFile(oldFile);
                    writer.Merge(info.PhysicalPath);
                    // Each source file's storage entry is deleted right after its contents are
                    // merged.
                    _fileStorageProvider.DeleteFile(oldFile.Id);
                }

                result = filename;
            }
            // If two threads race, TryAdd keeps the first path; the losing call still returns its
            // own path.
            _collisionCache.TryAdd(journal.Id, result);
            return result;
        }

        public void Dispose()
        {
            foreach (var file in _collisionCache)
            {
                // Deletes the storage entry keyed by journal id, then the file at the cached path.
                _fileStorageProvider.DeleteFile(file.Key);
                DeleteFileSafe(file.Value);
            }
        }

        /// <summary>
        /// Only IOException is caught and logged; any other exception propagates.
        /// </summary>
        private void DeleteFileSafe(string path)
        {
            try
            {
                if (!File.Exists(path))
                {
                    return;
                }

                File.Delete(path);
            }
            catch (IOException ex)
            {
                _logger.Error(ex.Message, ex);
            }
        }
    }
}
