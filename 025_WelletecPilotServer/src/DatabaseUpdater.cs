/*
 * Brings a database schema up to date by running an ordered list of scripts supplied by a derived
 * class. Update records the starting version and the cap, and runs the journal and message rebuild
 * hooks. UpdateDatabase then backs up if needed and runs each pending script inside the main,
 * message and journal transactions. It stamps the database and session ids and commits all three.
 * Derived classes supply version lookup, scripts, transactions, backup and id storage.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using log4net;
using System.Reflection;
using System.Threading.Tasks;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server
{
    public abstract class DatabaseUpdater : IDisposable
    {
        public static readonly ILog Logger = LogManager.GetLogger(Assembly.GetCallingAssembly(), "UpdateScriptLog");
        protected IDatabaseConnectionData _connectionData;
        protected readonly List<IFileArchiveParameter> _fileArchives;
        /// <summary>
        /// _totalVersion holds the version read when Update starts, and after UpdateDatabase the
        /// version reached. _maxVersion caps how far scripts may go.
        /// </summary>
        protected int _totalVersion;
        protected int _maxVersion;
        protected bool _hadSchemaBeforeUpgrading; 

        protected DatabaseUpdater(IDatabaseConnectionData connectionData, List<IFileArchiveParameter> fileArchives)
        {
            _connectionData = connectionData;
            _fileArchives = fileArchives;
        }

        public const int SESSION_START_VERSION = 20180821;

        protected abstract void UpdateSessionId(Guid sessionId, Guid databaseId);
        protected abstract Guid GetDatabaseId();
        protected abstract Task SetDatabaseIdAsync(Guid dbId);
        public abstract IDatabaseUpdateScript[] GetUpdateSchema(bool hasSchema);
        protected abstract void BeforeCommit();
        protected abstract Task UpdateToAsync(int index, bool hasSchema, IReadOnlyList<IFileArchiveParameter> fileArchives);
        protected abstract DbTransaction BeginTransaction(bool isExclusive);
        protected abstract void Backup(int currentVersion);
        protected abstract int DatabaseVersion();

        public virtual void PrepareDatabase()
        {
        }

        /// <summary>
        /// The default cap, Int32.MaxValue, lets every pending script run. A smaller cap stops the
        /// loop once the database reaches exactly that version.
        /// </summary>
        public virtual void Update(Guid sessionId, int maxVersion = Int32.MaxValue)
        {
            _totalVersion = DatabaseVersion();
            _maxVersion = maxVersion;
            RecreateJournal();
            RecreateMessages();
            UpdateDatabase(sessionId);
        }

        protected virtual void RecreateJournal()
        {
        }

        protected virtual void RecreateMessages()
        {
        }

        /// <summary>
        /// An existing id is kept, so the database keeps its identity across updates; only an empty
        /// id gets a new Guid.
        /// </summary>
        private Guid CreateDatabaseId()
        {
            var dbId = GetDatabaseId();
            if (dbId == Guid.Empty)
                dbId = Guid.NewGuid();
            return dbId;
        }

        protected bool HasSchema()
        {
            return _hadSchemaBeforeUpgrading;
        }

        private void UpdateDatabase(Guid sessionId)
        {
            var currentVersion = DatabaseVersion();

            var schemaScripts = GetUpdateSchema(HasSchema());
            // The index of the first script not yet applied. It equals the script count when the
            // database is already current.
            var startIndex = FindTotalVersionIndex();

            var needToUpdate = startIndex != schemaScripts.Length;

            if (needToUpdate)
            {
                // The backup is taken before any transaction opens, and only when a script is
                // pending.
                Backup(currentVersion);
            }

            // The main transaction is requested exclusive only when scripts will run. If anything
            // below throws, the using blocks dispose all three transactions without committing
            // them.
            using (var tran = BeginTransaction(needToUpdate))
            using (var msgTran = BeginMessageTransaction())
            using (var journalTran = BeginJournalTransaction())
            {
                if (needToUpdate)
                {
                    for (var i = startIndex; i < schemaScripts.Length; i++)
                    {
                        if (currentVersion == _maxVersion)
                            break;

                        // A script runs only if it continues the chain: the first script needs
                        // version 0, and any other needs the previous script's target to equal the
                        // current version. For example, with targets [1, 2, 3] and version 1,
                        // startIndex is 1, so script 1 runs (1 to 2) and then script 2 (2 to 3).
                        // With a cap of 2, the loop breaks after reaching 2.
                        if (i == 0 && currentVersion == 0 || i > 0 && schemaScripts[i - 1].PragmaToVersion == currentVersion)
                        {
                            var schemaScript = schemaScripts[i];
                            Logger.Info("Запущен скрипт обновления базы " + DatabaseName + " до версии " + schemaScript.PragmaToVersion.ToString(CultureInfo.InvariantCulture));
                            try
                            {
                                UpdateToAsync(i, HasSchema(), _fileArchives).GetAwaiter().GetResult();
                                currentVersion = schemaScript.PragmaToVersion;
                                Logger.Info("База " + DatabaseName + " успешно обновлена до версии " + schemaScript.PragmaToVersion.ToString(CultureInfo.InvariantCulture));
                            }
                            catch (Exception e)
                            {
                                Logger.Fatal("При обновлении базы " + DatabaseName + " до версии " + schemaScript.PragmaToVersion.ToString(CultureInfo.InvariantCulture) + " произошла ошибка.", e);
                                // Rethrowing leaves every open transaction uncommitted.
                                throw;
                            }
                        }
                    }
                }
                else
                {
                    currentVersion = _totalVersion;
                }


                _totalVersion = currentVersion;

                var dbId = CreateDatabaseId();
                SetDatabaseIdAsync(dbId).GetAwaiter().GetResult();

                // Session ids are recorded only from SESSION_START_VERSION upward, so a capped run
                // that stops below it skips this step.
                if (currentVersion >= SESSION_START_VERSION)
                {
                    UpdateSessionId(sessionId, dbId);
                }

                if (needToUpdate)
                {
                    BeforeCommit();
                }

                // The main transaction commits first, then the message and journal ones. Those two
                // are null by default, hence the null-conditional calls.
                tran.Commit();
                msgTran?.Commit();
                journalTran?.Commit();
            }
        }

        protected virtual DbTransaction BeginMessageTransaction()
        {
            return null;
        }

        protected virtual DbTransaction BeginJournalTransaction()
        {
            return null;
        }

        protected string DatabaseName => _connectionData.DatabaseName;

        /// <summary>
        /// With version 0, every script is pending. Otherwise the method scans from the last script
        /// backward for the one whose target matches and returns the next index. For example, with
        /// targets [1, 2, 3] and version 3 it returns 3, so nothing runs. A version that no script
        /// targets is logged and throws.
        /// </summary>
        private int FindTotalVersionIndex()
        {
            if (_totalVersion == 0)
                return 0;

            var schemaScripts = GetUpdateSchema(HasSchema());
            for (var i = schemaScripts.Length - 1; i >= 0; i--)
            {
                if (schemaScripts[i].PragmaToVersion == _totalVersion)
                    return i + 1;
            }

            Logger.Fatal("Неизвестная версия базы данных " + DatabaseName + " " + _totalVersion.ToString(CultureInfo.InvariantCulture) + ".");
            throw new Exception("Unknown database version " + _totalVersion.ToString());
        }

        protected virtual void UpdateJournal(int schemaIndex, bool hasSchema)
        {
        }

        public virtual void Dispose()
        {
        }
    }
}
