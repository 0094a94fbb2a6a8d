/*
 * Reads one value from the properties table by key through a single reusable command whose key
 * parameter is reassigned on each call. The connection belongs to the caller, and Dispose releases
 * only the command.
 */
using System.Data.SQLite;

namespace Welletec.Pilot.BimServer.Process.SolidStorage
{
    internal class PropertySelector : IDisposable
    {
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramKey;

        public PropertySelector(SQLiteConnection connection)
        {
            _command = new SQLiteCommand(connection)
            {
                CommandText = "SELECT value FROM properties WHERE property=@key"
            };

            _paramKey = new SQLiteParameter
            {
                DbType = System.Data.DbType.String,
                ParameterName = "@key"
            };

            _command.Parameters.Add(_paramKey);
        }

        public string Select(string key)
        {
            _paramKey.Value = key;

            using SQLiteDataReader reader = _command.ExecuteReader();

            // Only the first row is read; with no matching row, or a NULL value, the result is an
            // empty string.
            reader.Read();

            if (!reader.HasRows) return string.Empty;

            return reader.IsDBNull(0) ? string.Empty : reader.GetString(0);
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
