/*
 * Turns a stored general 3D file into a model part. It resolves the file's change info, opens or
 * creates the model part, and runs the other-3D parser into a model database file and a solid
 * storage. It then saves the solids and an index to the model part. A progress callback forwards
 * parser stages to the listener and cancels the parser when the listener asks for it. Saving
 * happens only after a run with no error and no cancellation, and the solid file, the index
 * directory and the builder files are removed afterwards either way. SolidModelPartStrategy
 * supplies the model part type and records the source file's MD5 as an attribute.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Welletec.Pilot.BimConverters.Core.ServerOperations;
using Welletec.Pilot.Bim.ParserInterfaces;
using Welletec.Pilot.BimServer.Process.BimSettings;
using Welletec.Pilot.BimServer.Process.Data;
using Welletec.Pilot.BimServer.Process.Extensions;
using Welletec.Pilot.BimServer.Process.ObjectCreate;
using Welletec.Pilot.BimServer.ParserCore;
using Welletec.Pilot.BimServer.ParserCore.Data;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using log4net;

namespace Welletec.Pilot.BimServer.Process.FileProcessors
{
    internal class Other3DFileProcessor : IFileProcessor
    {
        private readonly IFileStorage _fileStorage;
        private readonly IFileSearcher _fileSearcher;
        private readonly IDataSource _dataSource;
        private readonly ISettingsReader _settingsReader;
        private readonly string _saveMeshesDirectory;
        private readonly IBimParserFactory _bimParserFactory;
        private readonly IBimSolidStorageFactory _bimSolidStorageFactory;

        public Other3DFileProcessor(IFileStorage fileStorage, IFileSearcher fileSearcher, IDataSource dataSource, ISettingsReader settingsReader, 
                                    IBimParserFactory bimParserFactory, IBimSolidStorageFactory bimSolidStorageFactory, string saveMeshesDirectory)
        {
            _fileStorage = fileStorage;
            _fileSearcher = fileSearcher;
            _dataSource = dataSource;
            _settingsReader = settingsReader;
            _saveMeshesDirectory = saveMeshesDirectory;
            _bimParserFactory = bimParserFactory;
            _bimSolidStorageFactory = bimSolidStorageFactory;
        }

        /// <summary>
        /// Processing from explicit paths is only implemented for IFC files (as for point clouds).
        /// </summary>
        public void ProcessFile(ProcessType processType, IFileChangeInfo fileChangeInfo, CancellationToken cancellationToken, IFileProcessorListener listener, IBimPathManager pathManager, string newIfcPath,
            string oldIfcPath, ILog logger)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Запускает процессинг файла general-3d модели
        /// </summary>
        /// <param name="processType"></param>
        /// <param name="fileObject"></param>
        /// <param name="cancellationToken"></param>
        /// <param name="listener"></param>
        /// <param name="pathManager"></param>
        /// <param name="logger"></param>
        /// <exception cref="ArgumentException"></exception>
        public void ProcessFile(ProcessType processType, INObject fileObject, CancellationToken cancellationToken, IFileProcessorListener listener,
                                IBimPathManager pathManager, ILog logger)
        {
            // Change info and the opened file are both required. A null from either lookup throws
            // before any model-part builder exists, so nothing has to be cleaned up yet.
            var changeInfo = _fileSearcher.GetFile(fileObject) ?? throw new ArgumentException(nameof(fileObject));
            logger.InfoFormat("Processing coordination model: {0}", changeInfo.CoordinationModel.Id);
            var fileInfo = _fileStorage.OpenFile(changeInfo.IfcFile);
            if (fileInfo == null) throw new ArgumentException(nameof(fileInfo));
            // The project, the coordination model and the file object are validated in this order,
            // ending with a non-empty file. The model part is validated only when one already
            // exists.
            changeInfo.HasProject().ProjectIsAlive().HasCoordinationModel().CoordinationModelIsAlive().HasIfcObject().IfcObjectIsAlive().IfcFileHasNonZeroSize();
            if (changeInfo.ModelPart != null)
                changeInfo.ModelPartIsAlive();
            IBimObjectModifier builder = _dataSource.GetBimModifier();
            var editStrategy = new SolidModelPartStrategy(_dataSource);
            // An existing model part is edited in place. Without one, a new part of the other-3D
            // type is created. Either way the strategy fills in the MD5 attribute.
            var modelPartBuilder =
                changeInfo.ModelPart != null 
                    ? builder.EditModelPart(changeInfo, editStrategy) 
                    : builder.CreateModelPart(changeInfo, editStrategy);
            // The same timestamp names the database file and is later passed to
            // AddIndexToModelPart, so both refer to one processing run.
            var timestamp = DateTime.UtcNow;
            string solidDatabaseFileName;
            var parsingArguments = new Other3dModelParsingArguments();
            // A fresh solid storage is used for Rebuild or Create, or when there is no model part
            // yet. Any other process type opens the storage tied to the existing model part's id.
            using (var databaseFile = modelPartBuilder.CreateBimDatabaseFile(timestamp))
            using (var solidDatabase = processType == ProcessType.Rebuild || processType == ProcessType.Create ||
                                        changeInfo.ModelPart == null
                       ? _bimSolidStorageFactory.NewBimSolidStorage()
                       : _bimSolidStorageFactory.NewBimSolidStorage(changeInfo.ModelPart.Id))
            using (var parser = _bimParserFactory.GetOther3DParser())
            {
                databaseFile.InitTransaction();
                solidDatabase.InitTransaction();
                // The file name is captured here because the storage is disposed at the end of the
                // using block, and the name is still needed for saving and deletion afterwards.
                solidDatabaseFileName = solidDatabase.DatabaseFileName;
                FillParserSettings(parser, changeInfo);
                // This must follow FillParserSettings, which sets SettingsSourceObjectId on the
                // parser.
                listener.SetSettingsSource(parser.SettingsSourceObjectId);
                var progress = new BimProgress(x =>
                {
                    // A pending cancellation cancels the parser through the first tuple item and
                    // skips the progress report for that tick.
                    if (listener.CancellationRequested())
                    {
                        x.Item1.Cancel();
                        return;
                    }
                    listener.ChangeProgress(x.Item2.Stage, x.Item2.Progress);
                    // An Error stage reported with an exception marks the listener as failed,
                    // which later blocks saving even though no exception reaches the catch below.
                    if (x.Item2.Stage == ServerOperationStatus.Error && x.Item2.RuntimeException != null)
                    {
                        listener.SetErrorStatus(x.Item2.RuntimeException);
                    }
                });
                try
                {
                    parsingArguments
                        .WithFilePath(fileInfo.PhysicalPath)
                        .WithFileName(changeInfo.IfcFile.Name)
                        .WithFileId(changeInfo.IfcFile.Id)
                        .WithModelPartId(modelPartBuilder.ModelPart.Id)
                        .WithModelPartName(modelPartBuilder.ModelPart.GetObjectName())
                        .WithIndexDirectory(Path.Combine(ProcessUtils.Instance.GetBimServerTempDirectory(),
                            $"{Guid.NewGuid()}"));
                    var provider = new BimDataProvider()
                        .WithBMStorage(databaseFile)
                        .WithSLDBMStorage(solidDatabase);
                    parser.Parse(parsingArguments, provider, progress, pathManager, logger);
                }
                catch (Exception e)
                {
                    listener.SetErrorStatus(e);
                    // Marking both storages as Canceled before they are disposed is how a failed
                    // parse is flagged to them.
                    databaseFile.Canceled = true;
                    solidDatabase.Canceled = true;
                }
                finally
                {
                    // The stored source file is deleted whether parsing succeeded, failed or was
                    // cancelled.
                    _fileStorage.DeleteFile(changeInfo.IfcFile.Id);
                }
            }
            // Saving happens only when no error status was set, whether it came from the catch
            // block or from a progress report, and the operation was not cancelled.
            if (listener.GetCurrentOperationStatus() != ServerOperationStatus.Error && !listener.CancellationRequested())
            {
                listener.ChangeStatus(ServerOperationStatus.SavingToServer);
                // Solids are added only when the storage actually produced a file on disk. The
                // index is added in every successful run.
                if (solidDatabaseFileName != string.Empty && File.Exists(solidDatabaseFileName))
                {
                    builder.AddSolidsToModelPart(modelPartBuilder.ModelPart, solidDatabaseFileName);
                }
                builder.AddIndexToModelPart(modelPartBuilder.ModelPart, changeInfo.FileName,
                    timestamp, parsingArguments.IndexDirectory);
                // The flag passed to Apply is true only for a rebuild.
                builder.Apply(processType == ProcessType.Rebuild);
                listener.ChangeStatus(ServerOperationStatus.Done);
            }
            // Cleanup runs whether or not saving took place.
            ProcessUtils.RemoveFileSafe(solidDatabaseFileName, logger);
            if (!string.IsNullOrWhiteSpace(parsingArguments.IndexDirectory) && Directory.Exists(parsingArguments.IndexDirectory))
            {
                Directory.Delete(parsingArguments.IndexDirectory, true);
            }
            modelPartBuilder.DropFilesIfExists();
        }

        /// <summary>
        /// Loads parser settings for the coordination model, or for a linked source object, and
        /// copies the mesh, profile, optimization and tessellation parameters onto the parser. It
        /// also sets the mesh output directory and the settings source id.
        /// </summary>
        private void FillParserSettings(IBimParser parser, IFileChangeInfo fileChangeInfo)
        {
            var projectId = fileChangeInfo.CoordinationModel.Id;
            var changeFileObject = fileChangeInfo.IfcObject;
            // A file modified from another file reads its settings from the first LinkedTo
            // relation target instead of the coordination model.
            if (changeFileObject.Relations.Any(r => r.Type == RelationType.LinkedTo))
                projectId = changeFileObject.Relations.First(r => r.Type == RelationType.LinkedTo).TargetId;
            var settings = _settingsReader.ReadParserSettings(projectId);
            var optimizationSettings = settings.OptimizationSettings;
            _settingsReader.ReadServiceSettings();
            parser.MeshSimplificationParams = settings.MeshProcessorSettings.ToMeshSimplificationParams();
            parser.BarSimplificationParams = optimizationSettings.ProfileOptimizationSettings.ToBarSimplificationParams();
            parser.OptimizationParams = optimizationSettings.ToOptimizationParams();
            parser.TessellationOptimizationParams = optimizationSettings.TessellationOptimizationSettings.ToTessellationOptimizationParams();
            parser.SaveMeshesDirectory = _saveMeshesDirectory;
            // ProcessFile reads this value back and reports it to the listener as the settings
            // source.
            parser.SettingsSourceObjectId = settings.SettingsSource;
        }
    }

    /// <summary>
    /// Model-part strategy used for other-3D files. It fixes the model part type and records the
    /// source file's checksum.
    /// </summary>
    internal class SolidModelPartStrategy : IModelPartStrategy
    {
        public SolidModelPartStrategy(IDataSource storage)
        {
            // The type is looked up by name once, when the strategy is built.
            ModelPartType = storage.GetType("bim_modelPart_other3Dmodel");
        }

        public INType ModelPartType { get; }

        public void FillAttributes(IObjectChangeBuilder modelPartBuilder, IFileChangeInfo fileInfo)
        {
            // The file's MD5 is stored as a string attribute on the model part.
            modelPartBuilder.SetAttribute("last_processed_md5", Md5Converter.ConvertToString(fileInfo.IfcFile.Md5));
        }
    }
}
