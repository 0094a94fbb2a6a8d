/*
 * Builds the SQLite storage pool and adds helpers for writing through any storage pool. The pool
 * gives its base three factories. Readers open a new ServerStorageReader on the file, writers wrap
 * a new ServerStorage in ServerStorageLogicLite, and the journal factory returns the one
 * journalStorage passed in. The helpers adapt actions that produce no result to the pool's calls
 * that expect one.
 */
using Welletec.Pilot.PostgresConnector;
using Welletec.Pilot.Server.Core;
using System;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server
{
    internal class ServerStoragePool : StoragePool<IServerStorageReader, IServerStorage, IJournalStorage>, IServerStoragePool
    {
        /// <summary>
        /// Each factory call creates a new reader or writer on the same file. Only the journal
        /// storage object is shared by all of them, and writeLockTimeoutSeconds goes to the base
        /// unchanged.
        /// </summary>
        public ServerStoragePool(string filename, IJournalStorage journalStorage, IInheritableAccessApplier inheritableAccessApplier, int? writeLockTimeoutSeconds = null) : base(() => new ServerStorageReader(filename, journalStorage), () => new ServerStorageLogicLite(() => new ServerStorage(filename, journalStorage), () => journalStorage, inheritableAccessApplier), () => journalStorage, writeLockTimeoutSeconds)
        {

        }
    }

    /// <summary>
    /// Расширения пула соединений к хранилищам сервера
    /// </summary>
    public static class ServerStoragePoolExtensions
    {
        /// <summary>
        /// Пишущий доступ к объекту хранилища
        /// </summary>
        /// <param name="storagePool">Пул соединений к хранилищу</param>
        /// <param name="action">Записывающее действие</param>
        public static async Task UseWriterAsync<TReader, TWriter, TLogWriter>(this IStoragePool<TReader, TWriter, TLogWriter> storagePool, Func<TWriter, TLogWriter, Task> action)
            where TReader : IDisposable
            where TWriter : ITransactionStorage, IDisposable
            where TLogWriter: IDisposable
        {
            // The lambda returns true to fit the pool's overload that expects a value; awaiting
            // the call here discards that value.
            await storagePool.UseWriterAsync(async (writer, journal) =>
            {
                await action(writer, journal);
                return true;
            });
        }

        /// <summary>
        /// Пишущий доступ к объекту хранилища
        /// </summary>
        /// <param name="storagePool">Пул соединений к хранилищу</param>
        /// <param name="action">Записывающее действие</param>
        public static async Task UseWriterAsync<TReader, TWriter, TLogWriter>(this IStoragePool<TReader, TWriter, TLogWriter> storagePool, Func<TWriter, Task> action)
            where TReader : IDisposable
            where TWriter : ITransactionStorage, IDisposable
            where TLogWriter : IDisposable
        {
            // Same adaptation for writers that do not need the journal.
            await storagePool.UseWriterAsync(async writer =>
            {
                await action(writer);
                return true;
            });
        }

        /// <summary>
        /// Пишущий доступ к объекту хранилища
        /// </summary>
        /// <param name="storagePool">Пул соединений к хранилищу</param>
        /// <param name="action">Записывающее действие</param>
        public static async Task UseJournalWriterAsync<TReader, TWriter, TLogWriter>(this IStoragePool<TReader, TWriter, TLogWriter> storagePool, Func<TLogWriter, Task> action)
            where TReader : IDisposable
            where TWriter : ITransactionStorage, IDisposable
            where TLogWriter : IDisposable
        {
            // Same adaptation for actions that write only to the journal.
            await storagePool.UseJournalWriterAsync(async journal =>
            {
                await action(journal);
                return true;
            });
        }
    }
}
