/*
 * Turns an IFC file into a model part. It first checks the file's project, coordination model and
 * IFC object, then creates or edits the model part. It parses the IFC into an object database and
 * a solid database, then adds the solids and a search index to the model part and applies the
 * change. A full parse runs when there is no usable previous file or on Rebuild; otherwise a delta
 * parse compares the new file with the previous one. Progress, cancellation and errors flow
 * through the listener, and the commit happens only when the operation is neither in Error nor
 * cancelled. The temporary solid file, the index directory and the model part files are removed
 * after both successful and failed parses.
 */
using System;
using System.Linq;
using System.IO;
using System.Threading;
using Welletec.Pilot.BimConverters.Core.ServerOperations;
using Welletec.Pilot.Bim.ParserInterfaces;
using Welletec.Pilot.BimServer.Process.BimSettings;
using Welletec.Pilot.BimServer.Process.Data;
using Welletec.Pilot.BimServer.Process.ObjectCreate;
using Welletec.Pilot.BimServer.ParserCore;
using Welletec.Pilot.BimServer.ParserCore.Data;
using log4net;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimUtils.SettingsData;

namespace Welletec.Pilot.BimServer.Process.FileProcessors
{
    class IfcFileProcessor : IFileProcessor
    {
        private readonly IFileStorage _fileStorage;
        private readonly IFileSearcher _fileSearcher;
        private readonly IDataSource _dataSource;
        private readonly ISettingsReader _settingsReader;
        private readonly IBimSolidStorageFactory _bimSolidStorageFactory;
        private readonly IBimParserFactory _bimParserFactory;

        private readonly string _saveMeshesDirectory;

        public IfcFileProcessor(IFileStorage fileStorage, IFileSearcher fileSearcher, IDataSource dataSource, ISettingsReader settingsReader,
            IBimParserFactory bimParserFactory, IBimSolidStorageFactory bimSolidStorageFactory, string saveMeshesDirectory)
        {
            _bimSolidStorageFactory = bimSolidStorageFactory;
            _bimParserFactory = bimParserFactory;
            _fileStorage = fileStorage;
            _fileSearcher = fileSearcher;
            _dataSource = dataSource;
            _settingsReader = settingsReader;
            _saveMeshesDirectory = saveMeshesDirectory;
        }

        /// <summary>
        /// Entry point from a file object. It looks up the change info and opens the stored IFC
        /// file. Stored files are deleted only after ProcessIfcFile returns; if it throws, they
        /// stay.
        /// </summary>
        public void ProcessFile(ProcessType processType, INObject fileObject, CancellationToken cancellationToken, IFileProcessorListener listener,
            IBimPathManager pathManager, ILog logger)
        {
            var fileChangeInfo = _fileSearcher.GetFile(fileObject);
            if (fileChangeInfo == null) throw new ArgumentException(nameof(fileObject));
            var ifcFileInfo = _fileStorage.OpenFile(fileChangeInfo.IfcFile);
            if (ifcFileInfo == null) throw new ArgumentException(nameof(ifcFileInfo));

            // True when the previous file is null or has Size 0. Only a previous file with content
            // is opened and passed on, which allows a delta parse.
            if ((fileChangeInfo.IfcPreviousFile != null && fileChangeInfo.IfcPreviousFile.Size == 0) ||
                fileChangeInfo.IfcPreviousFile == null)
            {
                ProcessIfcFile(processType, fileChangeInfo, ifcFileInfo.PhysicalPath, null, listener, pathManager, cancellationToken, logger);
            }
            else
            {
                var ifcPreviousFileInfo = _fileStorage.OpenFile(fileChangeInfo.IfcPreviousFile);
                ProcessIfcFile(processType, fileChangeInfo, ifcFileInfo.PhysicalPath, ifcPreviousFileInfo.PhysicalPath, listener, pathManager,
                    cancellationToken, logger);
                // Deleted only in this branch, because the other branch never opened the previous
                // file.
                _fileStorage.DeleteFile(fileChangeInfo.IfcPreviousFile.Id);
            }

            _fileStorage.DeleteFile(fileChangeInfo.IfcFile.Id);
        }

        /// <summary>
        /// Entry point for callers that already have the paths. The stored IFC file is opened only
        /// to check that it can be opened; the given paths are parsed as they are, and no stored
        /// file is deleted here.
        /// </summary>
        public void ProcessFile(ProcessType processType, IFileChangeInfo fileChangeInfo, CancellationToken cancellationToken, IFileProcessorListener listener,
            IBimPathManager pathManager, string newIfcPath, string oldIfcPath, ILog logger)
        {
            var ifcFileInfo = _fileStorage.OpenFile(fileChangeInfo.IfcFile);
            if (ifcFileInfo == null) throw new ArgumentException(nameof(fileChangeInfo));
            ProcessIfcFile(processType, fileChangeInfo, newIfcPath, oldIfcPath, listener, pathManager, cancellationToken, logger);
        }

        private void ProcessIfcFile(ProcessType processType, IFileChangeInfo fileChangeInfo, string newIfcPath, string oldIfcPath, IFileProcessorListener listener,
            IBimPathManager pathManager,
            CancellationToken cancellationToken, ILog logger)
        {
            // Each check in the chain runs in turn on the change info. The model part check below
            // is added only when a model part already exists.
            fileChangeInfo
                .HasProject()
                .ProjectIsAlive()
                .HasCoordinationModel()
                .CoordinationModelIsAlive()
                .HasIfcObject()
                .IfcObjectIsAlive()
                .IfcFileHasNonZeroSize();

            if (fileChangeInfo.ModelPart != null)
                fileChangeInfo.ModelPartIsAlive();


            var modifier = _dataSource.GetBimModifier();
            var strategy = new IfcModelPartStrategy(_dataSource);

            // With no previous path a new model part is created; with one, the existing part is
            // edited.
            IModelPartBuilder modelPartBuilder = oldIfcPath == null
                ? modifier.CreateModelPart(fileChangeInfo, strategy)
                : modifier.EditModelPart(fileChangeInfo, strategy);

            string bimSolidStorageFileName;

            var parsingArguments = new IfcParsingArguments();

            // Captured once, so the database file and the index entry carry the same change time.
            var modelPartChangeTime = DateTime.UtcNow;

            using (var bimObjectStorage = modelPartBuilder.CreateBimDatabaseFile(modelPartChangeTime))
            {
                // Create, Rebuild, or a missing model part starts an empty solid storage. Any
                // other process type on an existing part opens storage keyed by that part's id.
                IBimSolidStorage bimSolidStorage = processType == ProcessType.Create || processType == ProcessType.Rebuild || fileChangeInfo.ModelPart == null
                    ? _bimSolidStorageFactory.NewBimSolidStorage()
                    : _bimSolidStorageFactory.NewBimSolidStorage(fileChangeInfo.ModelPart.Id);
                using (bimSolidStorage)
                using (var parser = _bimParserFactory.GetIfcParser())
                {
                    // Both storages start a transaction before the parser writes to them. On
                    // failure, the catch below sets Canceled on both before they are disposed.
                    bimObjectStorage.InitTransaction();
                    bimSolidStorage.InitTransaction();

                    // Kept outside the using blocks, because the solids are added to the model
                    // part after the storage has been disposed.
                    bimSolidStorageFileName = bimSolidStorage.DatabaseFileName;
                    bimSolidStorage.SetModelPartId(modelPartBuilder.ModelPart.Id);

                    FillParserSettings(parser, fileChangeInfo);
                    listener.SetSettingsSource(parser.SettingsSourceObjectId);
                    // The parser calls this at each step. A cancel request stops the parser's
                    // progress and skips the report. Any exception thrown here becomes an error
                    // status instead of reaching the parser.
                    var progress = new BimProgress(x =>
                    {
                        try
                        {
                            if (listener.CancellationRequested())
                            {
                                x.progress.Cancel();
                                return;
                            }

                            listener.ChangeProgress(x.step.Stage, x.step.Progress);

                            if (x.step.Stage == ServerOperationStatus.Error && x.step.RuntimeException != null)
                            {
                                listener.SetErrorStatus(x.step.RuntimeException);
                            }
                        }
                        catch (Exception e)
                        {
                            listener.SetErrorStatus(e);
                        }
                    });


                    try
                    {
                        // Identical old and new paths leave nothing to compare. The previous path
                        // is then dropped, which leads to a full parse below.
                        var oldIfcFile = newIfcPath == oldIfcPath ? null : oldIfcPath;
                        // Each run gets its own index directory under the server temp directory,
                        // named by a new Guid, so two runs never share one. It is deleted at the
                        // end.
                        parsingArguments
                            .WithFilePath(newIfcPath)
                            .WithPreviousFilePath(oldIfcFile)
                            .WithRevision(bimObjectStorage.BmTimestamp)
                            .WithModelPartId(modelPartBuilder.ModelPart.Id)
                            .WithModelPartName(modelPartBuilder.ModelPart.GetObjectName())
                            .WithIndexDirectory(Path.Combine(ProcessUtils.Instance.GetBimServerTempDirectory(), $"{Guid.NewGuid()}"));
                        var dataProvider = new BimDataProvider()
                            .WithBMStorage(bimObjectStorage)
                            .WithSLDBMStorage(bimSolidStorage);

                        // A full parse runs when there is no previous file, or on Rebuild even
                        // when a previous file exists. Otherwise a delta parse runs.
                        if (string.IsNullOrEmpty(oldIfcFile) || processType == ProcessType.Rebuild)
                        {
                            parser.Parse(parsingArguments, dataProvider, progress, pathManager, logger);
                        }
                        else
                        {
                            parser.ParseDelta(parsingArguments, dataProvider, progress, pathManager, logger);
                        }
                    }
                    catch (Exception e)
                    {
                        // Parser failures are not rethrown. They become the operation's error
                        // status, and the check after the using blocks then skips the commit.
                        listener.SetErrorStatus(e);
                        bimObjectStorage.Canceled = true;
                        bimSolidStorage.Canceled = true;
                    }
                }
            }

            
            // Cancellation leaves the status as Canceled, not Error, so it is checked separately
            // and a cancelled parse is not committed.
            if (listener.GetCurrentOperationStatus() != ServerOperationStatus.Error && !listener.CancellationRequested())
            {
                listener.ChangeStatus(ServerOperationStatus.IndexWrite);
                // Solids are added only when the solid storage left a file on disk. The index and
                // Apply run either way.
                if (bimSolidStorageFileName != string.Empty && File.Exists(bimSolidStorageFileName))
                {
                    modifier.AddSolidsToModelPart(modelPartBuilder.ModelPart, bimSolidStorageFileName);
                }

                modifier.AddIndexToModelPart(modelPartBuilder.ModelPart, fileChangeInfo.FileName, modelPartChangeTime, parsingArguments.IndexDirectory);
                // The change is marked final only for Rebuild.
                modifier.Apply(isFinal: processType == ProcessType.Rebuild);

                listener.ChangeStatus(ServerOperationStatus.Complete);
            }

            // This cleanup follows the commit check, so it runs after committed, failed and
            // cancelled parses alike.
            ProcessUtils.RemoveFileSafe(bimSolidStorageFileName, logger);

            if (!string.IsNullOrWhiteSpace(parsingArguments.IndexDirectory) && Directory.Exists(parsingArguments.IndexDirectory))
                Directory.Delete(parsingArguments.IndexDirectory, true);

            modelPartBuilder.DropFilesIfExists();
        }

        /// <summary>
        /// Settings are read from the coordination model, or from the first LinkedTo target of
        /// the IFC object when it has one.
        /// </summary>
        private void FillParserSettings(IBimParser parser, IFileChangeInfo fileChangeInfo)
        {
            var coordinationModelId = fileChangeInfo.CoordinationModel.Id;

            var coordinationModelObject = fileChangeInfo.IfcObject;

            // When there are several LinkedTo relations, only the first one is used.
            if (coordinationModelObject.Relations.Any(r => r.Type == RelationType.LinkedTo))
            {
                coordinationModelId = coordinationModelObject.Relations.FirstOrDefault(r => r.Type == RelationType.LinkedTo).TargetId;
            }

            ParserSettings parserSettings = _settingsReader.ReadParserSettings(coordinationModelId);

            var optimizationSettings = parserSettings.OptimizationSettings;

            var serviceSettings = _settingsReader.ReadServiceSettings();

            parser.MeshSimplificationParams = parserSettings.MeshProcessorSettings.ToMeshSimplificationParams();

            parser.BarSimplificationParams = optimizationSettings.ProfileOptimizationSettings.ToBarSimplificationParams();

            parser.OptimizationParams = optimizationSettings.ToOptimizationParams();

            parser.TessellationOptimizationParams = optimizationSettings.TessellationOptimizationSettings.ToTessellationOptimizationParams();

            parser.SaveMeshesDirectory = _saveMeshesDirectory;

            // ProcessIfcFile passes this value to the listener right after this method returns, so
            // it must be set here.
            parser.SettingsSourceObjectId = parserSettings.SettingsSource;
        }
    }
}
