/*
 * For version 20180523, creates the awaiting_for_commit table in the main database and fills it
 * from a second database. If that database holds the awaiting-for-commit index table, every id the
 * index maps to true is written through AwaitingForCommitUpdater. Otherwise the new table stays
 * empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SQLite;
using Welletec.Pilot.LocalStorage.Cache;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.LocalStorage.UpdateScripts
{
    class S20180523 : UpdateDatabaseScript
    {
        private const string CREATE_TABLES_SCRIPT = @"
CREATE TABLE [awaiting_for_commit] (
    [id] GUID PRIMARY KEY
);
";
        public override long Version { get { return 20180523; } }

        public override void PreUpdate(SQLiteConnection connection)
        {
            // This is a plain CREATE TABLE, so if awaiting_for_commit already exists it throws
            // before any copying.
            using(SQLiteCommand command = new SQLiteCommand(CREATE_TABLES_SCRIPT, connection))
            {
                command.CommandType = System.Data.CommandType.Text;
                command.ExecuteNonQuery();
            }

            string connectionString = connection.ConnectionString.Split(';')[0];
            string localstorageFilePath = connectionString.Substring(connectionString.IndexOf('=') + 1).Trim('"');
            string filestorageFilePath = localstorageFilePath.Replace(SpecialDirectoryProvider.FileStorageDatabaseFileExtension,
                SpecialDirectoryProvider.DatabaseFileExtension);
            using(SQLiteConnection filestorageConnection = new LocalStorageDatabaseConnector().Connect(filestorageFilePath, maxVersion: 0))
            using(IndexSelector indexSelector = new IndexSelector(filestorageConnection))
            using(AwaitingForCommitUpdater awaitingForCommitUpdater = new AwaitingForCommitUpdater(connection))
            {
                string indexNameAwaitingForCommit = "AwaitingForCommit_d5d178d0-f534-45ab-b26c-adc2eba62c76";
                // A missing index table ends the step normally, after the new table has already
                // been created.
                if(!IsTableExists(filestorageConnection, indexNameAwaitingForCommit))
                    return;

                // ToList reads all matching ids before the first insert begins.
                List<Guid> awaitingForCommit =  indexSelector.SelectGuid<bool>(indexNameAwaitingForCommit, true).ToList();
                foreach(var id in awaitingForCommit)
                {
                    awaitingForCommitUpdater.Update(id);
                }
            }
        }

        /// <summary>
        /// Counts the sqlite_master rows of type table with the given name. The count comes back
        /// boxed as a long, so the comparison as long? == 1 is true only for 1, and false for 0 or
        /// for any value that is not a long.
        /// </summary>
        private static bool IsTableExists(SQLiteConnection connection, string tableName)
        {
            using(SQLiteCommand command = new SQLiteCommand("SELECT count(*) FROM sqlite_master WHERE type='table' AND name=@name;", connection))
            {
                command.Parameters.AddWithValue("@name", tableName);
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        return reader.GetValue(0) as long? == 1;
                    }
                }
            }
            return false;
        }
    }
}
