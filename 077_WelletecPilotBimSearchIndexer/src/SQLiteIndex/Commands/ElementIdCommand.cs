/*
 * Maps an element guid to an integer row id in element_ids, reusing one prepared command and
 * parameter across calls so only the bound value changes.
 */
using System;
using System.Data;
using System.Data.SQLite;

namespace Welletec.Pilot.Bim.Search.Indexer.SQLiteIndex.Commands {
    public class ElementIdCommand : IDisposable
    {
        private readonly SQLiteCommand _command;   
        private readonly SQLiteParameter _paramElementId;
        
        public ElementIdCommand(SQLiteConnection connection)
        {
            // One parameter serves both statements; when table constraints reject a repeated guid
            // the insert is skipped, and the select still returns the stored id.
            _command = new SQLiteCommand(connection)
            {
                CommandText = $@"INSERT OR IGNORE INTO [element_ids] (element_guid) VALUES ({CommandParameters.ELEMENT_GUID}); SELECT id from element_ids where element_guid = ({CommandParameters.ELEMENT_GUID});"
            };

            _paramElementId = new SQLiteParameter
            {
                DbType = DbType.Guid,
                ParameterName = CommandParameters.ELEMENT_GUID
            };
            _command.Parameters.Add(_paramElementId);
        }
        
        public int AddName(Guid elementId)
        {
            _paramElementId.Value = elementId;
            
            object result = _command.ExecuteScalar();
            // A null result converts to 0; an id above int.MaxValue makes Convert.ToInt32 throw.
            return Convert.ToInt32(result);
        }

        public void Dispose()
        {
            _command?.Dispose();
        }
    }
}
