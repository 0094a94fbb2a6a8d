/*
 * Keeps one temporary copy of each data file in the viewer's temp folder and shares it among
 * everyone who opens that file id. A reference count per id records how many openings are active.
 * The copy is deleted when the last one is released. CreateDatabase and DeleteDatabase must be
 * called in pairs for each file id. All state is guarded by one lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Welletec.Pilot.Bim.DataProvider.Data.Interfaces;


namespace Welletec.Pilot.Bim.DataProvider
{
    internal static class ModelPartDatabaseManager
    {
        private static readonly object Locker = new object();
        /// <summary>
        /// Both dictionaries always hold the same keys: an id is added to both and removed from
        /// both under the lock.
        /// </summary>
        private static readonly Dictionary<Guid, string> Databases = new Dictionary<Guid, string>();
        private static readonly Dictionary<Guid, int> Usages = new Dictionary<Guid, int>();

        public static string CreateDatabase(IDataFileProvider fileProvider, IDataFile file)
        {
            lock (Locker)
            {
                string fileName;
                // An id seen before reuses the existing copy, and its count goes up without
                // copying again.
                if (Databases.TryGetValue(file.Id, out fileName))
                {
                    Usages[file.Id]++;
                    return fileName;
                }

                // The name is prefixed with the file's creation ticks, so two versions named
                // model.db with different Created values get separate copies.
                fileName = Path.Combine(DirectoryProvider.GetViewerTempDirectory(), string.Format("{0}_{1}", file.Created.Ticks, file.Name));
                // The copy happens before the id is registered, so if it throws no entry is left
                // behind and the exception passes out of the lock.
                CopyFile(fileProvider, file, fileName);
                Databases.Add(file.Id, fileName);
                Usages.Add(file.Id, 1);

                return fileName;
            }
        }

        public static void DeleteDatabase(Guid fileId)
        {
            lock (Locker)
            {
                string fileName;
                if (Databases.TryGetValue(fileId, out fileName))
                {
                    // Unknown ids are ignored. The file is removed only when the count drops to
                    // zero, for example after two creates and two deletes.
                    Usages[fileId]--;
                    if (Usages[fileId] == 0)
                    {
                        Databases.Remove(fileId);
                        Usages.Remove(fileId);
                        DeleteFile(fileName);
                    }
                }
            }
        }

        /// <summary>
        /// FileMode.Create overwrites a stale file of the same name. The source is rewound so the
        /// whole content is copied whatever its position; a stream that cannot seek throws
        /// NotSupportedException here.
        /// </summary>
        private static void CopyFile(IDataFileProvider fileProvider, IDataFile source, string destination)
        {
            using (var stream = fileProvider.OpenRead(source))
            using (var destinationStream = new FileStream(destination, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite))
            {
                stream.Seek(0, SeekOrigin.Begin);
                stream.CopyTo(destinationStream);
            }
        }

        /// <summary>
        /// Errors are swallowed, so a copy still held open elsewhere stays on disk while the
        /// bookkeeping already treats it as gone.
        /// </summary>
        private static void DeleteFile(string fileName)
        {
            try
            {
                File.Delete(fileName);
            }
            catch
            {
            }
        }
    }
}
