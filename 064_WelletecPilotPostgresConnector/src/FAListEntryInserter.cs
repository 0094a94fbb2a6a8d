/*
 * Adds one entry to faslist from a GUID, a name, a creation date and a writable flag. The four
 * parameters are created once in the constructor, and InsertAsync only rebinds their values and
 * runs the insert, so one instance can add many rows on the same connection.
 */
using System.Data;
using Npgsql;
using System;
using System.Threading.Tasks;

namespace Welletec.Pilot.PostgresConnector
{
    public class FAListEntryInserter : DisposableCommandBase
    {
        /// <summary>
        /// There is no ON CONFLICT clause, so an insert that breaks a unique constraint on faslist
        /// fails instead of updating the existing row.
        /// </summary>
        private const string COMMAND = @"INSERT INTO faslist (fa_id, name, creation_date, is_writable) VALUES (@faId, @name, @creation_date, @isWritable) ";

        private readonly NpgsqlParameter _paramFaId;
        private readonly NpgsqlParameter _paramName;
        private readonly NpgsqlParameter _paramDate;
        private readonly NpgsqlParameter _paramWritable;

        public FAListEntryInserter(NpgsqlConnection connection)
            : base(connection, COMMAND)
        {
            _paramFaId = new NpgsqlParameter { DbType = DbType.Guid, ParameterName = "@faId" };
            _paramName = new NpgsqlParameter { DbType = DbType.String, ParameterName = "@name" };
            _paramDate = new NpgsqlParameter { DbType = DbType.DateTime, ParameterName = "@creation_date" };
            _paramWritable = new NpgsqlParameter { DbType = DbType.Boolean, ParameterName = "@isWritable" };

            // Npgsql binds these to the placeholders by name, so the order in the array does not
            // have to follow the column list.
            _command.Parameters.AddRange(new[] { _paramFaId, _paramName, _paramDate, _paramWritable });
        }

        public async Task InsertAsync(Guid faId, string name, DateTime creationDate, bool isWritable)
        {
            _paramFaId.Value = faId;
            _paramName.Value = name;
            _paramDate.Value = creationDate;
            _paramWritable.Value = isWritable;
            await _command.ExecuteNonQueryAsync();
        }
    }
}
