/*
 * Writes one guid-typed property value into property_values, keyed by integer element, name and
 * category ids; the base class's SetBaseValues fills those shared parameters before each insert.
 */
using System;
using System.Data;
using System.Data.SQLite;

namespace Welletec.Pilot.Bim.Search.Indexer.SQLiteIndex.Commands {
    public class GuidPropertyCommand : BasePropertyCommand, IDisposable
    {
        private readonly SQLiteParameter _paramValue;

        public GuidPropertyCommand(SQLiteConnection connection) : base(connection)
        {
            // Only the guid column receives the value; the long and string columns are left out of
            // this insert.
            _command.CommandText = $@"INSERT INTO [property_values] (element_id, name_id, category_id, guid, is_empty) VALUES ({CommandParameters.ELEMENT_ID}, {CommandParameters.NAME_ID}, {CommandParameters.CATEGORY_ID}, {CommandParameters.VALUE}, {CommandParameters.IS_EMPTY})";
                
            _paramValue = new SQLiteParameter
            {
                DbType = DbType.Guid,
                ParameterName = CommandParameters.VALUE
            };
            _command.Parameters.Add(_paramValue);
        }

        public void AddValue(int elementId, int name, int category, Guid value, bool isEmpty)
        {
            SetBaseValues(elementId, name, category, isEmpty);
            _paramValue.Value = value;
            _command.ExecuteNonQuery();
        }

        /// <summary>
        /// Declared with new, so a caller holding a BasePropertyCommand reference runs the base
        /// Dispose instead.
        /// </summary>
        public new void Dispose()
        {
            _command?.Dispose();
        }
    }
}
