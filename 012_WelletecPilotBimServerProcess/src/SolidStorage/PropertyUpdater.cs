/*
 * Writes key and value pairs into the properties table through one reusable REPLACE command. Both
 * parameters are reassigned before each execution, and Dispose releases the command while leaving
 * the caller's connection open.
 */
using System.Data.SQLite;

namespace Welletec.Pilot.BimServer.Process.SolidStorage
{
    internal class PropertyUpdater : IDisposable
    {
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramKey;
        private readonly SQLiteParameter _paramValue;

        public PropertyUpdater(SQLiteConnection connection)
        {
            _command = new SQLiteCommand(connection)
            {
                CommandText = "REPLACE INTO [properties] (property, value) VALUES (@key, @value)"
            };

            _paramKey = new SQLiteParameter
            {
                DbType = System.Data.DbType.String,
                ParameterName = "@key"
            };
            _paramValue = new SQLiteParameter
            {
                DbType = System.Data.DbType.String,
                ParameterName = "@value"
            };

            _command.Parameters.Add(_paramKey);
            _command.Parameters.Add(_paramValue);
        }

        /// <summary>
        /// Key and value are bound as parameters rather than placed into the SQL text, and pairs
        /// written here are the ones PropertySelector.Select reads back from the same table.
        /// </summary>
        public void Update(string key, string value)
        {
            _paramKey.Value = key;
            _paramValue.Value = value;
            _command.ExecuteNonQuery();
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
