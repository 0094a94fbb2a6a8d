using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using IRepositoryUniquenessCheckService = Welletec.Pilot.ProjectionsRepository.IUniquenessCheckService;
using RepositoryUniquenessCheckingResults = Welletec.Pilot.ProjectionsRepository.AttributeUniquenessCheckingResults;
using RepositoryValueCheckingResult = Welletec.Pilot.ProjectionsRepository.ValueCheckingResult;

namespace Welletec.Pilot.Client.Controls.ObjectCard.UniqueVerification
{
    /// <summary>
    /// The form the client's context makes and hands on (ContextWrapper.UniquenessCheckService, the
    /// repository's IUniquenessCheckService): the same check, its clashes handed back as the
    /// repository's results.
    /// </summary>
    partial class UniquenessCheckService : IRepositoryUniquenessCheckService
    {
        /// <summary>
        /// The dispatcher is not kept: the checker's search results only complete its task, so
        /// they run on the thread that delivers them.
        /// </summary>
        public UniquenessCheckService(IProjectionsRepository repository, IContextThreadDispatcher dispatcher, IConnectionListener connectionListener)
            : this(repository, connectionListener)
        {
        }

        async Task<RepositoryUniquenessCheckingResults> IRepositoryUniquenessCheckService.CheckUniquenessAsync(INType type, IReadOnlyDictionary<INAttribute, object> attributes, CancellationToken cancellationToken)
        {
            var found = await CheckUniquenessAsync(type, attributes?.ToDictionary(x => x.Key, x => x.Value), cancellationToken).ConfigureAwait(false);
            var results = new RepositoryUniquenessCheckingResults();
            results.Results.AddRange(found.Results.Select(x => new RepositoryValueCheckingResult(x.Attribute, x.Value, x.ObjectIds)));
            return results;
        }
    }
}
