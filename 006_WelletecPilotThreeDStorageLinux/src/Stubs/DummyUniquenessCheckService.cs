using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.ThreeDStorageLinux.Stubs
{
    /// <summary>
    /// The uniqueness check of the Linux client: it has no object card to edit attributes in, so
    /// no value is checked and the results are empty.
    /// </summary>
    internal class DummyUniquenessCheckService : IUniquenessCheckService
    {
        public Task<AttributeUniquenessCheckingResults> CheckUniquenessAsync(INType type,
            IReadOnlyDictionary<INAttribute, object> attributes, CancellationToken cancellationToken)
        {
            return Task.FromResult(new AttributeUniquenessCheckingResults());
        }
    }
}
