/*
 * Reads every row of the SQLite chats table into a list of DChat objects for migration. The
 * constructor prepares one command on the caller's connection. Select runs it, hands each row to
 * ChatSelector.GetChat, then sets the chat id from the first column. Dispose releases the command
 * but leaves the connection to its owner.
 */
using System.Data.SQLite;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Messages;
using System.Collections.Generic;
using System;

namespace PgMigration.Core
{
    /// <summary>
    /// Selects chats data
    /// </summary>
    internal class ChatsSelector : IDisposable
    {
        private readonly SQLiteCommand _command;

        public ChatsSelector(SQLiteConnection connection)
        {
            _command = new SQLiteCommand(connection)
            {
                CommandText = @"select [chats].[id] as chatId,
                                            [chats].name as chatName,
                                            [chats].description as chatDescription,
                                            [chats].[creator_id] as chatCreator,
                                            [chats].[type] as chatType,
                                            [chats].[creation_date_utc] as creationDateUtc
                                    from  [chats];"
            };
        }

        /// <summary>
        /// Select chats
        /// </summary>
        public List<DChat> Select()
        {
            using (var reader = _command.ExecuteReader())
            {
                var result = new List<DChat>();
                while (reader.Read())
                {
                    var chat = ChatSelector.GetChat(reader);
                    // Column 0 is chats.id, so the id is assigned here by ordinal after GetChat
                    // has built the rest of the chat from the current row.
                    chat.Id = reader.GetGuid(0);
                    result.Add(chat);
                }
                return result;
            }
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
