/*
 * Builds solid storages over .sldbm files; when solids are disabled every public method returns
 * null. A fresh storage gets a new Guid and a newly created file. For an existing model part the
 * factory finds its child of type bim_modelPartSolids and that child's .sldbm file.
 * NewIfcSolidStorage falls back to a fresh storage when any step of that lookup comes up empty,
 * while GetIfcSolidStorage throws a distinct exception for each.
 */
using System.IO;
using System.Linq;
using log4net;
using Welletec.Pilot.BimServer.Process.Data;
using Welletec.Pilot.BimUtils.Exceptions;

namespace Welletec.Pilot.BimServer.Process.SolidStorage
{
    internal class IfcSolidStorageFactory : IIfcSolidStorageFactory
    {
        private readonly IDataSource _dataSource;
        private readonly IFileStorage _fileStorage;
        private readonly bool _useSolids;
        private readonly ILog _logger;

        public IfcSolidStorageFactory(IDataSource dataSource, IFileStorage fileStorage, bool useSolids, ILog logger)
        {
            _dataSource = dataSource;
            _fileStorage = fileStorage;
            _useSolids = useSolids;
            _logger = logger;
        }

        public IIfcSolidStorageWrapper NewIfcSolidStorage()
        {
            if (!_useSolids)
                return null;

            var id = Guid.NewGuid();
            var filename = _fileStorage.CreateFile(id, ".sldbm");
            return CreateSolidStorage(filename, id);
        }

        public IIfcSolidStorageWrapper NewIfcSolidStorage(Guid modelPartId)
        {
            if (!_useSolids)
                return null;

            var modelPartObject = IfcSolidDetectorUtils.GetModelPartObject(modelPartId, _dataSource);
            var modelPartSolidsType = _dataSource.GetType("bim_modelPartSolids");
            // FirstOrDefault yields a default child when none matches, so an empty ObjectId marks
            // a missing solids child.
            var modelPartSolidsChild = modelPartObject.Children.FirstOrDefault(c => c.TypeId == modelPartSolidsType.Id);

            if (modelPartSolidsChild.ObjectId == Guid.Empty)
                return NewIfcSolidStorage();

            var modelPartSolidsObject = _dataSource.GetObject(modelPartSolidsChild.ObjectId);
            if (modelPartSolidsObject == null)
                return NewIfcSolidStorage();

            var file = modelPartSolidsObject.ActualFileSnapshot.Files.FirstOrDefault(f => Path.GetExtension(f.Name) == ".sldbm");
            if (file == null)
                return NewIfcSolidStorage();

            // The existing file keeps its own id here, unlike GetIfcSolidStorage, which opens it
            // under a new one.
            var fileInfo = _fileStorage.OpenFile(file);
            return CreateSolidStorage(fileInfo.PhysicalPath, file.Id);
        }

        public IIfcSolidStorageWrapper GetIfcSolidStorage(Guid modelPartId)
        {
            if (!_useSolids)
                return null;

            var modelPartObject = IfcSolidDetectorUtils.GetModelPartObject(modelPartId, _dataSource);
            var modelPartSolidsType = _dataSource.GetType("bim_modelPartSolids");
            var modelPartSolidsChild = modelPartObject.Children.FirstOrDefault(c => c.TypeId == modelPartSolidsType.Id);

            // A missing child, missing object and missing .sldbm file each raise their own
            // exception type.
            if (modelPartSolidsChild.ObjectId == Guid.Empty)
                throw new SolidStorageNotFoundException(modelPartId);

            var modelPartSolidsObject = _dataSource.GetObject(modelPartSolidsChild.ObjectId);

            if (modelPartSolidsObject == null)
                throw new SolidInitializeException(modelPartId);

            var file = modelPartSolidsObject.ActualFileSnapshot.Files.FirstOrDefault(f => Path.GetExtension(f.Name) == ".sldbm");

            if (file == null)
                throw new SolidBuildingWasDisabledException(modelPartId);

            // The file is opened under a fresh Guid, and that Guid, not file.Id, is passed to the
            // wrapper.
            var id = Guid.NewGuid();
            var fileInfo = _fileStorage.OpenFile(file, id);
            return CreateSolidStorage(fileInfo.PhysicalPath, id);
        }

        private IIfcSolidStorageWrapper CreateSolidStorage(string databaseFilename, Guid fileId)
        {
            // Every storage is the database adapter wrapped in IfcSolidStorage and then in
            // SolidStorageFileCleaner, which also receives the file id and the file storage.
            return new SolidStorageFileCleaner(new IfcSolidStorage(new IfcSolidStorageDatabaseAdapter(databaseFilename), databaseFilename, _logger), fileId, _fileStorage);
        }
    }
}
