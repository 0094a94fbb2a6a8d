/*
 * Handles file-processing tasks by reading a protobuf FileProcessInitTaskData and dispatching on
 * its ExternalTaskType to create, rebuild, repeat or change processing. Every failure is caught,
 * logged and recorded as an error on the operation whose id is the task id, so this listener never
 * throws to its caller. Cancellation is passed to IBimOperationsManager.
 */
using System;
using System.Threading.Tasks;
using Welletec.Pilot.BimConverters.Core.ExternalQueue.ExternalTask;
using Welletec.Pilot.BimConverters.Core.ServerOperations;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataClasses.RabbitMq.Interfaces;
using log4net;

namespace Welletec.Pilot.BimServer.Process.ExternalTask.Listeners
{
    internal class ProcessingFileListener : IExternalTasksListener
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ProcessingFileListener));

        private readonly IRepeatProcessingService _repeatProcessingService;
        private readonly IChangeProcess _changeProcess;
        private readonly IBimOperationsManager _bimOperationsManager;
        private readonly IProcessingContext _processingContext;

        public ProcessingFileListener(IRepeatProcessingService repeatProcessingService, IChangeProcess changeProcess,
            IBimOperationsManager bimOperationsManager, IProcessingContext processingContext)
        {
            _repeatProcessingService = repeatProcessingService;
            _changeProcess = changeProcess;
            _bimOperationsManager = bimOperationsManager;
            _processingContext = processingContext;
        }

        /// <summary>
        /// The result is true in every case except the change branch, which returns whatever
        /// IChangeProcess.Process returns.
        /// </summary>
        public async Task<bool> ExternalTaskReceivedAsync(DExternalTask externalTask)
        {
            Logger.Debug($"Received task {externalTask.Id}");
            try
            {
                // TaskData is checked before deserialization, so a missing payload ends the
                // operation with an error instead of reaching the serializer.
                if (externalTask.TaskData == null)
                    throw new ArgumentNullException(nameof(externalTask.TaskData));

                var taskData = ProtoSerializer.Deserialize<FileProcessInitTaskData>(externalTask.TaskData);
                Logger.Debug($"Task type {taskData.ExternalTaskType}");
                switch (taskData.ExternalTaskType)
                {
                    case BimExternalTaskType.CreateExternalTask:
                        if (!externalTask.ObjectId.HasValue)
                            throw new ArgumentNullException(nameof(taskData.OperationId));
                        // Create and rebuild both read the file object from externalTask.ObjectId.
                        // They cast the same repeat-processing service to IFileOperationManager or
                        // IRebuildManager. If the instance lacks that interface, the cast throws
                        // InvalidCastException, which the catch below records as an operation
                        // error.
                        await ((IFileOperationManager)_repeatProcessingService).ProcessAsync(externalTask.ObjectId.Value, externalTask.Id);
                        return await Task.FromResult(true);
                    case BimExternalTaskType.RebuildExternalTask:
                        if (!externalTask.ObjectId.HasValue)
                            throw new ArgumentNullException(nameof(taskData.OperationId));
                        await ((IRebuildManager)_repeatProcessingService).RebuildAsync(externalTask.ObjectId.Value, externalTask.Id);
                        return await Task.FromResult(true);
                    case BimExternalTaskType.RepeatExternalTask:
                        // Repeat processing needs the operation id from the payload, not ObjectId
                        // from the task envelope.
                        if (!taskData.OperationId.HasValue)
                            throw new ArgumentNullException(nameof(taskData.OperationId));
                        await _bimOperationsManager.RequestRepeatProcessing(taskData.OperationId.Value, externalTask.Id);
                        return await Task.FromResult(true);
                    case BimExternalTaskType.ChangeExternalTask:
                        if (taskData.Change == null)
                            throw new ArgumentNullException(nameof(taskData.Change));
                        // The change type is derived from the change object itself before both are
                        // passed on.
                        return await _changeProcess.Process(externalTask.Id, taskData.Change.GetTypeOfChange(), taskData.Change);
                    default:
                        // An unknown task type lands here and, through the catch, ends the
                        // operation with an error.
                        throw new ArgumentOutOfRangeException();
                }
                
            }
            catch (Exception e)
            {
                Logger.Error(e);
                // The exception message becomes the operation's error text, stored under the task
                // id.
                _processingContext.OperationsManager.EndOperationWithError(externalTask.Id, e.Message);
                return await Task.FromResult(true);
            }
        }

        public async Task CancelReceivedAsync(Guid taskId)
        {
            Logger.Debug($"Cancel requested {taskId}");
            await _bimOperationsManager.RequestCancelProcessing(taskId);
        }
    }
}
