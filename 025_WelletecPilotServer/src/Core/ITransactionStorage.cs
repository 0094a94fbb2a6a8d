/*
 * Declares synchronous and asynchronous ways for storage to begin an ITransaction.
 */
using System.Threading.Tasks;
using Welletec.Pilot.Core;

namespace Welletec.Pilot.Server.Core
{
    public interface ITransactionStorage
    {
        ITransaction BeginTransaction();

        Task<ITransaction> BeginTransactionAsync();
    }
}
