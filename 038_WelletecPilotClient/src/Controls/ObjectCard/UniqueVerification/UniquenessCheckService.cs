/*
 * Entry point for uniqueness checks. Each call creates a fresh AttributesUniquenessChecker with
 * the stored repository and connection listener and returns that checker's task, so no checker
 * state is shared between calls.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;

namespace Welletec.Pilot.Client.Controls.ObjectCard.UniqueVerification
{
    partial class UniquenessCheckService : IUniquenessCheckService
    {
        private readonly IProjectionsRepository _repository;
        private readonly IConnectionListener _connectionListener;

        public UniquenessCheckService(IProjectionsRepository repository, IConnectionListener connectionListener)
        {
            _repository = repository;
            _connectionListener = connectionListener;
        }

        public Task<AttributeUniquenessCheckingResults> CheckUniquenessAsync(INType type, Dictionary<INAttribute, object> attributes, CancellationToken cancellationToken)
        {
            // Null attributes give a completed, empty result rather than an exception.
            var checker = new AttributesUniquenessChecker(type, _repository, _connectionListener);
            return checker.CheckUniqueAsync(attributes, cancellationToken);
        }
    }
}
