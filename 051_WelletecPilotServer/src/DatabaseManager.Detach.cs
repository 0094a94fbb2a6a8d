using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server
{
    /// <summary>
    /// Stopping and detaching databases.
    /// </summary>
    internal partial class DatabaseManager
    {
        /// <summary>
        /// Takes the database offline. The state change reaches this manager through the database
        /// listeners (NotifyChanged), which removes the database from the pool and its archives.
        /// </summary>
        public void StopDatabase(string databaseName)
        {
            if (!_databaseStateStorage.Exists(databaseName))
                throw new PilotServerException("Database [" + databaseName + "] not found");

            // The state rules stop a database through a blocking state, whose next state is Stopped.
            _databaseStateStorage.SetDatabaseState(databaseName, DatabaseState.RunningCommand, true);
            _databaseStateStorage.SetDatabaseState(databaseName, DatabaseState.Stopped, true);
        }

        /// <summary>
        /// Stops the database and removes it from this server: the pool, the saved configuration,
        /// its state and its archive entries. Other nodes are then told to detach it as well. With
        /// resetDatabaseId the stored database id is set to empty first, so the files are taken as
        /// a new database when attached again. The call blocks until the removal is done.
        /// </summary>
        public void DetachDatabase(string databaseName, bool resetDatabaseId)
        {
            if (!_databaseStateStorage.Exists(databaseName))
                throw new PilotServerException("Database [" + databaseName + "] not found");

            var state = GetDatabaseState(databaseName).Value;
            if (state != DatabaseState.Stopped && state != DatabaseState.Broken)
                StopDatabase(databaseName);

            if (resetDatabaseId)
                ResetDatabaseIdAsync(databaseName).GetAwaiter().GetResult();

            // The listeners handle the stop's notices while the database is still configured, as
            // after a stop alone; it leaves the configuration after them.
            (_databaseListener as DatabaseListenerList)?.WaitProcessed();

            // Queued behind any work still pending for the database, like RemoveDatabase.
            _backgroundWorker.EnqueueAsync(databaseName, () =>
            {
                _databasePool.RemoveDatabase(databaseName);
                _databasesConfiguration.DeleteDatabase(databaseName);
                _databaseStateStorage.Remove(databaseName);
                _fileArchivesFactory.DeleteDatabase(databaseName);
                _databaseRemoveNotifier.NotifyDatabaseRemoved(databaseName);
                _backgroundWorker.RemoveQueue(databaseName);
            }).GetAwaiter().GetResult(); // block until finished

            _redisEventsManager?.NotifyDatabaseDetached(databaseName);
        }
    }
}
