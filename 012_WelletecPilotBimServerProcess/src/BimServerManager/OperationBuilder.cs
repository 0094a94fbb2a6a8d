/*
 * Mutates one ServerOperation in place and writes it through the log writer after each change,
 * returning itself so calls can be chained. Progress updates are written only when a value
 * actually changes, so repeated reports of the same progress produce no writes. Because the writer
 * comes from the operations manager, each write can also trigger its change notification.
 */
using Welletec.Pilot.BimConverters.Core.ServerOperations;
using Welletec.Pilot.BimServer.Process.ServerOperations;
using Welletec.Pilot.BimUtils;
using System;

namespace Welletec.Pilot.BimServer.Process.BimServerManager
{
    class OperationBuilder : IOperationBuilder
    {
        private readonly ServerOperation _operation;
        private readonly IServerLogDatabaseWriter _operationsWriter;

        public OperationBuilder(ServerOperation operation, IServerLogDatabaseWriter operationsWriter)
        {
            _operation = operation;
            _operationsWriter = operationsWriter;
        }
        public IOperationBuilder ChangeStatus(ServerOperationStatus status)
        {
            _operation.Status = status;
            // DateFinished is stamped only for statuses that IsCompleteStatus accepts, and
            // intermediate statuses leave it untouched.
            if (status.IsCompleteStatus())
                _operation.DateFinished = DateTime.UtcNow;
            Apply();
            return this;
        }

        public IOperationBuilder SetErrorStatus(Exception exception)
        {
            _operation.Status = ServerOperationStatus.Error;
            _operation.Error = exception.Message;
            // Unlike ChangeStatus, the finish time is set directly here and does not depend on
            // IsCompleteStatus.
            _operation.DateFinished = DateTime.UtcNow;
            Apply();
            return this;
        }

        public IOperationBuilder ChangeProgress(ServerOperationStatus status, int value)
        {
            // Example: if the stored record already has value 40 and the same status, a call with
            // 40 skips the write; a change in either field writes both.
            if (value != _operation.ProgressValue || status != _operation.Status)
            {
                _operation.ProgressValue = value;
                _operation.Status = status;
                Apply();
            }
            return this;
        }

        public IOperationBuilder ChangeProgress(int value)
        {
            if (value != _operation.ProgressValue)
            {
                _operation.ProgressValue = value;
                Apply();
            }
            return this;
        }

        public Guid GetOperationId()
        {
            return _operation.Id;
        }

        public string GetOperationFileName()
        {
            return _operation.FileName;
        }

        public IOperationBuilder SetSettingsSource(Guid targetSettingsObjectId)
        {
            // The settings source is written immediately, like every other change made through
            // this builder.
            _operation.SettingsSource = targetSettingsObjectId;
            Apply();
            return this;
        }

        private void Apply()
        {
            _operationsWriter.UpdateServerOperation(_operation);
        }
    }
}
