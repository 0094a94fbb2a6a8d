/*
 * Inserts one property_values row per call, with a floating-point value in the REAL double column
 * and the other typed columns left null. The command and its parameters are created once and
 * reused for every row until Dispose.
 */
using System;
using System.Data;
using System.Data.SQLite;

namespace Welletec.Pilot.Bim.Search.Indexer.SQLiteIndex.Commands
{
    public class DoublePropertyCommand : BasePropertyCommand, IDisposable
    {
        private readonly SQLiteParameter _paramValue;

        public DoublePropertyCommand(SQLiteConnection connection) : base(connection)
        {
            _command.CommandText = "INSERT INTO [property_values] (element_id, name_id, category_id, double, is_empty) VALUES (@element_id, @name_id, @category_id, @value, @is_empty)";

            _paramValue = new SQLiteParameter { DbType = DbType.Double, ParameterName = "@value" };
            _command.Parameters.Add(_paramValue);
        }

        public void AddValue(int elementId, int name, int category, double value, bool isEmpty)
        {
            SetBaseValues(elementId, name, category, isEmpty);
            _paramValue.Value = value;

            _command.ExecuteNonQuery();
        }

        public void Dispose()
        {
            _command?.Dispose();
        }
    }
}
