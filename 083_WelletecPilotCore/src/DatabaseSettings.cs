/*
 * Derives the journal and messages database file names from the main database file name, and the
 * main name back from the messages name. It also builds the SQLite connection settings used to
 * open such a file.
 */
using System;
using System.Data.SQLite;

namespace Welletec.Pilot.Core
{
    public class DatabaseSettings
    {
        public static string GetJournalDatabaseFilename(string mainDatabaseFilename)
        {
            // Replace acts on every ".dbp" in the path, not only on the extension: "data.dbp"
            // gives "data.journal.dbp".
            return mainDatabaseFilename.Replace(".dbp", ".journal.dbp");
        }

        public static string GetMessagesDatabaseFilename(string mainDatabaseFilename)
        {
            return mainDatabaseFilename.Replace(".dbp", ".messages.dbp");
        }

        public static string GetDatabaseFilename(string messagesDatabaseFilename)
        {
            // Reverses GetMessagesDatabaseFilename, so "data.messages.dbp" gives back "data.dbp".
            return messagesDatabaseFilename.Replace(".messages.dbp", ".dbp");
        }

        public static SQLiteConnectionStringBuilder GetConnectionStringBuilder(string dataSource)
        {
            // Uses a write-ahead-log journal, and DateTime values read through this connection are
            // treated as UTC.
            var connectionStringBuilder = new SQLiteConnectionStringBuilder
            {
                DataSource = dataSource,
                PageSize = 4096,
                CacheSize = 10000,
                JournalMode = SQLiteJournalModeEnum.Wal,
                SetDefaults = false,
                DateTimeKind = DateTimeKind.Utc,
            };

            return connectionStringBuilder;
        }
    }
}
