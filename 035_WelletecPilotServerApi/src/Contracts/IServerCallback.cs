using System;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Transport;

namespace Welletec.Pilot.Server.Api.Contracts
{
    /// <summary>
    /// Notifications the server sends to one connected client. The server calls it through a
    /// marshaller proxy, so each call goes out as a message.
    /// </summary>
    public interface IServerCallback
    {
        void NotifyChangeset(DChangeset changeset);

        void NotifyOrganisationUnitChangeset(OrganisationUnitChangeset changeset);

        void NotifyPersonChangeset(PersonChangeset changeset);

        void NotifyDMetadataChangeset(DMetadataChangeset changeset);

        void NotifySearchResult(DSearchResult searchResult);

        void NotifyGeometrySearchResult(DGeometrySearchResult searchResult);

        void NotifyDNotificationChangeset(DNotificationChangeset changeset);

        /// <summary>
        /// Answer to a server command sent with requestId; data is the command's reply, or the
        /// serialized exception when the command failed.
        /// </summary>
        void NotifyCommandResult(Guid requestId, byte[] data, ServerCommandResult result);

        /// <summary>
        /// A changeset sent for asynchronous processing has been applied.
        /// </summary>
        void NotifyChangeAsyncCompleted(DChangeset changeset);

        /// <summary>
        /// A changeset sent for asynchronous processing, identified by identity, has failed.
        /// </summary>
        void NotifyChangeAsyncError(Guid identity, ProtoExceptionInfo exception);

        void NotifyCustomNotification(string name, byte[] data);

        void NotifyAccessChangeset(Guid objectId);

        void NotifySettingsChangeset(string settingKey);
    }
}
