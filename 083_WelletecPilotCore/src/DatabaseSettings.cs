using System;
using System.Data.SQLite;

namespace Welletec.Pilot.Core
{
    public class DatabaseSettings
    {
        /// <summary>
        /// Every ".dbp" occurrence is replaced, not only the extension, so a name like "a.dbp.dbp"
        /// yields two inserted suffixes.
        /// </summary>
        public static string GetJournalDatabaseFilename(string mainDatabaseFilename)
        {
            var filename = mainDatabaseFilename.Replace(".dbp", ".journal.dbp");
            return filename;
        }

        public static string GetMessagesDatabaseFilename(string mainDatabaseFilename)
        {
            var filename = mainDatabaseFilename.Replace(".dbp", ".messages.dbp");
            return filename;
        }

        /// <summary>
        /// Inverse of GetMessagesDatabaseFilename: "x.messages.dbp" becomes "x.dbp"; a name without
        /// that suffix is returned unchanged.
        /// </summary>
        public static string GetDatabaseFilename(string messagesDatabaseFilename)
        {
            var filename = messagesDatabaseFilename.Replace(".messages.dbp", ".dbp");
            return filename;
        }

        /// <summary>
        /// SetDefaults is off, so only the values set here apply; dates are read and written as
        /// UTC.
        /// </summary>
        public static SQLiteConnectionStringBuilder GetConnectionStringBuilder(string dataSource)
        {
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
