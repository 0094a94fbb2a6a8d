/*
 * Disposable SQLite connection pool: callers either run a function around a given SQLiteCommand or
 * receive a connection directly, each in synchronous and asynchronous forms.
 */
using System;
using System.Data.SQLite;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server
{
    public interface IConnectionPool : IDisposable
    {
        T ExecuteCommand<T>(SQLiteCommand command, Func<T> func);
        Task<T> ExecuteCommandAsync<T>(SQLiteCommand command, Func<Task<T>> func);
        void UseConnection(Action<SQLiteConnection> action);
        Task UseConnectionAsync(Func<SQLiteConnection, Task> action);
    }
}
