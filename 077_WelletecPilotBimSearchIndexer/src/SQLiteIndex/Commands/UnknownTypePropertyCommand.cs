/*
 * Records that an element has a property whose type has no typed column, inserting a row with only
 * the element, name and category ids and is_empty set.
 */
using System;
using System.Data.SQLite;

namespace Welletec.Pilot.Bim.Search.Indexer.SQLiteIndex.Commands {
    public class UnknownTypePropertyCommand : BasePropertyCommand, IDisposable
    {
        public UnknownTypePropertyCommand(SQLiteConnection connection) : base(connection)
        {
            _command.CommandText =
                $@"INSERT INTO [property_values] (element_id, name_id, category_id, is_empty) VALUES ({CommandParameters.ELEMENT_ID}, {CommandParameters.NAME_ID}, {CommandParameters.CATEGORY_ID}, {CommandParameters.IS_EMPTY})";
        }
        
        public void AddUnknownTypeValue(int elementId, int name, int category)
        {
            // is_empty is forced to true because no value column is written for these rows.
            SetBaseValues(elementId, name, category, true);
            _command.ExecuteNonQuery();
        }
        
        public new void Dispose()
        {
            _command?.Dispose();
        }
    }
}
