/*
 * Keeps thread-safe reference counts of file and directory paths in use, so callers such as the
 * cache cleaner can skip them; each Add raises a path's count by one, each Remove lowers it, and
 * the Get methods return snapshot sets of the paths whose count is above zero.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Welletec.Pilot.BimViewer
{
    public class FilesInUseContainer : IFilesInUseContainer
    {
        private readonly ConcurrentDictionary<string, int> _filesInUse = new ConcurrentDictionary<string, int>();
        private readonly ConcurrentDictionary<string, int> _directoriesInUse = new ConcurrentDictionary<string, int>();

        public HashSet<string> GetFilesInUse()
        {
            // Returns a new set, so later adds and removes do not change what the caller holds.
            return new HashSet<string>(_filesInUse.Where(pair => pair.Value > 0).Select(pair => pair.Key));
        }

        public HashSet<string> GetDirectoriesInUse()
        {
            return new HashSet<string>(_directoriesInUse.Where(pair => pair.Value > 0).Select(pair => pair.Key));
        }

        public void AddFileInUse(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                return;
            }

            // AddOrUpdate stores 1 for a new path or the old count plus one; null or empty paths
            // are ignored.
            _filesInUse.AddOrUpdate(filePath, 1, (s, value) => Interlocked.Increment(ref value));
        }

        public void RemoveFileInUse(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                return;
            }

            // Removing an unknown path stores 0; the count is not clamped, so unmatched removes
            // leave it negative and later adds must first make up the difference.
            _filesInUse.AddOrUpdate(filePath, 0, (s, value) => Interlocked.Decrement(ref value));
        }

        public void AddDirectoryInUse(string directoryPath)
        {
            if (string.IsNullOrEmpty(directoryPath))
            {
                return;
            }

            _directoriesInUse.AddOrUpdate(directoryPath, 1, (s, value) => Interlocked.Increment(ref value));
        }

        public void RemoveDirectoryInUse(string directoryPath)
        {
            if (string.IsNullOrEmpty(directoryPath))
            {
                return;
            }

            _directoriesInUse.AddOrUpdate(directoryPath, 0, (s, value) => Interlocked.Decrement(ref value));
        }
    }
}
