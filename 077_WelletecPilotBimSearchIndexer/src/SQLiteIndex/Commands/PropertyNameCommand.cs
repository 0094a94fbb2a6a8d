/*
 * Looks up or creates the integer id for a property name in the names table, so property_values
 * rows can refer to names by number.
 */
using System;
using System.Data;
using System.Data.SQLite;

namespace Welletec.Pilot.Bim.Search.Indexer.SQLiteIndex.Commands {
    public class PropertyNameCommand : IDisposable
    {
        private readonly SQLiteCommand _command;   
        private readonly SQLiteParameter _paramName;
        
        public PropertyNameCommand(SQLiteConnection connection)
        {
            _command = new SQLiteCommand(connection)
            {
                CommandText = $@"INSERT OR IGNORE INTO [names] (name) VALUES ({CommandParameters.NAME}); SELECT id from names where name = ({CommandParameters.NAME});"
            };

            _paramName = new SQLiteParameter
            {
                DbType = DbType.String,
                ParameterName = CommandParameters.NAME
            };
            _command.Parameters.Add(_paramName);
        }
        
        public int AddName(string name)
        {
            _paramName.Value = name;
            
            object result = _command.ExecuteScalar();
            // Convert.ToInt32 yields 0 if the select finds no row.
            return Convert.ToInt32(result);
        }

        public void Dispose()
        {
            _command?.Dispose();
        }
    }
}
