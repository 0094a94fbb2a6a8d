/*
 * Holds one IExternalTasksListener per BIM task type and routes incoming tasks and cancellations
 * to them by the task's Type string. The constructor builds each listener from the services it
 * needs. File processing gets the repeat-processing, change and operations services. Collision
 * detection and model checking get the queues exposed by the processing context. Metadata updates
 * and coordination creation get their dedicated services. To route a cancellation, the container
 * first looks up the stored operation, because only the task id is known at that point.
 */
using System;
using System.Threading.Tasks;
using Welletec.Pilot.BimConverters.Core.ExternalQueue;
using Welletec.Pilot.BimConverters.Core.ExternalQueue.ExternalTask;
using Welletec.Pilot.BimConverters.Core.ServerOperations;
using Welletec.Pilot.BimServer.Process.Data;
using Welletec.Pilot.BimServer.Process.ExternalTask.Listeners;
using Welletec.Pilot.BimUtils.MetadataUpdater;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataClasses.RabbitMq.Interfaces;

namespace Welletec.Pilot.BimServer.Process.ExternalTask
{
    internal class ExternalTasksListenersContainer : IExternalTasksListenersContainer
    {
        /// <summary>
        /// This field comes from the last constructor parameter and is used only by CancelTaskAsync
        /// to look up operations. The earlier bimOperationsManager parameter goes to
        /// ProcessingFileListener instead.
        /// </summary>
        private readonly IBimOperationsManager _bimOperationManager;

        public IExternalTasksListener ProcessingFileListener { get; }

        public IExternalTasksListener CollisionDetectorListener { get; }

        public IExternalTasksListener BimModelCheckerListener { get; }

        public IExternalTasksListener BimMetadataUpdateListener { get; }

        public IExternalTasksListener BimCoordinationCreateListener { get; }

        public ExternalTasksListenersContainer(IRepeatProcessingService processingService,
            IChangeProcess changeProcess, IProcessingContext processingContext,
            IBimOperationsManager bimOperationsManager,
            IModelMetadataUpdater modelMetadataUpdater,
            ICoordinationModelService coordinationModelService,
            IBimOperationsManager bimOperationManager)
        {
            _bimOperationManager = bimOperationManager;
            ProcessingFileListener = new ProcessingFileListener(processingService, changeProcess, bimOperationsManager, processingContext);
            CollisionDetectorListener = new CollisionDetectorListener(processingContext.CollisionDetectorQueue);
            BimModelCheckerListener = new ModelCheckerListener(processingContext.BimModelCheckerQueue);
            BimMetadataUpdateListener = new MetadataUpdateListener(modelMetadataUpdater);
            BimCoordinationCreateListener = new CoordinationModelCreateListener(coordinationModelService);
        }

        /// <summary>
        /// Matching is an exact, case-sensitive string comparison. A task whose Type matches none
        /// of the five names is ignored without an error. The bool returned by a listener is
        /// discarded.
        /// </summary>
        public async Task ProcessExternalTaskAsync(DExternalTask externalTask)
        {
            if (externalTask.Type == "pilot.bim.file.process")
            {
                await ProcessingFileListener.ExternalTaskReceivedAsync(externalTask);
                return;
            }
            if (externalTask.Type == "pilot.bim.collisions.detect")
            {
                await CollisionDetectorListener.ExternalTaskReceivedAsync(externalTask);
                return;
            }

            if (externalTask.Type == "pilot.bim.model.check")
            {
                await BimModelCheckerListener.ExternalTaskReceivedAsync(externalTask);
                return;
            }
            if (externalTask.Type == "pilot.bim.metadata.update")
            {
                await BimMetadataUpdateListener.ExternalTaskReceivedAsync(externalTask);
                return;
            }
            if (externalTask.Type == "pilot.bim.coordination.create")
            {
                await BimCoordinationCreateListener.ExternalTaskReceivedAsync(externalTask);
            }
        }

        /// <summary>
        /// When no operation exists for id, the method returns without doing anything. Otherwise
        /// the operation is converted to a DExternalTask only to read its Type, and the
        /// cancellation goes to the listener registered for that type.
        /// </summary>
        public async Task CancelTaskAsync(Guid id)
        {
            var operation = await _bimOperationManager.GetOperation(id);
            if (operation == null)
                return;
            var externalTask = ServerOperationsHelper.Convert(operation);
            if (externalTask.Type == "pilot.bim.file.process")
            {
                await ProcessingFileListener.CancelReceivedAsync(id);
                return;
            }
            if (externalTask.Type == "pilot.bim.collisions.detect")
            {
                await CollisionDetectorListener.CancelReceivedAsync(id);
                return;
            }

            if (externalTask.Type == "pilot.bim.model.check")
            {
                await BimModelCheckerListener.CancelReceivedAsync(id);
                return;
            }
            if (externalTask.Type == "pilot.bim.metadata.update")
            {
                await BimMetadataUpdateListener.CancelReceivedAsync(id);
                return;
            }
            if (externalTask.Type == "pilot.bim.coordination.create")
            {
                await BimCoordinationCreateListener.CancelReceivedAsync(id);
            }
        }
    }
}
