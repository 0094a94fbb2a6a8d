/*
 * Declares asynchronous logging of user actions into an IJournalStorage. It covers license
 * consumption and release, authentication errors, snapshot deletions, org unit and person changes,
 * file reads, metadata changes and general change sets, and it also reads logged actions back.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server
{
    public interface IUserActionLogger
    {
        Task LogLicenseConsumingAsync(IJournalStorage storage, DateTime dateTime, Guid sessionId, int licenseType, INPerson person, string address, int consumedCount);

        Task LogLicenseReleasingAsync(IJournalStorage storage, DateTime dateTime, Guid sessionId, int licenseType, INPerson person, string address, int consumedCount);

        Task LogAuthenticationErrorAsync(IJournalStorage storage, DateTime dateTime, string login, Exception ex, string address);

        Task LogSnapshotsDeletionAsync(IJournalStorage storage, DateTime dateTime, IEnumerable<SnapshotsDeletionResult> snapshotsDeletionResults, string address, INPerson person);

        Task LogOrgUnitChangeAsync(IJournalStorage storage, DateTime dateTime, INOrganisationUnit old, INOrganisationUnit @new, INPerson changedByPerson);

        Task LogFileReadAsync(IJournalStorage storage, DateTime dateTime, INObject obj, INType type, Guid fileId, INPerson person);

        Task LogMetadataChangedAsync(IJournalStorage storage, DateTime dateTime);

        /// <summary>
        /// The exception is optional and defaults to null, so callers can leave it out.
        /// </summary>
        Task LogAsync(IJournalStorage storage, Guid identity, IEnumerable<INChange> changes, DateTime dateTime, INPerson person, string address, Exception exception = null);

        /// <summary>
        /// Unlike the org unit method, this one takes the new person state as a DPerson rather than
        /// an INPerson.
        /// </summary>
        Task LogPeopleChangeAsync(IJournalStorage storage, DateTime dateTime, INPerson old, DPerson @new, INPerson changedByPerson);

        /// <summary>
        /// Reading goes through an IServerStorageReader, not the IJournalStorage that the logging
        /// methods write to.
        /// </summary>
        Task<List<DUserAction>> GetUserActionsAsync(IServerStorageReader reader, JournalRequest request);

        HashSet<EventKind> IgnoreUserActionLogger { get; }
    }
}
