/*
 * Overwrites the name, creation date and writable flag of one faslist row, selected by its fa_id.
 * It does this through a single parameterized UPDATE that is handed to the base class in the
 * constructor and reused on every call.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using Npgsql;

namespace Welletec.Pilot.PostgresConnector
{
    public class FAListEntryRenamer : DisposableCommandBase
    {
        private const string COMMAND =
            @"UPDATE faslist set ""name"" = @name, creation_date = @creationDate, is_writable = @isWritable WHERE fa_id = @faId";

        private readonly NpgsqlParameter _paramFaId;
        private readonly NpgsqlParameter _paramName;
        private readonly NpgsqlParameter _paramDate;
        private readonly NpgsqlParameter _paramWritable;

        public FAListEntryRenamer(NpgsqlConnection connection)
            : base(connection, COMMAND)
        {
            _paramFaId = new NpgsqlParameter {DbType = DbType.Guid, ParameterName = "@faId"};
            _paramName = new NpgsqlParameter {DbType = DbType.String, ParameterName = "@name"};
            _paramDate = new NpgsqlParameter {DbType = DbType.DateTime, ParameterName = "@creationDate"};
            _paramWritable = new NpgsqlParameter {DbType = DbType.Boolean, ParameterName = "@isWritable"};
            _command.Parameters.AddRange(new[]
            {
                _paramFaId, _paramName, _paramDate, _paramWritable
            });
        }


        /// <summary>
        /// Sets all four parameter values in one tuple assignment and runs the UPDATE. The affected
        /// row count is ignored, so an fa_id with no row changes nothing and raises no error.
        /// </summary>
        public async Task RenameAsync(Guid faId, string newName, DateTime creationDate, bool isWritable)
        {
            (_paramFaId.Value, _paramName.Value, _paramDate.Value, _paramWritable.Value) = (faId, newName, creationDate, isWritable);
            await _command.ExecuteNonQueryAsync();
        }
    }
}
