using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using AttributesUniquenessChecker = Welletec.Pilot.Client.Controls.ObjectCard.UniqueVerification.AttributesUniquenessChecker;

namespace Welletec.Pilot.Client
{
    /// <summary>
    /// The context's uniqueness check: a fresh checker of the card's unique attributes per call
    /// (the object card's search of each value among the objects of its type), its clashes handed
    /// back as the repository's results.
    /// </summary>
    internal class UniquenessCheckService : IUniquenessCheckService
    {
        private readonly IProjectionsRepository _repository;
        private readonly IConnectionListener _connectionListener;

        /// <summary>
        /// The dispatcher is not kept: the checker's search results only complete its task, so
        /// they run on the thread that delivers them.
        /// </summary>
        public UniquenessCheckService(IProjectionsRepository repository, IContextThreadDispatcher dispatcher, IConnectionListener connectionListener)
        {
            _repository = repository;
            _connectionListener = connectionListener;
        }

        public async Task<AttributeUniquenessCheckingResults> CheckUniquenessAsync(INType type, IReadOnlyDictionary<INAttribute, object> attributes, CancellationToken cancellationToken)
        {
            var checker = new AttributesUniquenessChecker(type, _repository, _connectionListener);
            var found = await checker.CheckUniqueAsync(attributes?.ToDictionary(x => x.Key, x => x.Value), cancellationToken).ConfigureAwait(false);
            var results = new AttributeUniquenessCheckingResults();
            results.Results.AddRange(found.Results.Select(x => new ValueCheckingResult(x.Attribute, x.Value, x.ObjectIds)));
            return results;
        }
    }
}
