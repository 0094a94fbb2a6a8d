using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.BimServer.Process.Data;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.BimServer.Process.ObjectCreate
{
    /// <summary>
    /// Creates and edits the BIM objects of a coordination model (the model itself, model parts and
    /// their solids) on one modifier; edits are queued and sent only by Apply.
    /// </summary>
    class BimObjectModifier : IBimObjectModifier
    {
        private const string ReprocessingReason = "Reprocessing";
        private readonly IModifier _modifier;
        private readonly IDataSource _source;
        private readonly IFileStorage _fileStorage;
        private readonly List<ModelPartBuilder> _modelParts = new List<ModelPartBuilder>();
        private readonly List<Guid> _localFiles = new List<Guid>();

        public BimObjectModifier(IModifier modifier, IDataSource source, IFileStorage fileStorage)
        {
            _modifier = modifier;
            _source = source;
            _fileStorage = fileStorage;
        }

        /// <summary>
        /// Creates a coordination model in the project and waits until the server has applied it.
        /// </summary>
        public async Task<Guid> CreateCoordinationModelAsync(INObject parent)
        {
            var type = _source.GetType("bim_coordinationModel");
            var id = Guid.NewGuid();
            _modifier.CreateObject(id, parent.Id, type.Id)
                .SetAttribute("name", type.Title);
            await _source.WaitChangeSetAsync(_modifier.Apply());
            return id;
        }

        /// <summary>
        /// A new model part of the strategy's type in the coordination model, fed by the source file
        /// (relation SourceFiles from the file to the part, as CoordinationModelService looks it up).
        /// </summary>
        public IModelPartBuilder CreateModelPart(IFileChangeInfo changeInfo, IModelPartStrategy modelPartStrategy)
        {
            var id = Guid.NewGuid();
            var parentId = changeInfo.CoordinationModel?.Id ?? changeInfo.IfcObject.ParentId;
            var builder = _modifier.CreateObject(id, parentId, modelPartStrategy.ModelPartType.Id)
                .SetAttribute("name", changeInfo.FileName ?? changeInfo.IfcObject.GetObjectName());
            _modifier.AddRelation(changeInfo.IfcObject.Id, id, RelationType.SourceFiles, null);
            var modelPart = new ModelPartBuilder(builder.GetNewObject(), changeInfo, modelPartStrategy, _fileStorage, true);
            _modelParts.Add(modelPart);
            return modelPart;
        }

        public IModelPartBuilder EditModelPart(IFileChangeInfo changeInfo, IModelPartStrategy modelPartStrategy)
        {
            var modelPart = new ModelPartBuilder(changeInfo.ModelPart, changeInfo, modelPartStrategy, _fileStorage, false);
            _modelParts.Add(modelPart);
            return modelPart;
        }

        /// <summary>
        /// Replaces the model part by a new, empty one of the same type, name and place: the source
        /// files are related to the new part and the old one goes to the recycle bin.
        /// </summary>
        public async Task RecreateModelPartAsync(INObject source)
        {
            var id = Guid.NewGuid();
            _modifier.CreateObject(id, source.ParentId, source.TypeId)
                .SetAttributes(source.Attributes.Where(a => a.Key == "name"));
            var sourceFiles = source.Relations.Where(r => r.Type == RelationType.SourceFiles).Select(r => r.TargetId).Distinct().ToList();
            foreach (var fileId in sourceFiles)
            {
                _modifier.EditObject(fileId).RemoveRelations(new[] { source.Id }, RelationType.SourceFiles);
                _modifier.AddRelation(fileId, id, RelationType.SourceFiles, null);
            }
            _modifier.EditObject(source.Id)
                .RemoveRelations(sourceFiles, RelationType.SourceFiles)
                .SetState(ObjectState.InRecycleBin);
            await _source.WaitChangeSetAsync(_modifier.Apply());
        }

        /// <summary>
        /// Fills every model part's change and sends them in one changeset; when final
        /// (a rebuild) an edited part starts a new version and its old files are dropped. The local
        /// copies are deleted once the server has taken the change.
        /// </summary>
        public void Apply(bool isFinal = false)
        {
            var filesToDelete = new List<Guid>(_localFiles);
            foreach (var modelPart in _modelParts)
            {
                var builder = _modifier.EditObject(modelPart.ModelPart.Id);
                if (isFinal && !modelPart.IsNew)
                {
                    builder.CreateSnapshot(ReprocessingReason);
                    foreach (var file in modelPart.ModelPart.ActualFileSnapshot.Files)
                        builder.DeleteFile(file.Id);
                }
                modelPart.Fill(builder, out var files);
                filesToDelete.AddRange(files);
            }

            var changesetId = _modifier.Apply();
            _source.WaitChangeSetAsync(changesetId).Wait();
            foreach (var id in filesToDelete)
                _fileStorage.DeleteFile(id);
            _modelParts.Clear();
            _localFiles.Clear();
        }

        /// <summary>
        /// The solids go to the model part's child of type bim_modelPartSolids (created when the part
        /// has none), replacing its ".sldbm" file.
        /// </summary>
        public void AddSolidsToModelPart(INObject modelPart, string solidsFilename)
        {
            var solidsType = _source.GetType("bim_modelPartSolids");
            var child = modelPart.Children.FirstOrDefault(c => c.TypeId == solidsType.Id);
            IObjectChangeBuilder builder;
            if (child == null || child.ObjectId == Guid.Empty || _source.GetObject(child.ObjectId) == null)
            {
                builder = _modifier.CreateObject(Guid.NewGuid(), modelPart.Id, solidsType.Id);
            }
            else
            {
                var solids = _source.GetObject(child.ObjectId);
                builder = _modifier.EditObject(solids.Id);
                foreach (var old in solids.ActualFileSnapshot.Files.Where(f => Path.GetExtension(f.Name) == ".sldbm"))
                    builder.DeleteFile(old.Id);
            }

            var id = Guid.NewGuid();
            File.Copy(solidsFilename, _fileStorage.CreateFile(id, ".sldbm"), true);
            var now = DateTime.UtcNow;
            builder.AddLocalFile(id, Path.ChangeExtension(modelPart.GetObjectName(), null) + ".sldbm", now, now, now, _fileStorage);
            _localFiles.Add(id);
        }

        /// <summary>
        /// Stored as the XML that BimSolidStorageFactory reads back from "bim_transformation".
        /// </summary>
        public void AddPlacement(INObject modelPart, ModelPartPlacement placement)
        {
            using (var writer = new StringWriter())
            {
                ModelPartPlacement.Serializer.Serialize(writer, placement);
                _modifier.EditObject(modelPart.Id).SetAttribute("bim_transformation", writer.ToString());
            }
        }

        /// <summary>
        /// Zips the search index directory into a ".indexzbm2" file named after the model file and
        /// replaces the part's previous index with it.
        /// </summary>
        public void AddIndexToModelPart(INObject modelPart, string fileName, DateTime timeStamp, string indexDirectory)
        {
            if (string.IsNullOrEmpty(indexDirectory) || !Directory.Exists(indexDirectory))
                return;

            var zipFileId = Guid.NewGuid();
            var zipFile = _fileStorage.CreateFile(zipFileId, ".indexzbm2");
            File.Delete(zipFile);
            ZipFile.CreateFromDirectory(indexDirectory, zipFile, CompressionLevel.Fastest, false);

            var builder = _modifier.EditObject(modelPart.Id);
            var oldIndexFile = modelPart.ActualFileSnapshot?.Files.FirstOrDefault(x =>
                x.Name.Contains(".indexzbm2") || x.Name.Contains(".indexbm"));
            if (oldIndexFile != null)
                builder.DeleteFile(oldIndexFile.Id);

            builder.AddLocalFile(zipFileId, Path.ChangeExtension(fileName, null) + ".indexzbm2", timeStamp, timeStamp, timeStamp, _fileStorage);
            _localFiles.Add(zipFileId);
        }
    }
}
