/*
 * Disposable transaction with synchronous and asynchronous commit and rollback.
 */
using System;
using System.Threading.Tasks;

namespace Welletec.Pilot.Core
{
    public interface ITransaction : IDisposable
    {
        void Commit();
        Task CommitAsync();
        void Rollback();
        Task RollbackAsync();
    }
}
