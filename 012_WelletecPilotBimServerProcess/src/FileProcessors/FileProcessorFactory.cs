/*
 * Chooses the processor for an incoming file by the file's kind and gives it dependencies that the
 * constructor builds once. Every processor from one factory gets the same settings reader, version
 * checker, solid storage factory and meshes directory. So all of them read settings through the
 * same reader and write meshes to the same directory. Point cloud processors get no solid storage
 * factory, because they keep no solids.
 */
using Welletec.Pilot.BimServer.Process.BimSettings;
using Welletec.Pilot.BimServer.Process.Data;
using Welletec.Pilot.BimServer.Process.ObjectCreate;
using log4net;

namespace Welletec.Pilot.BimServer.Process.FileProcessors
{
    class FileProcessorFactory : IFileProcessorFactory
    {
        private readonly IDataSource _dataSource;
        private readonly IFileStorage _fileStorage;
        private readonly IFileSearcher _fileSearcher;
        private readonly ILog _logger;
        private readonly VersionChecker _versionChecker;
        private readonly ISettingsReader _settingsReader;
        private readonly IBimParserFactory _bimParserFactory;
        private readonly ParserCore.Data.IBimSolidStorageFactory _bimSolidStorageFactory;

        private readonly string _saveMeshesDirectory;

        public FileProcessorFactory(IDataSource dataSource, IFileStorage fileStorage, IFileSearcher fileSearcher, ILog logger,
            IBimParserFactory bimParserFactory,
            ParserCore.Data.IBimSolidStorageFactory solidStorageFactory)
        {
            
            _dataSource = dataSource;
            _fileStorage = fileStorage;
            _fileSearcher = fileSearcher;
            _logger = logger;
            _bimSolidStorageFactory = solidStorageFactory;
            _bimParserFactory = bimParserFactory;
            _versionChecker = new VersionChecker(_fileSearcher);
            _settingsReader = new SettingsReader(_dataSource, new ServiceSettingsProvider(new SettingsFilenameProvider()));
            // The directory is resolved only at construction. Processors from this factory do not
            // see a later change to it.
            _saveMeshesDirectory = ProcessUtils.Instance.GetBimServerMeshesDirectory();
        }

        /// <summary>
        /// The checks run in the order IFC, solid, point cloud, and the first match wins. A file
        /// that passed more than one check would go to the earlier processor. Any other file gives
        /// null, and callers must handle that.
        /// </summary>
        public IFileProcessor GetFileProcessor(DataClasses.INFile file)
        {
            if (file.IsIfcFile())
                return new IfcFileProcessor(_fileStorage, _fileSearcher, _dataSource, _settingsReader, _bimParserFactory, _bimSolidStorageFactory, _saveMeshesDirectory);

            if (file.IsSolidFile())
                return new Other3DFileProcessor(_fileStorage, _fileSearcher, _dataSource, _settingsReader, _bimParserFactory, _bimSolidStorageFactory, _saveMeshesDirectory);

            if (file.IsPointCloudFile())
                return new PointCloudFileProcessor(_fileStorage, _fileSearcher, _dataSource, _settingsReader, _bimParserFactory, _saveMeshesDirectory);

            return null;
        }

        /// <summary>
        /// Returns the single instance made in the constructor, not a new one per call.
        /// </summary>
        public VersionChecker GetVersionChecker()
        {
            return _versionChecker;
        }
    }
}
