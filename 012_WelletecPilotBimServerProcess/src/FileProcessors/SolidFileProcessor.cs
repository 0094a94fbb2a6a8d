/*
 * Turns one IFC file object into model-part data. It locates the file, runs the chained calls on
 * its info, then opens a solid storage and a parser and parses into a BIM database file. It then
 * commits, applies the modifier and deletes the stored IFC file. ProcessFile does this setup
 * inside the action passed to HandleSo, Process3DModelFile owns the transaction and status order,
 * and Parse3DModelFile forwards parser progress to the listener. The listener is shared by all
 * three and decides both cancellation and error status.
 */
using Welletec.Pilot.BimConverters.Core.ServerOperations;
using Welletec.Pilot.BimServer.Process.Data;
using Welletec.Pilot.BimServer.Process.ObjectCreate;
using Welletec.Pilot.BimServer.Process.SolidStorage;
using Welletec.Pilot.DataClasses;
using log4net;
using System.Runtime.InteropServices;

namespace Welletec.Pilot.BimServer.Process.FileProcessors
{
    internal class SolidFileProcessor : IFileProcessor
    {
        private readonly IFileStorage _fileStorage;
        private readonly IFileSearcher _fileSearcher;
        private readonly IParserFactory _parserFactory;
        private readonly ILog _logger;
        private readonly IDataSource _dataSource;
        private readonly ISoExceptionHandler _soExceptionHandler;
        private readonly IIfcSolidStorageFactory _solidStorageFactory;

        public SolidFileProcessor(IFileStorage fileStorage, IFileSearcher fileSearcher, IParserFactory parserFactory, ILog logger, IDataSource dataSource,
            ISoExceptionHandler soExceptionHandler, IIfcSolidStorageFactory solidStorageFactory)
        {
            _fileStorage = fileStorage;
            _fileSearcher = fileSearcher;
            _parserFactory = parserFactory;
            _logger = logger;
            _dataSource = dataSource;
            _soExceptionHandler = soExceptionHandler;
            _solidStorageFactory = solidStorageFactory;
        }

        public void ProcessFile(ProcessType processType, INObject fileObject, CancellationToken cancellationToken, IFileProcessorListener listener)
        {
            var fileInfo = _fileSearcher.GetFile(fileObject);

            if (fileInfo == null)
                throw new ArgumentException(nameof(fileObject));

            _logger.InfoFormat($"Processing coordination model: {fileInfo.CoordinationModel.Id}");

            var file = _fileStorage.OpenFile(fileInfo.IfcFile);

            if (file == null)
                throw new ArgumentException(nameof(fileInfo));

            // The chain's return value is discarded; it is called only for its effect on the
            // located fileInfo, before any storage or parser is created.
            _ = fileInfo.
                HasProject().
                ProjectIsAlive().
                HasCoordinationModel().
                CoordinationModelIsAlive().
                HasIfcObject().
                IfcObjectIsAlive().
                IfcFileHasNonZeroSize();
            // ModelPart is null when Process3DModelFile will create a new part, so the model-part
            // call is made only for an existing one.
            if (fileInfo.ModelPart != null)
            {
                _ = fileInfo.ModelPartIsAlive();
            }

            _soExceptionHandler.HandleSo(() =>
            {
                // Rebuild and Create start from a fresh storage file, while other process types
                // reopen the storage of fileInfo.ModelPart. The factory returns null when solids
                // are off, and both the using block and Process3DModelFile accept a null storage.
                var ifcSolidStorage = processType == ProcessType.Rebuild || processType == ProcessType.Create ?
                    _solidStorageFactory.NewIfcSolidStorage() :
                    _solidStorageFactory.NewIfcSolidStorage(fileInfo.ModelPart.Id);

                using (ifcSolidStorage)
                {
                    using (var ifcParser = _parserFactory.GetNewIfcParser(fileInfo))
                    {
                        Process3DModelFile(processType, fileInfo, listener, ifcParser, cancellationToken, file.PhysicalPath, ifcSolidStorage);
                    }
                }

                // Reached after the parser and storage are disposed, also when Process3DModelFile
                // returned early on cancellation; an exception skips it.
                _fileStorage.DeleteFile(fileInfo.IfcFile.Id);
            });
        }
        public void ProcessFile(ProcessType processType, IFileChangeInfo fileChangeInfo, CancellationToken cancellationToken, IFileProcessorListener listener, string newIfcPath, string oldIfcPath)
        {
            throw new NotSupportedException();
        }

        private void Process3DModelFile(ProcessType processType, IFileChangeInfo changeInfo, IFileProcessorListener listener, IIfcParser ifcParser, CancellationToken cancellationToken, string newPath, IIfcSolidStorageWrapper ifcSolidStorage)
        {
            var modifier = _dataSource.GetBimModifier();

            var modelPartStrategy = new SolidModelPartStrategy(_dataSource);
            // An existing model part is edited, otherwise a new one is created; both builders get
            // the same strategy.
            var modelPartBuilder = changeInfo.ModelPart != null ? modifier.EditModelPart(changeInfo, modelPartStrategy) : modifier.CreateModelPart(changeInfo, modelPartStrategy);

            var solidsId = string.Empty;

            using (var bds = modelPartBuilder.CreateBimDatabaseFile())
            {
                if (ifcSolidStorage != null)
                {
                    ifcParser.SetSolidStorage(ifcSolidStorage);
                    // The id from Initialize is kept so the solids can be linked to the model part
                    // after commit; it stays empty when no storage is used.
                    solidsId = ifcSolidStorage.Initialize();
                }

                // The transaction is opened before the parser is handed the database file as its
                // storage.
                bds.InitTransaction();
                ifcParser.SetIfcStorage(bds);
                listener.SetSettingsSource(ifcParser.SettingsSourceObjectId);

                Parse3DModelFile(newPath, changeInfo.FileName, changeInfo.IfcObject.Id, listener, ifcParser, cancellationToken);

                // On cancellation the method leaves the using block without either commit, and
                // Apply never runs.
                if (cancellationToken.IsCancellationRequested || listener.CancellationRequested())
                    return;

                if (ifcSolidStorage != null)
                {
                    ifcSolidStorage.Commit();
                    modifier.AddSolidsToModelPart(modelPartBuilder.ModelPart, solidsId);
                }

                bds.CommitTransaction();
            }

            // An Error status set by the progress callback stops here, after the data was
            // committed but before Apply.
            if (listener.GetCurrentOperationStatus() == ServerOperationStatus.Error)
                return;

            listener.ChangeStatus(ServerOperationStatus.Applying);

            // The rebuild flag is true only for ProcessType.Rebuild, and Finished is set only
            // after Apply returns.
            modifier.Apply(processType == ProcessType.Rebuild);

            listener.ChangeStatus(ServerOperationStatus.Finished);
        }

        private void Parse3DModelFile(string path, string origFileName, Guid sourceFileId, IFileProcessorListener listener, IIfcParser ifcParser, CancellationToken cancellationToken)
        {
            _logger.Info("Parsing new 3d model. Path= " + path);

            var isCanceled = false;

            // Checks in order the token, the listener's cancellation and the status for the
            // reported stage. It returns false on cancellation or on an Error status, recording
            // the error text as an exception in that case, and true otherwise.
            ProgressCallback callback = (stage, percentage, error) =>
            {
                _logger.Info($"Callback called with params: stage = {stage}, value = {percentage}");

                var localCts = cancellationToken;
                if (localCts.IsCancellationRequested)
                    return false;

                isCanceled = listener.CancellationRequested();
                if (isCanceled)
                    return false;

                var status = listener.GetStatus(stage);
                listener.ChangeProgress(status, percentage);

                if (status == ServerOperationStatus.Error)
                {
                    listener.SetErrorStatus(new Exception(error));
                    return false;
                }

                return true;
            };

            // The handle keeps the delegate reachable for the whole parse, since the parser
            // receives it as a callback; finally frees the handle even when parsing throws.
            var progress = GCHandle.Alloc(callback);
            try
            {
                ifcParser.Parse3DModelFile(path, origFileName, sourceFileId, callback);
            }
            finally
            {
                progress.Free();
            }
        }
    }
}
