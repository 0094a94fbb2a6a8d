/*
 * Checks asynchronously whether the given attribute values are unique for a type. The map keys
 * each INAttribute to a raw object value, and the token lets the caller cancel the check.
 */
using Welletec.Pilot.DataClasses;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Welletec.Pilot.ClientCore.ObjectCard.UniquenessVerification
{
    public interface IUniquenessCheckService
    {
        Task<AttributeUniquenessCheckingResults> CheckUniquenessAsync(INType type, Dictionary<INAttribute, object> attributes, CancellationToken cancellationToken);
    }
}
