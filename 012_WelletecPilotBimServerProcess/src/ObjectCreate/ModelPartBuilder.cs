using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Welletec.Pilot.BimServer.ParserCloudPoints;
using Welletec.Pilot.BimServer.Process.Data;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.BimServer.Process.ObjectCreate
{
    /// <summary>
    /// Collects the files a processor writes for one model part (named after the source file, kept
    /// in the local file storage until the change is applied) and fills the model part's change with
    /// them, with the attributes of its storages and the strategy's own attributes.
    /// </summary>
    internal class ModelPartBuilder : IModelPartBuilder
    {
        private readonly IFileChangeInfo _changeInfo;
        private readonly IModelPartStrategy _strategy;
        private readonly IFileStorage _fileStorage;
        private readonly bool _isNew;
        private readonly List<INFile> _files = new List<INFile>();
        private readonly List<IBimAttributesProvider> _attributeProviders = new List<IBimAttributesProvider>();
        private readonly Dictionary<Guid, string> _localPaths = new Dictionary<Guid, string>();

        public ModelPartBuilder(INObject modelPart, IFileChangeInfo changeInfo, IModelPartStrategy strategy, IFileStorage fileStorage, bool isNew)
        {
            ModelPart = modelPart;
            _changeInfo = changeInfo;
            _strategy = strategy;
            _fileStorage = fileStorage;
            _isNew = isNew;
        }

        public INObject ModelPart { get; }

        public string CreateEmptyFile(string ext)
        {
            var id = Guid.NewGuid();
            var path = _fileStorage.CreateFile(id, ext);
            AddFile(id, path, GetFileName(ext), DateTime.UtcNow);
            return path;
        }

        public IBimObjectStorage CreateBimDatabaseFile(DateTime timeStamp)
        {
            var id = Guid.NewGuid();
            var path = _fileStorage.CreateFile(id, ".bm");
            AddFile(id, path, GetFileName(".bm"), timeStamp);
            var storage = new Data.BimObjectStorage.BimObjectStorage(path, timeStamp);
            _attributeProviders.Add(storage);
            return storage;
        }

        /// <summary>
        /// The octree goes to a ".cloudbm2" file; each chunk file the storage asks for is written
        /// beside it and added to the model part under the name it gives.
        /// </summary>
        public IPointCloudStorage CreatePointCloudStorageFile()
        {
            var path = CreateEmptyFile(".cloudbm2");
            var storage = new BinaryPointCloudStorage(path, (id, name, data) =>
            {
                var chunkPath = _fileStorage.CreateFile(id, Path.GetExtension(name));
                File.WriteAllBytes(chunkPath, data);
                AddFile(id, chunkPath, name, DateTime.UtcNow);
            });
            _attributeProviders.Add(storage);
            return storage;
        }

        public void CreateIndexBmFile(Guid fileId, DocumentInfo docInfo)
        {
            _files.Add(new DFile
            {
                Name = docInfo.Name ?? "",
                Body = new DFileBody
                {
                    Id = fileId,
                    Created = docInfo.CreationTimeUtc,
                    Accessed = docInfo.LastAccessTimeUtc,
                    Modified = docInfo.LastWriteTimeUtc
                }
            });
        }

        /// <summary>
        /// Adds the collected files that exist locally and sets the attributes; filesToDelete gets
        /// the ids of the local copies to remove once the change is applied.
        /// </summary>
        public void Fill(IObjectChangeBuilder builder, out List<Guid> filesToDelete)
        {
            filesToDelete = new List<Guid>();
            _strategy.FillAttributes(builder, _changeInfo);
            foreach (var provider in _attributeProviders)
                builder.SetAttributes(provider.GetAttributes());

            foreach (var file in _files)
            {
                // A file the processor created but never wrote (an empty solid storage, a parse that
                // failed) is left out.
                if (_localPaths.TryGetValue(file.Id, out var path) && (!File.Exists(path) || new FileInfo(path).Length == 0))
                    continue;
                builder.AddLocalFile(file.Id, file.Name, file.Created, file.Accessed, file.Modified, _fileStorage);
                filesToDelete.Add(file.Id);
            }
        }

        public void DropFilesIfExists()
        {
            foreach (var file in _files)
                _fileStorage.DeleteFile(file.Id);
        }

        public bool IsNew => _isNew;

        private void AddFile(Guid id, string path, string name, DateTime timeStamp)
        {
            _localPaths[id] = path;
            CreateIndexBmFile(id, new DocumentInfo(name, () => _fileStorage.Open(id), timeStamp, timeStamp, timeStamp));
        }

        private string GetFileName(string ext)
        {
            var name = string.IsNullOrEmpty(_changeInfo.FileName) ? ModelPart.Id.ToString() : _changeInfo.FileName;
            return Path.ChangeExtension(name, null) + ext;
        }
    }
}
