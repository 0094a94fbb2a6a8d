/*
 * Starts a transaction and hands it back as an IDisposable.
 */
using System;

namespace Welletec.Pilot.Core
{
    public interface ITransactionDatabase
    {
        IDisposable BeginTransaction();
    }
}
