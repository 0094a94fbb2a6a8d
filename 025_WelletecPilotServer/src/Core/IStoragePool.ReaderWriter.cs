/*
 * Disposable storage pool contract: the reader is exposed directly, but the transactional writer
 * is reachable only through an async callback.
 */
using System;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.Core
{
    public interface IStoragePool<TReader, TWriter>: IDisposable
        where TReader: IDisposable
        where TWriter : ITransactionStorage, IDisposable
    {
        TReader Reader { get; }

        Task<T> UseWriterAsync<T>(Func<TWriter, Task<T>> action);
    }
}
