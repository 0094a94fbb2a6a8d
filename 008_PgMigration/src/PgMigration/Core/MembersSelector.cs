/*
 * Reads every row of the SQLite chat_members table into DChatMember objects. Load runs one
 * prepared command and maps each column by name. Dispose releases only the command.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using Welletec.Pilot.DataClasses;

namespace PgMigration.Core
{
    /// <summary>
    /// Selects chats members
    /// </summary>
    internal class MembersSelector : IDisposable
    {
        private readonly SQLiteCommand _command;

        public MembersSelector(SQLiteConnection connection)
        {
            _command = new SQLiteCommand(connection)
            {
                CommandText = @" select chat_id,
                                        person_id,
                                        is_admin,
                                        is_deleted,
                                        is_notifiable,
                                        date_updated,
                                        is_viewer_only
                                from    [chat_members]"
            };
        }

        /// <summary>
        /// Select data
        /// </summary>
        public List<DChatMember> Load()
        {
            // The reader is disposed when Load returns, so the list is complete before it reaches
            // the caller.
            using (var reader = _command.ExecuteReader())
            {
                var result = new List<DChatMember>();
                while (reader.Read())
                {
                    // A NULL in chat_id or in any flag or date column makes its direct cast throw
                    // InvalidCastException, which stops the whole load. person_id goes through
                    // Convert.ToInt32, so a 64-bit integer from SQLite is narrowed, and a value
                    // outside the Int32 range throws OverflowException.
                    var data = new DChatMember
                    {
                        ChatId = (Guid)reader["chat_id"],
                        PersonId = Convert.ToInt32(reader["person_id"]),
                        IsAdmin = (bool)reader["is_admin"],
                        IsDeleted = (bool)reader["is_deleted"],
                        IsNotifiable = (bool)reader["is_notifiable"],
                        IsViewerOnly = (bool)reader["is_viewer_only"],
                        DateUpdatedUtc = (DateTime)reader["date_updated"]
                    };
                    result.Add(data);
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
