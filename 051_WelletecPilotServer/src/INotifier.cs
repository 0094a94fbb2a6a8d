/*
 * These contracts describe how change notifications reach clients. Changesets and rule matches go
 * out through IChangesetNotifier. INotifier adds per-person client callback registration, keyed by
 * database name and person id, and asynchronous disposal.
 */
using System;
using System.Threading.Tasks;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server
{
    public interface IChangesetNotifier
    {
        Task NotifyAsync(string databaseName, int personId, DNotificationChangeset changeset);
        void NotifyRuleMatched(Guid databaseId, Guid ruleId, DChangesetData data);
    }

    public interface INotifier: IChangesetNotifier, IAsyncDisposable
    {
        Task RegisterCallbackAsync(string databaseName, int personId, IServerCallback callback);
        Task UnregisterCallbackAsync(string databaseName, int personId, IServerCallback callback);
        Task UnregisterPersonAsync(string databaseName, int personId);
    }
}
