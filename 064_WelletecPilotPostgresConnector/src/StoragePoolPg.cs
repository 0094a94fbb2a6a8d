/*
 * Hands out a shared reader and runs write work one call at a time. UseWriterAsync takes an async
 * lock and builds a ServerStoragePg and a ServerStorageLogicPg over the shared data source. It
 * then runs the caller's action inside a transaction and commits only if the action completes.
 * While the action runs, ObjectUpdated events from the logic are raised again from this pool,
 * which serves as its own Hooks object.
 */
using System;
using System.Threading.Tasks;
using Welletec.Pilot.Common.Utils;
using Welletec.Pilot.Server.Core;
using Npgsql;

namespace Welletec.Pilot.PostgresConnector
{
    public class StoragePoolPg : IServerStoragePool, IServerStorageHooks
    {
        private readonly NpgsqlDataSource _dataSource;
        /// <summary>
        /// This lock is held for the whole of each UseWriterAsync call, so within this pool only
        /// one writer action runs at a time.
        /// </summary>
        private readonly AsyncLock _locker = new AsyncLock();

        public StoragePoolPg(NpgsqlDataSource dataSource)
        {
            Hooks = this;
            _dataSource = dataSource;

            Reader = new ServerStorageReaderPg(_dataSource);
        }

        public IServerStorageReader Reader { get; }
        
        public async Task<T> UseWriterAsync<T>(Func<IServerStorage, Task<T>> action)
        {
            using (await _locker.LockAsync())
            {
                using (var storage = new ServerStoragePg(_dataSource))
                {
                    using (var logic = new ServerStorageLogicPg(storage))
                    {
                        using (var transaction = await logic.BeginTransactionAsync())
                        {
                            try
                            {
                                // The handler is added for each call and removed in finally, so
                                // pool listeners hear events only during this action and the
                                // handler is not left attached.
                                logic.ObjectUpdated += Logic_ObjectUpdated;
                                var logicAction = action(logic);
                                var result = await logicAction;
                                // The commit runs only after the action's task succeeds. If that
                                // task throws, the transaction is disposed without a commit.
                                await transaction.CommitAsync();
                                return result;
                            }
                            finally
                            {
                                logic.ObjectUpdated -= Logic_ObjectUpdated;
                            }
                        }
                    }
                }
            }
        }

        private void Logic_ObjectUpdated(object sender, ObjectUpdatedHookEventArgs e)
        {
            // The event is raised again with the pool as the sender instead of the logic object.
            ObjectUpdated?.Invoke(this, e);
        }

        public IServerStorageHooks Hooks { get; }

        public void Dispose()
        {
        }

        public event EventHandler<ObjectUpdatedHookEventArgs> ObjectUpdated;
    }
}
