/*
 * Extends the IMetricsEvents contract with Raise methods that server code calls to publish events.
 * The events cover connection counts, user and administrator authentication results, session
 * closing, changeset status, license consumption and release, database state and search-index
 * progress.
 */
using System;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ServerExtensions.SDK;

namespace Welletec.Pilot.Server
{
  public interface IMetricsEventsInvoker : IMetricsEvents
  {
    void RaiseConnectionCountChanged(int count);
    
    void RaiseOnUserAuth(string login, bool isSuccess, Guid sessionId, Exception exception);
    
    void RaiseOnAdministratorAuth(string login, bool isSuccess, Guid sessionId, Exception exception);
    
    void RaiseSessionClosed(Guid sessionId);
    
    void RaiseOnChangeset(Guid changesetIdentity, ChangesetStatus status, Exception error);

    void RaiseLicenseConsumed(string login, Guid sessionId, int licenseCode, int consumedCount);

    void RaiseLicenseReleased(string login, Guid sessionId, int licenseCode, int consumedCount);

    void RaiseLicenseConsumeError(string login, Guid sessionId, int licenseCode, int consumedCount, Exception exception);

    void RaiseDatabaseStateChanged(string databaseName, DataClasses.DatabaseState newState, string reason);

    /// <summary>
    /// Each source value is sent with its indexed counterpart, so one event carries both sides. For
    /// example, lastChangesetId 120 and lastIndexedChangesetId 100 differ by 20.
    /// </summary>
    void RaiseSearchIndexChanged(
      bool isFullObjectsReindexingInProgress,
      bool isFullMessagesReindexingInProgress,
      long lastChangesetId,
      long lastIndexedChangesetId,
      long lastMessageDateUtc,
      long lastIndexedMessageDateUtc);
  }
}
