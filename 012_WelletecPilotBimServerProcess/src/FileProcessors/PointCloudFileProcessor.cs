/*
 * Imports a point cloud file into a model part. It runs the same project and coordination model
 * checks as the IFC path, then edits the existing model part or creates one. It parses the stored
 * file into a point cloud storage file and then applies the change. Cancellation is signalled by
 * an OperationCanceledException thrown from the progress callback; it unwinds the parse and is
 * caught at the top, so the run ends without an error. The stored source file and the model part
 * files are removed after a finished, cancelled or failed import. The path-based entry point
 * throws NotSupportedException.
 */
using System;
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

namespace Welletec.Pilot.BimServer.Process.FileProcessors
{
    class PointCloudFileProcessor : IFileProcessor
    {
        private readonly IFileStorage _fileStorage;
        private readonly IFileSearcher _fileSearcher;
        private readonly IDataSource _dataSource;
        private readonly ISettingsReader _settingsReader;

        private readonly string _saveMeshesDirectory;

        private readonly IBimParserFactory _bimParserFactory;

        public PointCloudFileProcessor(IFileStorage fileStorage, IFileSearcher fileSearcher, IDataSource dataSource, ISettingsReader settingsReader,
            IBimParserFactory bimParserFactory,
            string saveMeshesDirectory)
        {
            _fileStorage = fileStorage;
            _fileSearcher = fileSearcher;
            _dataSource = dataSource;
            _settingsReader = settingsReader;
            _saveMeshesDirectory = saveMeshesDirectory;
            _bimParserFactory = bimParserFactory;
        }

        /// <summary>
        /// Unlike IfcFileProcessor, the stored file is opened later, inside the try. Its deletion
        /// is therefore handled by the finally block.
        /// </summary>
        public void ProcessFile(ProcessType processType, INObject fileObject, CancellationToken cancellationToken, IFileProcessorListener listener, IBimPathManager pathManager, ILog logger)
        {
            var fileChangeInfo = _fileSearcher.GetFile(fileObject);
            if (fileChangeInfo == null) throw new ArgumentException(nameof(fileObject));

            logger.InfoFormat($"Processing coordination model: {fileChangeInfo.CoordinationModel.Id}");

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

            ProcessPointCloudFile(processType, fileChangeInfo,  listener, pathManager, cancellationToken, logger);
        }

        private void ProcessPointCloudFile(ProcessType processType, IFileChangeInfo fileInfo, IFileProcessorListener listener, IBimPathManager pathManager, CancellationToken cancellationToken, ILog logger)
        {
            // Unlike the IFC callback, a cancel request here throws after stopping progress. The
            // dedicated catch rethrows it, so the general catch does not turn cancellation into an
            // error status.
            var progress = new BimProgress(x =>
            {
                try
                {
                    if (listener.CancellationRequested())
                    {
                        x.progress.Cancel();
                        throw new OperationCanceledException();
                    }

                    listener.ChangeProgress(x.step.Stage, x.step.Progress);

                    if (x.step.Stage == ServerOperationStatus.Error && x.step.RuntimeException != null)
                    {
                        listener.SetErrorStatus(x.step.RuntimeException);
                    }
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    listener.SetErrorStatus(e);
                }
            });

            var modifier = _dataSource.GetBimModifier();
            var strategy = new PointCloudModelPartStrategy(_dataSource);

            // Chosen by whether a model part exists, not by process type. So Create on an existing
            // part still edits that part.
            var modelPartBuilder = fileInfo.ModelPart != null
                ? modifier.EditModelPart(fileInfo, strategy)
                : modifier.CreateModelPart(fileInfo, strategy);

            try
            {
                // Reports go through the same callback, so a cancel request that is already
                // pending stops the run here, before the file is opened.
                progress.Report(BimProgressStep.Progression.WithStage(ServerOperationStatus.FileLoading).WithProgress(0));
                var sourceFilePath = _fileStorage.OpenFile(fileInfo.IfcFile);
                if (sourceFilePath == null) throw new ArgumentException(nameof(fileInfo));
                progress.Report(BimProgressStep.Progression.WithStage(ServerOperationStatus.ModelCreate).WithProgress(0));

                using (var pointCloudStorage = modelPartBuilder.CreatePointCloudStorageFile())
                {
                    pointCloudStorage.InitTransaction();
                    // Only a file path is set. No previous file, revision or index directory is
                    // passed.
                    var parsingArguments = new BaseParsingArguments();
                    parsingArguments.WithFilePath(sourceFilePath.PhysicalPath);

                    var dataProvider = new BimDataProvider().WithPointCloudStorage(pointCloudStorage);

                    // Created directly, not through _bimParserFactory.
                    var parser = new ParserCloudPoints.BimPointCloudParser();
                    try
                    {
                        parser.Parse(parsingArguments, dataProvider, progress, pathManager, logger);
                    }
                    catch (Exception)
                    {
                        // Marks the storage canceled before it is disposed, then rethrows. A
                        // cancellation is caught below and ends the run; any other exception
                        // leaves this method after cleanup.
                        pointCloudStorage.Canceled = true;
                        throw;
                    }
                }

                logger.Info("Start load commit");

                listener.ChangeStatus(ServerOperationStatus.IndexWrite);

                // The change is final only on Rebuild, as in IfcFileProcessor.
                modifier.Apply(isFinal: processType == ProcessType.Rebuild);

                logger.Info("End commit");

                listener.ChangeStatus(ServerOperationStatus.Complete);
            }
            catch (OperationCanceledException)
            {
                // Returns without setting Complete. The listener already set Canceled when it saw
                // the request.
                return;
            }
            finally
            {
                // Runs on success, on cancellation and on failure.
                _fileStorage.DeleteFile(fileInfo.IfcFile.Id);
                modelPartBuilder.DropFilesIfExists();
            }
        }

        public void ProcessFile(ProcessType processType, IFileChangeInfo fileChangeInfo, CancellationToken cancellationToken, IFileProcessorListener listener, IBimPathManager pathManager, string newIfcPath,
            string oldIfcPath, ILog logger)
        {
            throw new NotSupportedException();
        }
    }
}
