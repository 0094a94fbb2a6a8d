/*
 * Reads every row of the SQLite relations table. Each DChatRelation is returned in a tuple
 * together with the chat_id of its row. Dispose frees the command.
 */
using System;
using System.Data.SQLite;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace PgMigration.Core
{
    /// <summary>
    /// Selects chat relations
    /// </summary>
    internal class RelationsSelector : IDisposable
    {
        private readonly SQLiteCommand _command;

        public RelationsSelector(SQLiteConnection connection)
        {
            _command = new SQLiteCommand(connection)
            {
                CommandText =
                    "select  object_id, " +
                    "        chat_id, " +
                    "        type, " +
                    "        message_Id, " +
                    "        is_deleted " +
                    "from    [relations]"
            };
        }

        /// <summary>
        /// Select relations
        /// </summary>
        public List<Tuple<DChatRelation, Guid>> Select()
        {
            using (var reader = _command.ExecuteReader())
            {
                var result = new List<Tuple<DChatRelation, Guid>>();
                while (reader.Read())
                {
                    var data = new DChatRelation();
                    data.ObjectId = (Guid)reader["object_id"];
                    // type is stored as an integer and cast to ChatRelationType; Convert.ToInt32
                    // accepts the 64-bit integer SQLite returns.
                    data.Type = (ChatRelationType)Convert.ToInt32(reader["type"]);
                    var messageId = reader["message_id"];
                    // A missing message id arrives as DBNull.Value, which passes this null check.
                    // The as Guid? conversion then turns it into null, so MessageId ends up null
                    // for such rows.
                    if (messageId != null)
                    {
                        data.MessageId = messageId as Guid?;
                    }

                    data.IsDeleted = (bool)reader["is_deleted"];
                    // The chat id goes into the tuple's second item; a NULL chat_id makes the cast
                    // throw.
                    result.Add(new Tuple<DChatRelation, Guid>(data, (Guid)reader["chat_id"]));
                }
                return result;
            }
        }

        public void Dispose()
        {
            _command?.Dispose();
        }
    }
}
