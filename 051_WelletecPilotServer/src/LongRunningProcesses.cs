/*
 * Runs slow database work, mainly backups, one action at a time on a single background thread that
 * drains a blocking queue. Callers and an optional daily timer only enqueue named actions. The
 * worker thread takes them in order, runs them, and logs any exception, so one failing action does
 * not stop the queue. Caller-requested backups report their outcome through callbacks on the
 * worker thread. Dispose stops the thread after the actions already queued have run.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using Welletec.Pilot.Core;
using log4net;

namespace Welletec.Pilot.Server
{
    internal class LongRunningProcesses : ILongRunningProcesses, IDisposable
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ILongRunningProcesses));
        private readonly BlockingCollection<LongRunningAction> _queue = new BlockingCollection<LongRunningAction>();
        private readonly IDatabaseManager _databaseManager;
        private readonly IDatabasesConfiguration _databasesConfiguration;
        private readonly Thread _thread;
        private readonly Timer _scheduler;

        public LongRunningProcesses(IDatabaseManager databaseManager, IDatabasesConfiguration databasesConfiguration)
        {
            if (databaseManager == null)
                throw new ArgumentNullException(nameof(databaseManager));
            if (databasesConfiguration == null)
                throw new ArgumentNullException(nameof(databasesConfiguration));

            _databaseManager = databaseManager;
            _databasesConfiguration = databasesConfiguration;
            _thread = new Thread(Processing) { IsBackground = true, Name = GetType().Name };
            _thread.Start();

            if (databasesConfiguration.IsSnapshotEnabled)
            {
                // The value is today at 23:59:59, so the first scheduled backup fires then and
                // repeats every 24 hours; if constructed at 22:00:00, the due time is 1:59:59.
                var tomorrow = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 23, 59, 59);
                _scheduler = new Timer(DoBackup, null, tomorrow - DateTime.Now, TimeSpan.FromHours(24));
            }
        }

        private void Processing()
        {
            while (true)
            {
                try
                {
                    // Take blocks until an item arrives, and throws InvalidOperationException once
                    // adding is completed and the queue is empty; the filtered catch below turns
                    // that into a normal exit.
                    var action = _queue.Take();
                    if (action == null)
                        break;

                    action.Action.Invoke();
                }
                catch (InvalidOperationException) when (_queue.IsCompleted)
                {
                    break;
                }
                catch (Exception err)
                {
                    // Failures are only logged, at Info level, and the loop goes on with the next
                    // item.
                    Logger.Info("LongRunningProcesses failed with exception", err);
                }
            }
        }

        public void Dispose()
        {
            _scheduler?.Dispose();
            // The null sentinel must be added before CompleteAdding, because Add throws
            // afterwards; actions queued ahead of it still run before Join returns.
            _queue.Add(null);
            _queue.CompleteAdding();
            _thread.Join();
        }

        /// <summary>
        /// Counts waiting actions only; the running action has already been taken, so this is true
        /// while it runs.
        /// </summary>
        public bool IsEmpty => _queue.Count == 0;

        public void DoBackup(object state)
        {
            _queue.Add(new LongRunningAction("DoBackup", () =>
                {
                    foreach (var database in _databaseManager.GetDatabaseNames())
                    {
                        var databaseFileName = _databasesConfiguration.GetDatabaseFilename(database);
                        var directory = Path.GetDirectoryName(databaseFileName);
                        if (directory == null)
                            throw new IOException("Database path " + databaseFileName + " is incorrect");

                        var snapshotPath = Path.Combine(directory, "snapshot");
                        Directory.CreateDirectory(snapshotPath);
                        // DayOfWeek runs from Sunday as 0 to Saturday as 6, giving seven rotating
                        // files per database; for db.dat on a Wednesday the target is
                        // snapshot\db.dat.backup3 beside the database file.
                        var weekOfDay = (int)DateTime.Now.DayOfWeek;
                        var backupFileName = Path.Combine(snapshotPath, $"{Path.GetFileName(databaseFileName)}.backup{weekOfDay}");

                        DoBackupInternal(database, backupFileName);
                    }
                }));
        }

        public void DoBackup(string database, string destination, Action completeAction, Action<string> failedAction)
        {
            // This check runs on the caller's thread, so an unknown database fails at once and
            // nothing is queued; the other outcomes arrive later from the worker thread.
            if (_databasesConfiguration.GetDatabaseId(database) == Guid.Empty)
            {
                failedAction("Database was not found");
                return;
            }

            _queue.Add(new LongRunningAction("DoBackup", () =>
                {
                    if (DoBackupInternal(database, destination))
                    {
                        completeAction();
                    }
                    else
                    {
                        failedAction("Backup failed");
                    }
                }));
        }

        /// <summary>
        /// Writes the main backup first and then the messages backup; any exception is logged and
        /// gives false, so a messages failure can leave only the main backup written.
        /// </summary>
        private bool DoBackupInternal(string database, string backupFilePath)
        {
            try
            {
                var databaseFileName = _databasesConfiguration.GetDatabaseFilename(database);
                var messageDbFileName = DatabaseSettings.GetMessagesDatabaseFilename(databaseFileName);

                using (var serverStorage = new ServerStorage(databaseFileName))
                using (var messagesStorage = new MessagesStorage(messageDbFileName))
                {
                    var directoryName = Path.GetDirectoryName(backupFilePath);
                    if (!string.IsNullOrEmpty(directoryName) && !Directory.Exists(directoryName))
                    {
                        Directory.CreateDirectory(directoryName);
                    }
                    Logger.InfoFormat("DoBackup: {0} is going to backup to {1}", databaseFileName, backupFilePath);
                    serverStorage.BackupDatabase(backupFilePath);
                    Logger.InfoFormat("DoBackup: {0} is backuped", database);

                    // ChangeExtension puts "messages" before the original extension:
                    // C:\b\db.dat.backup3 becomes C:\b\db.dat.messages.backup3.
                    var messagesDbBackupFilePath = Path.ChangeExtension(backupFilePath, "messages" + Path.GetExtension(backupFilePath));
                    Logger.InfoFormat("DoBackup messages db: {0} is going to backup to {1}", messageDbFileName, messagesDbBackupFilePath);
                    messagesStorage.BackupDatabase(messagesDbBackupFilePath);
                    Logger.InfoFormat("DoBackup messages db: {0} is backuped", database);
                }

                return true;
            }
            catch (Exception err)
            {
                Logger.Error("DoBackup", err);
                return false;
            }
        }

        public bool IsActionInProcess(string name)
        {
            return _queue
                .Any(action => action != null && action.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase));
        }
    }
}
