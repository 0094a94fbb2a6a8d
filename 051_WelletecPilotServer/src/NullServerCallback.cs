/*
 * A do-nothing implementation of both IServerCallback and IServerAdminCallback. Every notification
 * method has an empty body, so notifications sent to it are discarded without error, together with
 * any data passed along. It can stand in wherever either callback interface is required and no
 * client is listening.
 */
using System;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Transport;

namespace Welletec.Pilot.Server
{
    public class NullServerCallback: IServerCallback, IServerAdminCallback
    {
        /// <summary>
        /// One shared instance; it holds no state, so it can be handed to any number of callers at
        /// once.
        /// </summary>
        public static NullServerCallback Instance { get; } = new NullServerCallback();

        /// <summary>
        /// Private, so Instance stays the only way to get this object.
        /// </summary>
        private NullServerCallback()
        {
        }

        public void NotifyChangeset(DChangeset changeset)
        {
        }

        public void NotifyOrganisationUnitChangeset(OrganisationUnitChangeset changeset)
        {
        }

        public void NotifyPersonChangeset(PersonChangeset changeset)
        {
        }

        public void NotifyDMetadataChangeset(DMetadataChangeset changeset)
        {
        }

        public void NotifySearchResult(DSearchResult searchResult)
        {

        }

        public void NotifyGeometrySearchResult(DGeometrySearchResult searchResult)
        {
        }

        public void NotifyDatabaseChanged(DatabaseChangeset changeset)
        {

        }

        public void NotifyPersonChanged(string databaseName, PersonChangeset changeset)
        {
        }

        public void NotifyOrganisationUnitChanged(string databaseName, OrganisationUnitChangeset changeset)
        {
        }

        public void NotifyDMetadataChanged(string databaseName, DMetadataChangeset changeset)
        {
        }

        public void NotifyConnectionCountFromServer(int licenseType, int licenseCount)
        {
        }

        public void NotifyDNotificationChangeset(DNotificationChangeset changeset)
        {
        }

        /// <summary>
        /// The request id, payload bytes and result are dropped; no reply reaches the requester
        /// through this object.
        /// </summary>
        public void NotifyCommandResult(Guid requestId, byte[] data, ServerCommandResult result)
        {

        }

        public void NotifyChangeAsyncCompleted(DChangeset changeset)
        {

        }

        /// <summary>
        /// The exception info is neither logged nor rethrown.
        /// </summary>
        public void NotifyChangeAsyncError(Guid identity, ProtoExceptionInfo exception1)
        {

        }

        public void NotifyCustomNotification(string name, byte[] data)
        {
        }

        public void NotifyAccessChangeset(Guid objectId)
        {
        }

        public void NotifySettingsChangeset(string settingKey)
        {

        }

        public void NotifyReservationsChanged()
        {

        }

        public void NotifyIndexingStateChanged(string databaseName, ushort percent)
        {

        }

        /// <summary>
        /// The license, session and license id values passed here are not stored.
        /// </summary>
        public void NotifySessionsFromServer(int licenseType, int licenseCount, int sessionsCount, Guid licenseId)
        {
        }

        public void NotifyLicenseChanged()
        {
        }
    }
}
