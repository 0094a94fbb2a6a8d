/*
 * Builds temporary file paths in the viewer temp directory for collision detection data, and
 * copies a journal's .crbm attachments there. GetCollisionFiles reads the journal's current file
 * snapshot through the injected IFileProvider. It writes each selected file to a new path from
 * GetFileCache and returns the copied paths in creation order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Welletec.Pilot.Bim.DataProvider;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.BimViewer.Viewer.CollisionsDetector
{
    public class CollisionDetectorFolderProvider: ICollisionDetectorFolderProvider
    {
        private readonly IFileProvider _fileProvider;

        public CollisionDetectorFolderProvider(IFileProvider fileProvider)
        {
            _fileProvider = fileProvider;
        }

        public string GetJournalCache(Guid journalId)
        {
            return Path.Combine(
                DirectoryProvider.GetViewerTempDirectory(),
                journalId + ".crbm");
        }

        /// <summary>
        /// Appending UtcNow.Ticks gives each call a new name, so repeated copies of the same file
        /// id do not overwrite each other. The result has no extension, unlike GetJournalCache.
        /// </summary>
        public string GetFileCache(Guid fileId)
        {
            return Path.Combine(
                DirectoryProvider.GetViewerTempDirectory(),
                fileId + "_" + DateTime.UtcNow.Ticks);
        }

        public IEnumerable<string> GetCollisionFiles(
            IDataObject journal,
            DateTime cacheRevision,
            bool force = false)
        {
            var files = new List<string>();
            foreach (var crbm in journal.ActualFileSnapshot.Files
                                        .Where(f => f.Name.ToLower().EndsWith(".crbm"))
                                        .OrderBy(f => f.Created))
            {
                // Files not newer than cacheRevision are skipped and left out of the result unless
                // force is true.
                if (force || crbm.Created > cacheRevision)
                {
                    var path = GetFileCache(crbm.Id);
                    using (var stream = _fileProvider.OpenRead(crbm))
                    {
                        using (var fileStream = new FileStream(path, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite))
                        {
                            stream.Seek(0, SeekOrigin.Begin);
                            stream.CopyTo(fileStream);
                        }
                    }

                    files.Add(path);   
                }
            }

            return files;
        }
    }
}
