/*
 * Holds one reader and one writer built from factories. All writer use is serialized behind an
 * async lock, and each use is wrapped in a transaction that is committed only after the action
 * finishes.
 */
using System;
using System.Threading.Tasks;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Common.Utils;
using Welletec.Pilot.Core;

namespace Welletec.Pilot.Server
{
    internal class StoragePool<TReader, TWriter> : IStoragePool<TReader, TWriter>
        where TReader : IDisposable
        where TWriter : ITransactionStorage, IDisposable
    {
        private readonly AsyncLock _locker = new AsyncLock();
        protected readonly TWriter _writer;

        protected StoragePool(Func<TReader> readerFactory, Func<TWriter> writerFactory)
        {
            // The reader is created before the writer. The constructor is protected, so only
            // subclasses can build pools.
            Reader = readerFactory();
            _writer = writerFactory();
        }

        public TReader Reader { get; }

        public async Task<T> UseWriterAsync<T>(Func<TWriter, Task<T>> action)
        {
            using (await _locker.LockAsync())
            {
                using (var transaction = await _writer.BeginTransactionAsync())
                {
                    // If the action throws, CommitAsync is skipped and the transaction is only
                    // disposed.
                    var result = await action(_writer);
                    await transaction.CommitAsync();
                    return result;
                }
            }
        }

        public void Dispose()
        {
            Reader.Dispose();
            _writer.Dispose();
        }
    }
}
