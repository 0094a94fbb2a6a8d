/*
 * Declares a pool that exposes a shared reader and lends writers, alone or paired with a journal
 * writer, through async callbacks whose result it returns; UseExclusiveWriterAsync is a separate
 * exclusive path.
 */
using System;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.Core
{
    public interface IStoragePool<TReader, TWriter, TLogWriter> : IDisposable
        where TReader : IDisposable
        where TWriter : ITransactionStorage, IDisposable
        where TLogWriter : IDisposable
    {
        TReader Reader { get; }

        Task<T> UseWriterAsync<T>(Func<TWriter, TLogWriter, Task<T>> action);

        Task<T> UseWriterAsync<T>(Func<TWriter, Task<T>> action);

        Task<T> UseExclusiveWriterAsync<T>(Func<TWriter, Task<T>> action);

        Task<T> UseJournalWriterAsync<T>(Func<TLogWriter, Task<T>> action);
    }
}
