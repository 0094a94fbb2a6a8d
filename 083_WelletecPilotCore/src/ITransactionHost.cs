/*
 * Disposable host that creates a T and commits a given T.
 */
using System;

namespace Welletec.Pilot.Core
{
    public interface ITransactionHost<T> : IDisposable
    {
        T Create();
        void Commit(T db);
    }
}
