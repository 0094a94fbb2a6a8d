/*
 * Creates, updates and queries server operation records, with every write going through a writer
 * wrapped so that each update also fires the operations-changed callback. On construction it marks
 * each record found in a non-complete status as Aborted, so records left unfinished before this
 * instance started no longer look active. Cancellation is requested by changing the stored status,
 * which running work can check through IsOperationCancellationRequested.
 */
using Welletec.Pilot.BimConverters.Core.ServerOperations;
using Welletec.Pilot.BimServer.Process.ServerOperations;
using Welletec.Pilot.BimUtils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Welletec.Pilot.BimServer.Process.BimServerManager
{
    class ServerOperationsManager : IServerOperationsManager
    {
        private readonly IServerLogDatabaseWriter _writer;
        private readonly IServerLogDatabaseReader _reader;

        public ServerOperationsManager(IServerOperationDatabase operationsDatabase, IBimOperationsCallback callback)
        {
            // Because the wrapping happens here, OperationBuilder instances created below also
            // notify the callback on every change.
            _writer = new BimOperationCallbackInvoker(operationsDatabase.GetWriter(), callback);
            _reader = operationsDatabase.GetReader();
            // Initialize must run after _reader and _writer are assigned, because it uses both.
            Initialize();
        }

        public IOperationBuilder CreateOperation(Guid newOperationId, int creatorId, string filename, Guid ifcObjectId, ProcessType processType)
        {
            var serverOperation = new ServerOperation
            {
                Id = newOperationId,
                Kind = processType.ToServerOperationKind(),
                Status = ServerOperationStatus.Queued,
                UserId = creatorId,
                FileName = filename,
                IfcObjectId = ifcObjectId,
                TimeStampUtc = DateTime.UtcNow,
                Handler = WorkerNameProvider.Instance().WorkerName,
            };
            // The Queued record is written before the builder is returned, so the operation
            // appears in the log before any status change.
            _writer.UpdateServerOperation(serverOperation);
            return new OperationBuilder(serverOperation, _writer);
        }

        public void RequestCancelOperation(Guid id)
        {
            var operation = _reader.GetOperation(id);
            if (operation == null)
                return;
            // Operations in a complete status are left as they are, so a late cancel cannot
            // overwrite their final status.
            if (operation.Status.IsCompleteStatus())
                return;
            // A running job becomes Aborted; a job not yet started becomes Cancel. Both are
            // recognised by IsOperationCancellationRequested.
            operation.Status = operation.Status == ServerOperationStatus.Processing ? ServerOperationStatus.Aborted : ServerOperationStatus.Cancel;
            _writer.UpdateServerOperation(operation);
        }

        public void EndOperationWithError(Guid id, string errorMessage)
        {
            var operation = _reader.GetOperation(id);
            if (operation == null)
                return;
            // The record time and the finish time both get the current moment, and any earlier
            // error text is replaced.
            operation.TimeStampUtc = DateTime.UtcNow;
            operation.Status = ServerOperationStatus.Error;
            operation.Error = errorMessage;
            operation.DateFinished = DateTime.UtcNow;
            _writer.UpdateServerOperation(operation);
        }

        public async Task<IReadOnlyList<ServerOperation>> GetRecentServerOperationsAsync(int limit, int offset = 0)
        {
            return await _reader.GetRecentServerOperationsAsync(limit, offset);
        }

        public bool IsOperationCancellationRequested(Guid operationId)
        {
            // Both Cancel and Aborted count as a cancellation request.
            var status = _reader.GetOperation(operationId).Status;
            return status == ServerOperationStatus.Cancel || status == ServerOperationStatus.Aborted;
        }

        public ServerOperation GetOperation(Guid operationId)
        {
            return _reader.GetOperation(operationId);
        }

        private void Initialize()
        {
            // Enum.GetValues lists every status, the filter keeps those IsCompleteStatus rejects,
            // and each record with one of them is rewritten as Aborted.
            var nonCompleteStatuses = ((ServerOperationStatus[])Enum.GetValues(typeof(ServerOperationStatus)))
                .Where(value => !value.IsCompleteStatus()).ToArray();
            foreach (var operation in _reader.GetOperationsByStatus(nonCompleteStatuses))
            {
                operation.Status = ServerOperationStatus.Aborted;
                _writer.UpdateServerOperation(operation);
            }
        }
    }
}
