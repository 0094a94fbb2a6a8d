/*
 * Inserts a 64-bit integer property value into property_values, reusing one command whose element,
 * name, category and empty-flag parameters are set by the base class's SetBaseValues.
 */
using System;
using System.Data;
using System.Data.SQLite;

namespace Welletec.Pilot.Bim.Search.Indexer.SQLiteIndex.Commands {
    public class LongPropertyCommand : BasePropertyCommand, IDisposable
    {
        private readonly SQLiteParameter _paramValue;
        
        public LongPropertyCommand(SQLiteConnection connection) : base(connection)
        {
            // The value goes into the long column; the guid and string columns are omitted from
            // this insert.
            _command.CommandText = $@"INSERT INTO [property_values] (element_id, name_id, category_id, long, is_empty) VALUES ({CommandParameters.ELEMENT_ID}, {CommandParameters.NAME_ID}, {CommandParameters.CATEGORY_ID}, {CommandParameters.VALUE}, {CommandParameters.IS_EMPTY})";
                
            _paramValue = new SQLiteParameter
            {
                DbType = DbType.Int64,
                ParameterName = CommandParameters.VALUE
            };
            _command.Parameters.Add(_paramValue);
        }

        /// <summary>
        /// The three ints are row ids, such as those AddName and AddCategory return; each call
        /// executes exactly one insert.
        /// </summary>
        public void AddValue(int elementId, int name, int category, long value, bool isEmpty)
        {
            SetBaseValues(elementId, name, category, isEmpty);
            _paramValue.Value = value;
            _command.ExecuteNonQuery();
        }

        public new void Dispose()
        {
            _command?.Dispose();
        }
    }
}
