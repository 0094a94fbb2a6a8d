using System.Threading.Tasks;
using Welletec.Pilot.Core.Search;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server
{
    internal class MonolithSearchesHostUpdater : ISearchesHostUpdater
    {
        private readonly IServerSearchIndexUpdater _updater;

        public MonolithSearchesHostUpdater(IServerSearchIndexUpdater updater)
        {
            _updater = updater;
        }

        /// <summary>
        /// Completes synchronously. When the updater has no searches host, the changes are dropped,
        /// not queued.
        /// </summary>
        public Task UpdateAsync(DChangesetData changesetData)
        {
            //  Update вызывается из БД, которая монолитная, т.е. не репликация с Redis. 
            //  Обновляется только консоль поиска.
            _updater.SearchesHost?.OnChange(changesetData.Changes);

            return Task.CompletedTask;
        }

        public void Dispose()
        {
        }
    }
}
