/*
 * Turns a category string into its integer id in the categories table, inserting it on first sight
 * and reading the id back through one prepared, reused command.
 */
using System;
using System.Data;
using System.Data.SQLite;

namespace Welletec.Pilot.Bim.Search.Indexer.SQLiteIndex.Commands {
    public class PropertyCategoryCommand : IDisposable
    {
        private readonly SQLiteCommand _command;   
        private readonly SQLiteParameter _paramCategory;
        
        public PropertyCategoryCommand(SQLiteConnection connection)
        {
            _command = new SQLiteCommand(connection)
            {
                CommandText = $@"INSERT OR IGNORE INTO [categories] (category) VALUES ({CommandParameters.CATEGORY}); SELECT id from categories where category = ({CommandParameters.CATEGORY});"
            };

            _paramCategory = new SQLiteParameter
            {
                DbType = DbType.String,
                ParameterName = CommandParameters.CATEGORY
            };
            _command.Parameters.Add(_paramCategory);
        }
        
        public int AddCategory(string category)
        {
            _paramCategory.Value = category;
            
            object result = _command.ExecuteScalar();
            // A null result converts to 0, and ids beyond int range throw on conversion.
            return Convert.ToInt32(result);
        }

        public void Dispose()
        {
            _command?.Dispose();
        }
    }
}
