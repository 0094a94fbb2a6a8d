/*
 * Stores a text property value in the string column of property_values, reusing one prepared
 * insert whose key parameters are set through the base class's SetBaseValues.
 */
using System;
using System.Data;
using System.Data.SQLite;

namespace Welletec.Pilot.Bim.Search.Indexer.SQLiteIndex.Commands {
    public class StringPropertyCommand : BasePropertyCommand, IDisposable
    {
        private readonly SQLiteParameter _paramValue;

        public StringPropertyCommand(SQLiteConnection connection) : base(connection)
        {
            _command.CommandText = $@"INSERT INTO [property_values] (element_id, name_id, category_id, string, is_empty) VALUES ({CommandParameters.ELEMENT_ID}, {CommandParameters.NAME_ID}, {CommandParameters.CATEGORY_ID}, {CommandParameters.VALUE}, {CommandParameters.IS_EMPTY})";
                
            _paramValue = new SQLiteParameter
            {
                DbType = DbType.String,
                ParameterName = CommandParameters.VALUE
            };
            _command.Parameters.Add(_paramValue);
        }

        /// <summary>
        /// isEmpty is passed through unchanged, so the caller decides whether an empty or missing
        /// string counts as empty.
        /// </summary>
        public void AddValue(int elementId, int name, int category, string value, bool isEmpty)
        {
            SetBaseValues(elementId, name, category, isEmpty);
            _paramValue.Value = value;
            _command.ExecuteNonQuery();
        }
        
        /// <summary>
        /// Hides the base Dispose with new, so disposal through a base-typed reference does not
        /// reach this method.
        /// </summary>
        public new void Dispose()
        {
            _command?.Dispose();
        }
    }
}
