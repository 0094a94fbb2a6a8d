using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.BimViewer.Data.BimModelSource
{
    /// <summary>
    /// Builds a model part's snapshots and their versions from its file snapshots: every file of the
    /// part's extension is a version, oldest first. A snapshot after the first starts with a rebuild
    /// (the BIM server reprocesses a part into a new snapshot); later files of a snapshot are
    /// updates. The version's source file is the part's related source file.
    /// </summary>
    internal class ModelPartVersionBuilder
    {
        private readonly IDataObject _source;
        private readonly IObjectsRepository _repository;
        private readonly string _fileExtension;

        public ModelPartVersionBuilder(IDataObject source, IObjectsRepository repository, string fileExtension)
        {
            _source = source;
            _repository = repository;
            _fileExtension = fileExtension;
        }

        public List<BimModelPartSnapshotContext> BuildVersions()
        {
            var snapshots = new List<BimModelPartSnapshotContext>();
            var fileSnapshots = _source.PreviousFileSnapshots.Concat(new[] { _source.ActualFileSnapshot })
                .Where(x => x != null)
                .OrderBy(x => x.Created);
            foreach (var fileSnapshot in fileSnapshots)
                FillSnapshotVersions(fileSnapshot, snapshots, snapshots.Any());

            return snapshots;
        }

        public void FillSnapshotVersions(IFilesSnapshot fileSnapshot, List<BimModelPartSnapshotContext> snapshots, bool startsWithRebuild)
        {
            var files = fileSnapshot.Files.Where(IsVersionFile).OrderBy(x => x.Created).ToList();
            if (!files.Any())
                return;

            var creator = _repository.GetPerson(fileSnapshot.CreatorId);
            var versions = files.Select((file, i) => CreateFileVersion(file, creator, startsWithRebuild && i == 0)).ToList();
            snapshots.Add(new BimModelPartSnapshotContext().WithVersions(versions).WithCreated(fileSnapshot.Created));
        }

        public FileVersion CreateFileVersion(IFile file, bool isRebuild)
        {
            return CreateFileVersion(file, _repository.GetPerson(_source.ActualFileSnapshot.CreatorId), isRebuild);
        }

        private FileVersion CreateFileVersion(IFile file, IPerson creator, bool isRebuild)
        {
            return new FileVersion
            {
                ModelPartId = _source.Id,
                File = file,
                Creator = creator,
                SourceFileId = _source.RelatedSourceFiles.FirstOrDefault(),
                IsRebuild = isRebuild
            };
        }

        private bool IsVersionFile(IFile file)
        {
            return string.Equals(Path.GetExtension(file.Name), _fileExtension, StringComparison.OrdinalIgnoreCase);
        }
    }
}
