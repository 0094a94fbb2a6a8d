/*
 * Creates solid-storage objects backed by ".sldbm" database files. When solids are disabled, each
 * public method returns null. `NewBimSolidStorage()` always starts a fresh file. The model-part
 * overload reuses the part's stored file and falls back to a fresh one. `GetBimSolidStorage`
 * requires the stored file and throws a distinct exception for each missing link. Both model-part
 * methods set the storage's placement from the part's "bim_transformation" attribute.
 */
using System;
using System.IO;
using System.Linq;
using Welletec.Pilot.BimServer.Process.Data;
using Welletec.Pilot.BimServer.Process.CollisionDetector.Data;
using Welletec.Pilot.BimServer.ParserCore.Data;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimUtils.Database.BimSolidReaderWriter;
using Welletec.Pilot.BimUtils.Exceptions;
using Welletec.Pilot.DataClasses;
using IDataSource = Welletec.Pilot.BimServer.Process.Data.IDataSource;
using log4net;
using SolidStorageNotFoundException = Welletec.Pilot.BimUtils.Exceptions.SolidStorageNotFoundException;

namespace Welletec.Pilot.BimServer.Process.SolidStorage
{
    internal class BimSolidStorageFactory : IBimSolidStorageFactory
    {
        private readonly IDataSource _dataSource;
        private readonly IFileStorage _fileStorage;
        /// <summary>
        /// When false, every public method returns null, so callers must handle a null storage.
        /// </summary>
        private readonly bool _useSolids;
        private readonly ILog _logger;

        public BimSolidStorageFactory(IDataSource dataSource, IFileStorage fileStorage, bool useSolids
                                      , ILog logger)
        {
            _dataSource = dataSource;
            _fileStorage = fileStorage;
            _useSolids = useSolids;
            _logger = logger;
        }

        public IBimSolidStorage NewBimSolidStorage()
        {
            if (!_useSolids)
            {
                return null;
            }

            // A new file id names a new ".sldbm" file in file storage, and the database is opened
            // with `isNewDatabase` true.
            var fileId = Guid.NewGuid();
            var fileSolidStorage = _fileStorage.CreateFile(fileId, ".sldbm");
            return CreateSolidStorage(fileSolidStorage, fileId, true);
        }

        /// <summary>
        /// Reuses the solid file attached to the model part. An empty object id, a missing object
        /// or a snapshot without a ".sldbm" file each fall back to a fresh storage, which then gets
        /// no placement.
        /// </summary>
        public IBimSolidStorage NewBimSolidStorage(Guid modelPartId)
        {
            if (!_useSolids)
            {
                return null;
            }

            var modelPart = BimSolidStorageUtils.GetModelPartObject(modelPartId, _dataSource);
            // The solids child of the model part is found by matching its `TypeId` against the
            // "bim_modelPartSolids" type.
            var modelPartSolidsType = _dataSource.GetType("bim_modelPartSolids");
            var modelPartSolidsAttr = modelPart.Children.FirstOrDefault(c => c.TypeId == modelPartSolidsType.Id);
            var objectId = modelPartSolidsAttr.ObjectId;
            if (objectId == Guid.Empty)
            {
                return NewBimSolidStorage();
            }

            var solidStorageObject = _dataSource.GetObject(objectId);
            if (solidStorageObject is null)
            {
                return NewBimSolidStorage();
            }

            var solidStorageFile = solidStorageObject.ActualFileSnapshot.Files.FirstOrDefault(
                f => System.IO.Path.GetExtension(f.Name) == ".sldbm");
            if (solidStorageFile is null)
            {
                return NewBimSolidStorage();
            }

            // The stored file is opened under its own id, and the database is treated as existing
            // (`isNewDatabase` false).
            var fileInfo = _fileStorage.OpenFile(solidStorageFile);
            var bimSolidStorage = CreateSolidStorage(fileInfo.PhysicalPath, solidStorageFile.Id, false);
            var placement = GetTransformationFromAttributes(modelPart);
            bimSolidStorage.SetModelPartPlacement(placement);
            return bimSolidStorage;
        }

        /// <summary>
        /// Strict version of the model-part overload: an empty object id throws
        /// `SolidStorageNotFoundException`, a missing object `SolidInitializeException`, and no
        /// ".sldbm" file `SolidBuildingWasDisabledException`. A missing or deleted model part
        /// throws from `GetModelPartObject`.
        /// </summary>
        public IBimSolidStorage GetBimSolidStorage(Guid modelPartId)
        {
            if (!_useSolids)
            {
                return null;
            }

            var modelPart = BimSolidStorageUtils.GetModelPartObject(modelPartId, _dataSource);
            var modelPartSolidsType = _dataSource.GetType("bim_modelPartSolids");
            var modelPartSolidsAttr = modelPart.Children.FirstOrDefault(c => c.TypeId == modelPartSolidsType.Id);
            var objectId = modelPartSolidsAttr.ObjectId;
            if (objectId == Guid.Empty)
            {
                throw new SolidStorageNotFoundException(modelPartId);
            }

            var solidStorageObject = _dataSource.GetObject(objectId);
            if (solidStorageObject is null)
            {
                throw new SolidInitializeException(modelPartId);
            }

            var solidStorageFile = solidStorageObject.ActualFileSnapshot.Files.FirstOrDefault(f => System.IO.Path.GetExtension(f.Name) == ".sldbm");
            if (solidStorageFile is null)
            {
                throw new SolidBuildingWasDisabledException(modelPartId);
            }

            // Unlike the model-part overload of `NewBimSolidStorage`, the stored file is opened
            // under a freshly generated id, and that id is passed to the storage.
            var fileId = Guid.NewGuid();
            var fileInfo = _fileStorage.OpenFile(solidStorageFile, fileId);
            var bimSolidStorage = CreateSolidStorage(fileInfo.PhysicalPath, fileId, false);
            var placement = GetTransformationFromAttributes(modelPart);
            bimSolidStorage.SetModelPartPlacement(placement);
            return bimSolidStorage;
        }

        /// <summary>
        /// Wraps the database path in an adapter, telling it whether the database is new, and
        /// builds the storage on top of it with the shared logger.
        /// </summary>
        private IBimSolidStorage CreateSolidStorage(string databaseFilename, Guid fileId, bool isNewDatabase)
        {
            var adapter = new BimSolidStorageDatabaseAdapter(databaseFilename, isNewDatabase);
            return new Process.CollisionDetector.Data.BimSolidStorage(adapter, databaseFilename, _logger);
        }

        /// <summary>
        /// There are three outcomes. With no attribute, the result is `EmptyModelPartPlacement()`.
        /// With a null attribute value, it is a default-constructed `ModelPartPlacement`.
        /// Otherwise, it is the placement parsed from the attribute's text.
        /// </summary>
        private static ModelPartPlacement GetTransformationFromAttributes(INObject modelPartSource)
        {
            var modelPartPlacement = ModelPartPlacement.EmptyModelPartPlacement();

            if (modelPartSource.Attributes.TryGetValue("bim_transformation", out var t))
            {
                if (t is null)
                {
                    return new ModelPartPlacement();
                }
                using (TextReader reader = new StringReader(t.ToString()))
                {
                    modelPartPlacement = (ModelPartPlacement)ModelPartPlacement.Serializer.Deserialize(reader);
                }
            }

            return modelPartPlacement;
        }
    }
}
