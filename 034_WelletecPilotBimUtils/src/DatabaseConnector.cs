using System.Data.SQLite;

namespace Welletec.Pilot.BimUtils
{
    /// <summary>
    /// Opens the SQLite files of the BIM code (model parts, solids, journals, collisions). The
    /// caller owns and disposes the returned open connection.
    /// </summary>
    public class DatabaseConnector
    {
        public SQLiteConnection ConnectReadWrite(string filename)
        {
            var builder = new SQLiteConnectionStringBuilder
            {
                DataSource = filename,
                ReadOnly = false,
                FailIfMissing = false
            };
            var connection = new SQLiteConnection(builder.ConnectionString);
            connection.Open();
            return connection;
        }

        public SQLiteConnection ConnectReadOnly(string filename)
        {
            var builder = new SQLiteConnectionStringBuilder
            {
                DataSource = filename,
                ReadOnly = true,
                FailIfMissing = true
            };
            var connection = new SQLiteConnection(builder.ConnectionString);
            connection.Open();
            return connection;
        }
    }
}
