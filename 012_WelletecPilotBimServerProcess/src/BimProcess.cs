/*
 * Takes a changed file object, creates a server operation for it and, unless the work is
 * redundant, queues the processing. It returns a task that completes when the queued job finishes.
 * Process chooses the queue group: the project id, or the file object's own id when a coordination
 * model is present and the project group holds no queued or running operation for this file. The
 * queued job first refreshes outdated coordination model metadata, then hands the file to a
 * processor chosen by the factory. Status changes go through the operation builder and the
 * listener that wraps it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.BimConverters.Core.ServerOperations;
using Welletec.Pilot.BimServer.Process.BimServerManager;
using Welletec.Pilot.BimServer.Process.FileProcessors;
using Welletec.Pilot.BimServer.Process.ProcessingQueue;
using Welletec.Pilot.BimUtils.MetadataUpdater;
using Welletec.Pilot.BimUtils.Tools;
using Welletec.Pilot.DataClasses;
using log4net;

namespace Welletec.Pilot.BimServer.Process
{
    /// <summary>
    /// Each call to Process creates its own operation builder and listener; the injected services
    /// are shared by all calls.
    /// </summary>
    internal class BimProcess : IChangeProcess
    {
        private readonly ILog _logger;
        private readonly IServerOperationsManager _operationsManager;
        private readonly IProcessingQueue _processingQueue;
        private readonly IFileProcessorFactory _fileProcessorFactory;
        private readonly IFileSearcher _fileSearcher;
        private readonly IModelMetadataUpdater _modelMetadataUpdater;

        public BimProcess(ILog logger, IServerOperationsManager operationsManager, IProcessingQueue processingQueue, IFileProcessorFactory fileProcessorFactory, IFileSearcher fileSearcher, IModelMetadataUpdater modelMetadataUpdater)
        {
            _logger = logger;
            _operationsManager = operationsManager;
            _processingQueue = processingQueue;
            _fileProcessorFactory = fileProcessorFactory;
            _fileSearcher = fileSearcher;
            _modelMetadataUpdater = modelMetadataUpdater;
        }

        /// <summary>
        /// Обработать файл (BIM-IFC).
        /// </summary>
        /// <param name="newOperationId">Id новой операции.</param>
        /// <param name="processType">Тип операции.</param>
        /// <param name="change">Данные по объекту-файлу с изменениями для обработки.</param>
        /// <returns>True если обработка успешная.</returns>
        public Task<bool> Process(Guid newOperationId, ProcessType processType, DChange change)
        {
            DObject modelPartSourceObject = change.New; // Файл (имеет тип System.File).

            var modelPartSourceFile = modelPartSourceObject.GetFile();
            // An object without a file of supported extension is rejected before any operation is
            // created.
            if (modelPartSourceFile == null) throw new ArgumentException(nameof(change));

            // The operation is recorded under the file creator's id and under the $Title
            // attribute, or the file's own name when there is no title.
            var operationBuilder = _operationsManager.CreateOperation(newOperationId, modelPartSourceFile.CreatorId,
                modelPartSourceObject.GetFileName(), modelPartSourceObject.Id, processType);

            var fileProcessListener = new FileProcessorOperationListener(operationBuilder, _operationsManager);

            var fileInfo = _fileSearcher.GetFile(modelPartSourceObject);

            try
            {
                // When HasProject throws, the exception is stored on the operation and the task
                // completes with false instead of faulting.
                fileInfo.HasProject();
            }
            catch (Exception ex)
            {
                operationBuilder.SetErrorStatus(ex);

                return Task.FromResult(false);
            }

            var groupId = fileInfo.Project.Id;

            // With a coordination model, the file gets its own group unless the project group
            // already holds an operation for it. For example, with project 10 and file 42, the job
            // goes under group 42 when group 10 has nothing for 42.
            if (fileInfo.CoordinationModel != null)
            {
                if (!_processingQueue.HasQueuedOrRunningOperation(groupId, modelPartSourceObject.Id))
                    groupId = modelPartSourceObject.Id;
            }

            // The duplicate check receives the actual snapshot's creation time only for Update;
            // every other process type passes null.
            if (_processingQueue.HasQueuedOrRunningOperation(groupId, modelPartSourceObject.Id, processType,
                processType == ProcessType.Update
                ? modelPartSourceObject.ActualFileSnapshot.Created
                : null))
            {
                // A duplicate is marked cancelled and returns false without being enqueued.
                fileProcessListener.ChangeStatus(ServerOperationStatus.Canceled);
                _logger.Info($"Processing ({processType}) of this file (fileObjectId: {modelPartSourceObject.Id}) is canceled because there is same operation (queued or running) already");
                return Task.FromResult(false);
            }

            if (processType == ProcessType.Create || processType == ProcessType.Update)
            {
                // For Create and Update, an existing version cancels the operation; other process
                // types skip this check.
                if (_fileProcessorFactory.GetVersionChecker().VersionExists(modelPartSourceObject))
                {
                    operationBuilder.ChangeStatus(ServerOperationStatus.Canceled);
                    return Task.FromResult(false);
                }
            }

            // Bridges the queue callback to the caller: the job sets either the result or the
            // exception, so the returned task completes only after the job has run.
            var completionSource = new TaskCompletionSource<bool>();

            // The status is set to InQueue before Enqueue, so a job that starts at once is not
            // set back from Processing.
            operationBuilder.ChangeStatus(ServerOperationStatus.InQueue);
            _processingQueue.Enqueue(groupId, modelPartSourceObject.Id, operationBuilder.GetOperationId(),
                processType, cancellationToken =>
                {
                    try
                    {
                        _logger.Info($"Started: group - {groupId}, item - {modelPartSourceObject.Id}, timestamp - {modelPartSourceObject.ActualFileSnapshot.Created} [{operationBuilder.GetOperationFileName()}] (operation id - {operationBuilder.GetOperationId()})");

                        // The metadata refresh runs inside the job, before file processing and
                        // under the same catch block.
                        CheckModelVersionAndUpdateIfNeeded(fileInfo, operationBuilder, modelPartSourceFile.CreatorId);
                        ProcessOperation(processType, modelPartSourceObject, fileProcessListener, cancellationToken);

                        completionSource.SetResult(true);
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex);
                        operationBuilder.SetErrorStatus(ex);
                        completionSource.SetException(ex);
                        // Rethrowing after recording the error passes the failure on to the queue
                        // as well.
                        throw;
                    }
                }, modelPartSourceObject.ActualFileSnapshot.Created);

            _logger.Info($"Queued: group - {groupId}, item - {modelPartSourceObject.Id}, timestamp - {modelPartSourceObject.ActualFileSnapshot.Created} [{operationBuilder.GetOperationFileName()}] (operation id - {operationBuilder.GetOperationId()})");

            return completionSource.Task;
        }

        private void ProcessOperation(ProcessType processType, INObject fileObject, IFileProcessorListener operationBuilder,
            CancellationToken cancellationToken)
        {
            operationBuilder.ChangeStatus(ServerOperationStatus.Processing);

            // The file is looked up again inside the job; if it is missing, the throw below
            // reaches the job's catch and becomes an error status.
            var file = fileObject.GetFile();

            if (file == null)
                throw new NotSupportedException("Can not find supported file.");

            // The processor is chosen from the file itself and receives the listener, the
            // cancellation token, the shared ProcessUtils instance and the logger.
            var fileProcessor = _fileProcessorFactory.GetFileProcessor(file);
            fileProcessor.ProcessFile(processType, fileObject, cancellationToken, operationBuilder, ProcessUtils.Instance, _logger);
        }
        
        private void CheckModelVersionAndUpdateIfNeeded(IFileChangeInfo fileInfo, IOperationBuilder operationBuilder, int initiatorId)
        {
            var coordinationModel = fileInfo.CoordinationModel;
            // Returns early without a coordination model or when its attributes are null or not
            // marked outdated; comparing with != true treats null as not outdated.
            if(coordinationModel == null || coordinationModel.Attributes?.IsModelOutdated() != true) return;

            operationBuilder.ChangeStatus(ServerOperationStatus.UpdatingModelMetadata);
            // A fresh Guid gives the metadata update its own operation id, separate from the file
            // operation.
            _modelMetadataUpdater.UpdateModelMetadata(fileInfo.CoordinationModel.Id, Guid.NewGuid(), initiatorId);
        }
    }
}
