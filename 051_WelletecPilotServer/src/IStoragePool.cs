/*
 * Defines a pool that exposes a reader and runs a caller's function against a writer able to start
 * database transactions.
 */
using System;

namespace Welletec.Pilot.Server
{
    public interface ITransactionStorage
    {
        System.Data.IDbTransaction BeginTransaction();
    }

    public interface IStoragePool<TReader, TWriter> : IDisposable
        where TReader : IDisposable
        where TWriter : ITransactionStorage, IDisposable
    {
        TReader Reader { get; }
        T UseWriter<T>(Func<TWriter, T> action);
    }
}
