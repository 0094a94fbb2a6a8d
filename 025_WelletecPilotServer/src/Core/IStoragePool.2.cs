/*
 * Pairs a shared reader with writer access that is handed out only through callbacks: each
 * UseWriterAsync variant runs an action with a transactional writer, optionally alongside the
 * journal writer, and returns the action's result.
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
        Task<T> UseJournalWriterAsync<T>(Func<TLogWriter, Task<T>> action);
    }
}
