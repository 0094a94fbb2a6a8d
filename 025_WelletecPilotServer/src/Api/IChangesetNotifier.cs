/*
 * Declares two notification calls: an awaitable one keyed by database name and person id, and a
 * synchronous one keyed by database and rule Guids.
 */
using Welletec.Pilot.DataClasses;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.Api
{
    public interface IChangesetNotifier
    {
        Task NotifyAsync(string databaseName, int personId, DNotificationChangeset changeset);
        void NotifyRuleMatched(System.Guid databaseId, System.Guid ruleId, DChangesetData data);
    }
}
