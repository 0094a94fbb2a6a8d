/*
 * Inserts one property_values row per call, with a date in the datetime column and the other typed
 * columns left null. The command is built once and reused for every row until Dispose.
 */
using System;
using System.Data;
using System.Data.SQLite;

namespace Welletec.Pilot.Bim.Search.Indexer.SQLiteIndex.Commands
{
    public class DatePropertyCommand : BasePropertyCommand, IDisposable
    {
        private readonly SQLiteParameter _paramValue;

        public DatePropertyCommand(SQLiteConnection connection) : base(connection)
        {
            _command.CommandText = "INSERT INTO [property_values] (element_id, name_id, category_id, datetime, is_empty) VALUES (@element_id, @name_id, @category_id, @value, @is_empty)";

            _paramValue = new SQLiteParameter { DbType = DbType.Int64, ParameterName = "@value" };
            _command.Parameters.Add(_paramValue);
        }

        public void AddValue(int elementId, int name, int category, DateTime value, bool isEmpty)
        {
            SetBaseValues(elementId, name, category, isEmpty);
            // The date is stored as Ticks in a 64-bit integer, so ordering by the column follows
            // date order. default(DateTime) is stored as 0, and DateTimeKind is not kept.
            _paramValue.Value = value.Ticks;

            _command.ExecuteNonQuery();
        }

        public void Dispose()
        {
            _command?.Dispose();
        }
    }
}
