/*
 * Receives server notifications: metadata version changes, change sets, completed async changes,
 * and async change errors keyed by identity.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Transport;
using System;

namespace Welletec.Pilot.BimServer.Process.Remote
{
    internal interface IRemoteApiListener
    {
        void NotifyMetadataChanged(long version);

        void NotifyChangeSet(DChangeset changeSet);

        void NotifyChangeAsyncCompleted(DChangeset changeset);

        void NotifyChangeAsyncError(Guid identity, ProtoExceptionInfo exception);
    }
}
