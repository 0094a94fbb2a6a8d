/*
 * Checks asynchronously, with cancellation, whether attribute values are unique for a given type.
 * Attributes are passed keyed by INAttribute, and the call returns the checking results.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;

namespace Welletec.Pilot.ProjectionsRepository
{
    public interface IUniquenessCheckService
    {
        Task<AttributeUniquenessCheckingResults> CheckUniquenessAsync(
            INType type, 
            IReadOnlyDictionary<INAttribute, object> attributes, 
            CancellationToken cancellationToken);
    }
}
