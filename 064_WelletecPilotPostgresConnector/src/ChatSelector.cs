using System;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using Npgsql;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.PostgresConnector
{
    /// <summary>
    /// Selects one chat by id.
    /// </summary>
    public class ChatSelector : IDisposable
    {
        private const string COMMAND =
            "select chats.name as chatName, chats.description as chatDescription, chats.creator_id as chatCreator, " +
            "chats.type as chatType, chats.creation_date_utc as creationDateUtc " +
            "from chats where id = @id";

        private readonly NpgsqlCommand _command;
        private readonly NpgsqlParameter _paramId;

        public ChatSelector(NpgsqlConnection connection)
        {
            _command = new NpgsqlCommand { Connection = connection, CommandText = COMMAND };
            _paramId = new NpgsqlParameter { ParameterName = "@id", DbType = DbType.Guid };
            _command.Parameters.Add(_paramId);
        }

        /// <summary>
        /// Returns null when no chat has this id.
        /// </summary>
        public async Task<DChat> SelectAsync(Guid id)
        {
            _paramId.Value = id;
            using (var reader = await _command.ExecuteReaderAsync())
            {
                if (!await reader.ReadAsync())
                    return null;
                var chat = GetChat(reader);
                chat.Id = id;
                return chat;
            }
        }

        /// <summary>
        /// Reads the chat columns by alias, so a query passed in must expose chatName,
        /// chatDescription, chatCreator, chatType and creationDateUtc. Id is not set here: the
        /// callers' rows name the chat key differently, and each caller assigns it.
        /// </summary>
        public static DChat GetChat(DbDataReader reader)
        {
            return new DChat
            {
                CreatorId = Convert.ToInt32(reader["chatCreator"]),
                Name = reader["chatName"] as string,
                Description = reader["chatDescription"] as string,
                Type = (ChatKind)Convert.ToInt32(reader["chatType"]),
                CreationDateUtc = (DateTime)reader["creationDateUtc"]
            };
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
