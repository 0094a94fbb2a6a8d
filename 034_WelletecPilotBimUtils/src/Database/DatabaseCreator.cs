/*
 * Opens or creates SQLite files for five kinds of storage, each the same way: open a read-write
 * connection, run the matching creation script from DatabaseScripts only when the file has no
 * tables, and hand the open connection back to the caller, who then owns and disposes it. Only the
 * server log database is also migrated. Its user_version is used as a key into
 * GetUpdateJournalSchema, and steps run one after another inside a single transaction until the
 * version has no entry.
 */
using System.Data.SQLite;
using System.Collections.Generic;
using Welletec.Pilot.BimUtils.Database.UpdateScripts;
using System.Globalization;
using System;

namespace Welletec.Pilot.BimUtils.Database
{
    public class DatabaseCreator: DatabaseCreatorBase
    {
        public SQLiteConnection CreateModelPartDatabase(string filename)
        {
            var modelPartConnection = new DatabaseConnector().ConnectReadWrite(filename);
            // HasSchema is true when any table exists, so a file that already holds tables is
            // never given this script, even if those tables differ from it.
            if (!HasSchema(modelPartConnection))
            {
                ApplySchema(DatabaseScripts.CreateModelPartDatabaseScript, modelPartConnection);
            }

            return modelPartConnection;
        }

        public SQLiteConnection CreateServerLogDatabase(string filename)
        {
            var journalConnection = new DatabaseConnector().ConnectReadWrite(filename);
            if (!HasSchema(journalConnection))
            {
                ApplySchema(DatabaseScripts.CreateServerLogDatabaseScript, journalConnection);
            }

            // Runs on every open, not only after creation. A new file starts at SQLite's default
            // user_version 0, so it begins with the step keyed 0.
            UpdateDatabase(journalConnection, GetUpdateJournalSchema());

            return journalConnection;
        }

        public SQLiteConnection CreateCollisionDetectorResultsDatabase(string filename)
        {
            var resultsConnection = new DatabaseConnector().ConnectReadWrite(filename);
            if (!HasSchema(resultsConnection))
            {
                ApplySchema(DatabaseScripts.CreateCollisionDetectorResultsDatabaseScript, resultsConnection);
            }

            return resultsConnection;
        }

        public SQLiteConnection CreateBimModelCheckResultsDatabase(string filename)
        {
            var resultsConnection = new DatabaseConnector().ConnectReadWrite(filename);
            if (!HasSchema(resultsConnection))
            {
                ApplySchema(DatabaseScripts.BimModelCheckDatabaseScript, resultsConnection);
            }

            return resultsConnection;
        }

        public SQLiteConnection CreatePointCloudDatabase(string filename)
        {
            var pointClould = new DatabaseConnector().ConnectReadWrite(filename);
            if (!HasSchema(pointClould))
            {
                ApplySchema(DatabaseScripts.CreatePointCloudDatabaseScript, pointClould);
            }

            return pointClould;
        }

        private void UpdateDatabase(SQLiteConnection journalConnection, Dictionary<long, DatabaseUpdateScript> updateSchema)
        {
            var currentDatabaseVersion = GetDatabaseVersion(journalConnection);
            using (var transaction = journalConnection.BeginTransaction())
            {
                while (updateSchema.ContainsKey(currentDatabaseVersion))
                {
                    Logger.Info("Запущен скрипт обновления базы " + journalConnection.DataSource + " до версии " + currentDatabaseVersion.ToString(CultureInfo.InvariantCulture));
                    try
                    {
                        var updateScript = updateSchema[currentDatabaseVersion];
                        updateScript.UpdateJournal(journalConnection);
                        updateScript.UpdatePragma(journalConnection);
                        // Reads the version back from the database so the next lookup uses what
                        // was actually stored.
                        currentDatabaseVersion = GetDatabaseVersion(journalConnection);
                        Logger.Info("База " + journalConnection.DataSource + " успешно обновлена до версии " + currentDatabaseVersion.ToString(CultureInfo.InvariantCulture));
                    }
                    catch (Exception e)
                    {
                        Logger.Fatal("При обновлении базы " + journalConnection.DataSource + " до версии " + currentDatabaseVersion.ToString(CultureInfo.InvariantCulture) + " произошла ошибка.", e);
                        throw;
                    }
                }
            
                transaction.Commit();
            }
        }

        /// <summary>
        /// Each key is the version a journal must have for its script to run. For example, a
        /// database at 20191209 runs SJ20201013 next.
        /// </summary>
        internal static Dictionary<long, DatabaseUpdateScript> GetUpdateJournalSchema()
        {
            return new Dictionary<long, DatabaseUpdateScript>()
            {
                {0, new SJ20191209() }
                ,{20191209, new SJ20201013() }
                ,{20201013, new SJ20260312() }
            };   
        }
    }
}
