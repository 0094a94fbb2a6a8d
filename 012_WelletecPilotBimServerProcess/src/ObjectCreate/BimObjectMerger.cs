using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Welletec.Pilot.BimServer.Process.Data;
using Welletec.Pilot.BimUtils.Database.BimMergers;

namespace Welletec.Pilot.BimServer.Process.ObjectCreate
{
    /// <summary>
    /// Joins the ".bm" files of a model part's actual version, oldest first, into one local model
    /// database, as the viewer's snapshot cache does with 034's BimDatabaseMerger. Clean removes
    /// every local file it made.
    /// </summary>
    class BimObjectMerger : IBimObjectMerger
    {
        private readonly IFileStorage _fileStorage;
        private readonly IDataSource _dataSource;
        private readonly List<Guid> _localFiles = new List<Guid>();

        public BimObjectMerger(IFileStorage fileStorage, IDataSource dataSource)
        {
            _fileStorage = fileStorage;
            _dataSource = dataSource;
        }

        public string GetConsolidatedModelPart(Guid id)
        {
            var modelPart = _dataSource.GetObject(id);
            var files = modelPart.ActualFileSnapshot.Files
                .Where(f => Path.GetExtension(f.Name) == ".bm")
                .OrderBy(f => f.Created)
                .ToList();

            var mergedId = Guid.NewGuid();
            var mergedPath = _fileStorage.CreateFile(mergedId, ".bm");
            _localFiles.Add(mergedId);
            var merger = new BimDatabaseMerger();
            using (var writer = merger.ValidateCache(mergedPath, null))
            {
                foreach (var file in files)
                {
                    // Each version is downloaded under an id of its own, so the merge may delete it.
                    var copyId = Guid.NewGuid();
                    _localFiles.Add(copyId);
                    var copy = _fileStorage.OpenFile(file, copyId);
                    merger.Merge(copy.PhysicalPath, writer, null, true);
                }
                writer.CreateIndexes();
            }
            return mergedPath;
        }

        public void Clean()
        {
            foreach (var id in _localFiles)
                _fileStorage.DeleteFile(id);
            _localFiles.Clear();
        }
    }
}
