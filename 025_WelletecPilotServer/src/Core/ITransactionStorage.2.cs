/*
 * Lets storage open a transaction, either synchronously or by awaiting an asynchronous start.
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
