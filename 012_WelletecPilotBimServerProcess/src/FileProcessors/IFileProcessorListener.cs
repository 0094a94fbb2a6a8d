using System;
using Welletec.Pilot.BimConverters.Core.ServerOperations;

namespace Welletec.Pilot.BimServer.Process.FileProcessors
{
    /// <summary>
    /// Progress sink for file processing. It mirrors the operation builder's status, error,
    /// progress and settings-source calls, and adds a cancellation check and status lookups by
    /// stage.
    /// </summary>
    public interface IFileProcessorListener
    {
        void ChangeStatus(ServerOperationStatus status);
        void SetErrorStatus(Exception exception);
        void ChangeProgress(ServerOperationStatus status, int value);
        void SetSettingsSource(Guid ifcParserSettingsSourceObjectId);
        bool CancellationRequested();
        ServerOperationStatus GetStatus(int stage);
        ServerOperationStatus GetCurrentOperationStatus();
    }
}
