/*
 * Passes each changeset's changes synchronously to the search host exposed by the index updater,
 * does nothing when that host is null, and returns an already-completed task.
 */
using Welletec.Pilot.Core.Search;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Core;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server
{
    internal class MonolithSearchesHostUpdater : ISearchesHostUpdater
    {
        private readonly IServerSearchIndexUpdater _updater;

        public MonolithSearchesHostUpdater(IServerSearchIndexUpdater updater)
        {
            _updater = updater;
        }

        public Task UpdateAsync(DChangesetData changesetData)
        {
            ((ISearchIndexUpdater)_updater).SearchesHost?.OnChange(changesetData.Changes);
            return Task.CompletedTask;
        }

        public void Dispose() { }
    }
}
