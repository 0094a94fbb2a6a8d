using System.IO;

namespace Welletec.Pilot.Server
{
    /// <summary>
    /// Maps an SQLite database file to the folders of its search indexes. They lie beside the
    /// database file and take its name, so several databases in one folder keep apart indexes:
    /// "D/X.dbp" has its object index in "D/X.attrindex" and its message index in "D/X.msgindex"
    /// (the same suffixes a PostgreSQL database's index folders use).
    /// </summary>
    public static class SearchIndexMapper
    {
        public static string MapToStorageFile(string databaseFilename)
        {
            return Path.ChangeExtension(databaseFilename, ".attrindex");
        }

        public static string MapToStorageMessageFile(string databaseFilename)
        {
            return Path.ChangeExtension(databaseFilename, ".msgindex");
        }
    }
}
