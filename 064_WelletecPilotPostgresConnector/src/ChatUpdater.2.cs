/*
 * Inserts or replaces a chat row in the chats table, keyed on id. Parameters are created once in
 * the constructor and bound to the command from DisposableCommandBase; UpdateAsync fills them from
 * a DChat and executes. Null strings become SQL NULL, and the enum Type is sent as its integer
 * value. Calls on one instance must run one after another because the parameter values are shared
 * fields.
 */
using System;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Npgsql;
using NpgsqlTypes;

namespace Welletec.Pilot.PostgresConnector
{
    public class ChatUpdater : DisposableCommandBase
    {
        /// <summary>
        /// On a conflicting id, every other column, including creator_id and creation_date_utc, is
        /// overwritten with the new values, so the last call for a chat wins entirely.
        /// </summary>
        const string COMMAND = "insert into chats (id, name, description, creator_id, type, creation_date_utc) VALUES " +
            "(@id, @name, @description, @creatorId, @type, @creationDateUtc) " +
            "on conflict (id) do update set " +
            "name = excluded.name, " +
            "description = excluded.description, " +
            "creator_id = excluded.creator_id, " +
            "type = excluded.type, " +
            "creation_date_utc = excluded.creation_date_utc";

        private readonly NpgsqlParameter _paramId;
        private readonly NpgsqlParameter _paramName;
        private readonly NpgsqlParameter _paramDescription;
        private readonly NpgsqlParameter _paramCreatorId;
        private readonly NpgsqlParameter _paramType;
        private readonly NpgsqlParameter _paramCreationDateUtc;

        public ChatUpdater(NpgsqlConnection connection) : base(connection, COMMAND)
        {
            _paramId = new NpgsqlParameter { DbType = System.Data.DbType.Guid, ParameterName = "@id" };
            _paramName = new NpgsqlParameter { DbType = System.Data.DbType.String, ParameterName = "@name" };
            _paramDescription = new NpgsqlParameter { DbType = System.Data.DbType.String, ParameterName = "@description" };
            _paramCreatorId = new NpgsqlParameter { DbType = System.Data.DbType.Int32, ParameterName = "@creatorId" };
            _paramType = new NpgsqlParameter { DbType = System.Data.DbType.Int32, ParameterName = "@type" };
            _paramCreationDateUtc = new NpgsqlParameter { DbType = System.Data.DbType.DateTime, ParameterName = "@creationDateUtc" };
            _command.Parameters.Add(_paramId);
            _command.Parameters.Add(_paramName);
            _command.Parameters.Add(_paramDescription);
            _command.Parameters.Add(_paramCreatorId);
            _command.Parameters.Add(_paramType);
            _command.Parameters.Add(_paramCreationDateUtc);
        }

        public async Task UpdateAsync(DChat obj)
        {
            _paramId.Value = obj.Id;
            // Name and Description are optional: a null string is replaced by DBNull.Value so the
            // column is stored as NULL. On an existing chat, this also erases a previous name or
            // description.
            if (obj.Name != null)
            {
                _paramName.Value = obj.Name;
            }
            else
            {
                _paramName.Value = DBNull.Value;
            }
            if (obj.Description != null)
            {
                _paramDescription.Value = obj.Description;
            }
            else
            {
                _paramDescription.Value = DBNull.Value;
            }
            _paramCreatorId.Value = obj.CreatorId;
            // Type is an enum sent through an Int32 parameter, so its numeric value is what the
            // column holds.
            _paramType.Value = (int)obj.Type;
            _paramCreationDateUtc.Value = obj.CreationDateUtc;
            await _command.ExecuteNonQueryAsync();
        }
    }
}
