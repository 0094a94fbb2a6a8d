/*
 * Rebuilds the search index of every model part in a coordination model and stores it on the part
 * as a zipped ".indexzbm2" file. Part ids come from direct model parts plus the targets of
 * shortcuts. Parts without a ".bm" database file are skipped. For each remaining part, the
 * consolidated database is read, and its nodes, attributes and node-parent context are written by
 * a ModelPartSearchIndexer into a fresh temp directory. AddIndexToModelPart zips that directory,
 * replaces any earlier index file on the part and applies the edit. A finally block deletes the
 * temp directories and cleans the object merger even if a part throws.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Welletec.Pilot.Bim.Search.Indexer;
using Welletec.Pilot.BimServer.ParserIfc.IfcParsingContext;
using Welletec.Pilot.BimServer.Process.Data;
using Welletec.Pilot.BimServer.Process.ObjectCreate;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimUtils.Database;
using Welletec.Pilot.BimUtils.Tools;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using DataTable = System.Data.DataTable;

namespace Welletec.Pilot.BimServer.Process.MetadataUpdater.ModelVersions
{
    class ModelMetadataVersionUpdaterV12 : IModelMetadataVersionUpdater
    {
        private readonly IDataSource _dataSource;
        private readonly IFileStorage _fileStorage;
        private readonly ICoordinationModelService _coordinationModelService;
        private readonly INType _modelPartType;
        private readonly INType _other3dModelType;
        private readonly INType _shortCutType;

        public ModelMetadataVersionUpdaterV12(IDataSource dataSource, IFileStorage fileStorage, ICoordinationModelService coordinationModelService)
        {
            _dataSource = dataSource;
            _fileStorage = fileStorage;
            _coordinationModelService = coordinationModelService;
            // The three types are looked up once here; Update does nothing if any of them is not
            // found.
            _modelPartType = _dataSource.GetType("bim_modelPart");
            _shortCutType = _dataSource.GetType("Shortcut_E67517F1-93F5-4756-B651-133B816D43C8");
            _other3dModelType = _dataSource.GetType("bim_modelPart_other3Dmodel");
        }

        public void Update(INObject coordinationModel)
        {
            if (_modelPartType == null || _other3dModelType == null || _shortCutType == null)
                return;

            var modelPartIds = GetModelPartsIds(_dataSource, _coordinationModelService, coordinationModel, _modelPartType.Id, _other3dModelType.Id,  _shortCutType.Id);
            if (!modelPartIds.Any())
                return;

            var objects = _dataSource.GetObjects(modelPartIds);
            
            var processUtils = new ProcessUtils();
            var tempDirectories = new List<string>();
            
            var objectMerger = new BimObjectMerger(_fileStorage, _dataSource);
            try
            {
                foreach (var modelPart in objects)
                {
                    // Only parts with a ".bm" file are indexed. AddIndexToModelPart depends on
                    // this check, because it calls First with the same condition and would throw
                    // without it.
                    if (modelPart.ActualFileSnapshot.Files.FirstOrDefault(x => x.Name.EndsWith(".bm")) == null)
                        continue;

                    using var modelPartDatabaseReader = new ModelPartDatabaseReader(objectMerger.GetConsolidatedModelPart(modelPart.Id), null);
                    
                    // Each part gets its own uniquely named directory. It is recorded before
                    // indexing starts, so the finally block removes it even if indexing throws.
                    var tempDirectory = Path.Combine(processUtils.GetBimServerTempDirectory(), Guid.NewGuid().ToString());
                    Directory.CreateDirectory(tempDirectory);
                    tempDirectories.Add(tempDirectory);

                    // Maps each node Guid to its parent Guid and leaves root nodes out.
                    // Dictionary.Add throws if a node Guid appears twice.
                    var searchParentDict = new Dictionary<Guid, Guid>();
                    using (var indexer = new ModelPartSearchIndexer(tempDirectory, modelPart.Id))
                    {
                        foreach (var ifcNode in modelPartDatabaseReader.GetAllUniqueNodes())
                        {
                            var properties = IndexUtils.GetCommonProperties(ifcNode, modelPart.Id, modelPart.GetObjectName());
                            indexer.IndexProperties(ifcNode.Guid, new[] { properties });
                            if (ifcNode.ParentGuid != Guid.Empty)
                                    searchParentDict.Add(ifcNode.Guid, ifcNode.ParentGuid);
                        }

                        foreach (var item in modelPartDatabaseReader.GetAllUniqueAttributes())
                        {
                            indexer.IndexProperties(item.Key, item.Value);
                        }

                        // The parent map is indexed after all nodes and attributes. The using
                        // block ends before zipping, so the indexer is disposed before its
                        // directory is read.
                        BimParsingContext.IndexContext(indexer, searchParentDict);
                    }

                    AddIndexToModelPart(modelPart, tempDirectory, _fileStorage, _dataSource);
                    
                }
            }
            finally
            {
                foreach (var tempDirectory in tempDirectories)
                {
                    if(Directory.Exists(tempDirectory))
                        Directory.Delete(tempDirectory, true);
                }
                objectMerger.Clean();
            }
        }

        public static void AddIndexToModelPart(INObject modelPart, string indexDirectory, IFileStorage fileStorage, IDataSource dataSource)
        {
            // The zip is first written to a file-storage entry under this id; that entry is
            // deleted after the edit is applied.
            var zipFileId = Guid.NewGuid();
            var zipFile = fileStorage.CreateFile(zipFileId, ".indexzbm2");

            var dbFile = modelPart.ActualFileSnapshot.Files.First(x => x.Name.EndsWith(".bm"));
            // All three timestamps of the index file copy the database file's Modified time.
            var timeStamp = dbFile.Modified;

            ZipFile.CreateFromDirectory(indexDirectory, zipFile, CompressionLevel.Fastest, false);

            // The index takes the database file's name with its extension swapped, so "part.bm"
            // becomes "part.indexzbm2".
            var doc = new DocumentInfo(Path.ChangeExtension(dbFile.Name, null) + ".indexzbm2", () => fileStorage.Open(zipFileId), timeStamp, timeStamp, timeStamp);

            // Only the first file whose name contains either index extension is deleted; any
            // further matches are kept.
            var oldIndexFile = modelPart.ActualFileSnapshot.Files.FirstOrDefault(x =>
                x.Name.Contains(".indexzbm2") || x.Name.Contains(".indexbm"));

            var modifier = dataSource.GetModifier();
            var builder = modifier.EditObject(modelPart.Id);

            if (oldIndexFile != null)
            {
                builder.DeleteFile(oldIndexFile.Id);
            }

            var indexModelIndexZipFile = CreateIndexBmFile(zipFileId, doc);

            var fileSaver = builder.AddLocalFile(indexModelIndexZipFile.Id, indexModelIndexZipFile.Name, indexModelIndexZipFile.Created,
                indexModelIndexZipFile.Accessed, indexModelIndexZipFile.Modified, fileStorage);

            // The index file gets the same creator as the database file it was built from.
            fileSaver.Dto.CreatorId = dbFile.CreatorId;
            modifier.Apply();

            fileStorage.DeleteFile(zipFileId);
        }

        static INFile CreateIndexBmFile(Guid fileId, IDocumentInfo docInfo)
        {
            // A null document name becomes an empty string.
            return new DFile
            {
                Name = docInfo.Name ?? "",
                Body = new DFileBody
                {
                    Id = fileId,
                    Created = docInfo.CreationTimeUtc,
                    Accessed = docInfo.LastAccessTimeUtc,
                    Modified = docInfo.LastWriteTimeUtc
                }
            };
        }

        /// <summary>
        /// Returns ids of model parts of either given type, both direct ones and those reached
        /// through shortcuts whose target has one of those types. Union drops duplicates, so a part
        /// that is linked directly and through a shortcut appears once. For example, direct {A, B}
        /// plus shortcut targets A and a document of another type gives {A, B}.
        /// </summary>
        public static Guid[] GetModelPartsIds(IDataSource dataSource, ICoordinationModelService coordinationModelService, INObject coordinationModel, int modelPartId, int other3dModelTypeId, int shortCutTypeId)
        {
            var sourceIds = coordinationModelService.GetAllModelParts(coordinationModel.Id, new List<int> { shortCutTypeId });
            var resultIds = coordinationModelService.GetAllModelParts(coordinationModel.Id, new List<int> { modelPartId, other3dModelTypeId });
            // With no shortcuts, the direct part ids are returned unchanged.
            if (!sourceIds.Any()) return resultIds.ToArray();


            var shortCutObjects = sourceIds.Select(x => dataSource.GetObject(x)).ToList();
            var shortCutTargetObjects = dataSource.GetObjects(shortCutObjects.Select(CoordinationModelService.GetTargetId).ToArray());
            return resultIds.Union(shortCutTargetObjects.Where(x => modelPartId == x.TypeId || other3dModelTypeId == x.TypeId)
                .Select(y => y.Id))
                .ToArray();
        }
    }
}
