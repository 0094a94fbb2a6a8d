/*
 * Upserts a chat row by id. A new id inserts name, description, creator, type and creation time;
 * an existing id has all five replaced with the passed values. The constructor creates the six
 * parameters once on the inherited command. UpdateAsync binds a chat object, mapping null text to
 * SQL NULL, and executes. Calls on one instance share the parameter objects and so must not
 * overlap.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Npgsql;

namespace Welletec.Pilot.PostgresConnector
{
    public class ChatUpdater : DisposableCommandBase
    {
        /// <summary>
        /// The update branch also rewrites creator_id and creation_date_utc. Writing a chat object
        /// that carries different values therefore changes the stored creator and creation time,
        /// not just the name and description.
        /// </summary>
        private const string COMMAND = "insert into chats (id, name, description, creator_id, type, creation_date_utc) " +
                                       "VALUES (@id, @name, @description, @creatorId, @type, @creationDateUtc) on conflict (id) " +
                                       "do update set name = excluded.name, description = excluded.description, " +
                                       "creator_id = excluded.creator_id, type = excluded.type, creation_date_utc = excluded.creation_date_utc";

        private readonly NpgsqlParameter _paramId;
        private readonly NpgsqlParameter _paramName;
        private readonly NpgsqlParameter _paramDescription;
        private readonly NpgsqlParameter _paramCreatorId;
        private readonly NpgsqlParameter _paramType;
        private readonly NpgsqlParameter _paramCreationDateUtc;

        public ChatUpdater(NpgsqlConnection connection)
            : base(connection, COMMAND)
        {
            _paramId = new NpgsqlParameter { DbType = DbType.Guid, ParameterName = "@id" };
            _paramName = new NpgsqlParameter { DbType = DbType.String, ParameterName = "@name" };
            _paramDescription = new NpgsqlParameter { DbType = DbType.String, ParameterName = "@description" };
            _paramCreatorId = new NpgsqlParameter { DbType = DbType.Int32, ParameterName = "@creatorId" };
            _paramType = new NpgsqlParameter { DbType = DbType.Int32, ParameterName = "@type" };
            _paramCreationDateUtc = new NpgsqlParameter { DbType = DbType.DateTime, ParameterName = "@creationDateUtc" };           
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

            // A null name or description is stored as NULL. On an existing chat this clears the
            // previous text rather than keeping it.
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
            // The enum is stored as its integer value; for example, a member with value 2 is
            // written as 2.
            _paramType.Value = (int)obj.Type;
            _paramCreationDateUtc.Value = obj.CreationDateUtc;            

            await _command.ExecuteNonQueryAsync();
        }
    }
}
