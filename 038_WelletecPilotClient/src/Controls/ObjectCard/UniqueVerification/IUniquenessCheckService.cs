/*
 * Asynchronously checks whether the given attribute values are unique for an object type, with
 * cancellation, returning AttributeUniquenessCheckingResults.
 */
namespace Welletec.Pilot.Client.Controls.ObjectCard.UniqueVerification
{
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;
    using DataClasses;

    public interface IUniquenessCheckService
    {
        Task<AttributeUniquenessCheckingResults> CheckUniquenessAsync(INType type, Dictionary<INAttribute, object> attributes, CancellationToken cancellationToken);
    }
}
