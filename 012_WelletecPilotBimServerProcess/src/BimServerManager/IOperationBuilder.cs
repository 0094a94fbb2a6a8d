/*
 * Fluent handle on one server operation. Status, error and progress setters return the builder, so
 * calls can be chained. The getters expose the operation id and file name.
 */
using System;
using Welletec.Pilot.BimConverters.Core.ServerOperations;

namespace Welletec.Pilot.BimServer.Process.BimServerManager
{
    internal interface IOperationBuilder
    {
        IOperationBuilder ChangeStatus(ServerOperationStatus status);
        IOperationBuilder SetErrorStatus(Exception exception);
        IOperationBuilder ChangeProgress(ServerOperationStatus status, int value);
        IOperationBuilder ChangeProgress(int value);
        Guid GetOperationId();
        string GetOperationFileName();
        /// <summary>
        /// Model checking passes the journal id here before enqueueing.
        /// </summary>
        IOperationBuilder SetSettingsSource(Guid parserTargetSettingsObjectId);
    }
}
