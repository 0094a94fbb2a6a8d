/*
 * Adapts a file processor's status and progress reports to one server operation. Status, progress,
 * error and settings-source changes pass straight to the operation builder. Cancellation and the
 * current status are looked up in the operations manager, using the builder's operation id. So the
 * manager must hold the operation that the builder describes.
 */
using System;
using Welletec.Pilot.BimConverters.Core.ServerOperations;
using Welletec.Pilot.Bim.ParserInterfaces;
using Welletec.Pilot.BimServer.Process.BimServerManager;

namespace Welletec.Pilot.BimServer.Process.FileProcessors
{
    internal class FileProcessorOperationListener : IFileProcessorListener
    {
        private readonly IOperationBuilder _operationBuilder;
        private readonly IServerOperationsManager _operationsManager;

        public FileProcessorOperationListener(IOperationBuilder operationBuilder, IServerOperationsManager operationsManager)
        {
            _operationBuilder = operationBuilder;
            _operationsManager = operationsManager;
        }

        public void ChangeStatus(ServerOperationStatus status)
        {
            _operationBuilder.ChangeStatus(status);
        }

        public void SetErrorStatus(Exception exception)
        {
            _operationBuilder.SetErrorStatus(exception);
        }

        public void ChangeProgress(ServerOperationStatus status, int value)
        {
            _operationBuilder.ChangeProgress(status, value);
        }

        public void SetSettingsSource(Guid ifcParserSettingsSourceObjectId)
        {
            _operationBuilder.SetSettingsSource(ifcParserSettingsSourceObjectId);
        }

        /// <summary>
        /// This has a side effect. When the manager reports a cancel request, the builder's status
        /// is set to Canceled before true is returned. Every call that sees the request writes that
        /// status again.
        /// </summary>
        public bool CancellationRequested()
        {
            var operationId = _operationBuilder.GetOperationId();
            if (!_operationsManager.IsOperationCancellationRequested(operationId)) return false;
            _operationBuilder.ChangeStatus(ServerOperationStatus.Canceled);
            return true;
        }

        /// <summary>
        /// Maps a numeric stage to a status. Stages 0 to 6 run from model creation to bar profile
        /// and node creation, and 9 means Error. Anything else falls back to WaitingInQueue, for
        /// example 7, 8 or -1.
        /// </summary>
        public ServerOperationStatus GetStatus(int stage)
        {
            switch (stage)
            {
                case 0:
                    return ServerOperationStatus.ModelCreate;
                case 1:
                    return ServerOperationStatus.MeshCreate;
                case 2:
                    return ServerOperationStatus.MeshMerge;
                case 3:
                    return ServerOperationStatus.MeshOptimize;
                case 4:
                    return ServerOperationStatus.BarModelCreate;
                case 5:
                    return ServerOperationStatus.BarPipeCreate;
                case 6:
                    return ServerOperationStatus.BarProfileAndNodeCreate;
                case 9:
                    return ServerOperationStatus.Error;
                default:
                    return ServerOperationStatus.WaitingInQueue;
            }
        }

        /// <summary>
        /// Reads the status stored in the manager for this builder's operation id. IfcFileProcessor
        /// checks this value to decide whether to commit.
        /// </summary>
        public ServerOperationStatus GetCurrentOperationStatus()
        {
            var operationId = _operationBuilder.GetOperationId();
            var operation = _operationsManager.GetOperation(operationId);
            return operation.Status;
        }
    }
}
