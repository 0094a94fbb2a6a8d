/*
 * Declares one operation that starts a transaction and hands back a disposable handle for it.
 */
using System;

namespace Welletec.Pilot.LocalStorage.Cache
{
    public interface IFileStorageTransactionDatabase
    {
        IDisposable BeginTransaction();
    }
}
