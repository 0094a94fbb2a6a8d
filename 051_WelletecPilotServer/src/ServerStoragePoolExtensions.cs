using System;
using System.Threading.Tasks;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server;

/// <summary>
/// Adapters for actions that return nothing. Each one wraps the action in a delegate that returns
/// true, so the pool's result-returning overloads can be reused.
/// </summary>
public static class ServerStoragePoolExtensions
{
    /// <summary>
    /// Данный метод используется в транспортном уровне,
    /// поэтому блокировка внутри транспортного уровня не нужна
    /// </summary>
    /// <typeparam name="TReader">The type of the reader.</typeparam>
    /// <typeparam name="TWriter">The type of the writer.</typeparam>
    /// <typeparam name="TLogWriter">The type of the log writer.</typeparam>
    /// <param name="storagePool">The storage pool.</param>
    /// <param name="action">The action.</param>
    public static async Task UseWriterAsync<TReader, TWriter, TLogWriter>(this IStoragePool<TReader, TWriter, TLogWriter> storagePool, Func<TWriter, TLogWriter, Task> action) 
        where TReader : IDisposable 
        where TWriter : ITransactionStorage, IDisposable
        where TLogWriter : IDisposable
    {
        await storagePool.UseWriterAsync(async (writer, journal) =>
        {
            await action(writer, journal);
            // This value only satisfies the overload's signature. The caller of this method never
            // sees it.
            return true;
        });
    }

    /// <summary>
    /// Данный метод используется в транспортном уровне,
    /// поэтому блокировка внутри транспортного уровня не нужна
    /// </summary>
    public static async Task UseWriterAsync<TReader, TWriter, TLogWriter>(this IStoragePool<TReader, TWriter, TLogWriter> storagePool, Func<TWriter, Task> action)
       where TReader : IDisposable
       where TWriter : ITransactionStorage, IDisposable
       where TLogWriter : IDisposable
    {
        await storagePool.UseWriterAsync(async (writer) =>
        {
            await action(writer);
            // Same adaptation as above, for actions that take only the writer.
            return true;
        });
    }

    /// <summary>
    /// Данный метод используется в транспортном уровне,
    /// поэтому блокировка внутри транспортного уровня не нужна
    /// </summary>
    public static async Task UseJournalWriterAsync<TReader, TWriter, TLogWriter>(this IStoragePool<TReader, TWriter, TLogWriter> storagePool, Func<TLogWriter, Task> action) 
        where TReader : IDisposable 
        where TWriter : ITransactionStorage, IDisposable 
        where TLogWriter : IDisposable
    {
        await storagePool.UseJournalWriterAsync(async journal =>
        {
            await action(journal);
            // Same adaptation, for actions that use only the journal writer.
            return true;
        });
    }
}
