/*
 * Writes chat members into the chat_members table of the messages database. It uses one REPLACE
 * command built in the constructor, with six typed parameters bound once. UpdateAsync overwrites
 * the parameter values for each member and then executes the command. Dispose frees only the
 * command.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using DChatMember = Welletec.Pilot.DataClasses.DChatMember;

namespace Welletec.Pilot.Server.Messages.UpdateScripts
{
    partial class S20180811
    {
        private class ChatMemberUpdater : IChatMembersUpdater, IDisposable
        {
            private readonly SQLiteCommand _command;
            private readonly SQLiteParameter _paramChatId;
            private readonly SQLiteParameter _paramPersonId;
            private readonly SQLiteParameter _paramIsAdmin;
            private readonly SQLiteParameter _paramIsDeleted;
            private readonly SQLiteParameter _paramIsNotifiable;
            private readonly SQLiteParameter _paramDateUpdated;

            public ChatMemberUpdater(SQLiteConnection connection)
            {
                _command = new SQLiteCommand(connection)
                {
                    CommandText = "REPLACE INTO [chat_members] (chat_id, person_id, is_admin, is_deleted, is_notifiable, date_updated) VALUES (@chatId, @personId, @isAdmin, @isDeleted, @isNotifiable, @dateUpdated)"
                };
                // Each parameter name must match a placeholder in CommandText, or that value is
                // not bound.
                _paramChatId = new SQLiteParameter
                {
                    DbType = DbType.Guid,
                    ParameterName = "@chatId",
                };
                _paramPersonId = new SQLiteParameter
                {
                    DbType = DbType.Int32,
                    ParameterName = "@personId",
                };
                _paramIsAdmin = new SQLiteParameter
                {
                    DbType = DbType.Boolean,
                    ParameterName = "@isAdmin"
                };
                _paramIsDeleted = new SQLiteParameter
                {
                    DbType = DbType.Boolean,
                    ParameterName = "@isDeleted"
                };
                _paramIsNotifiable = new SQLiteParameter
                {
                    DbType = DbType.Boolean,
                    ParameterName = "@isNotifiable"
                };
                _paramDateUpdated = new SQLiteParameter
                {
                    DbType = DbType.DateTime,
                    ParameterName = "@dateUpdated"
                };
                // The parameters are added once, and only their values change between calls.
                _command.Parameters.Add(_paramChatId);
                _command.Parameters.Add(_paramPersonId);
                _command.Parameters.Add(_paramIsAdmin);
                _command.Parameters.Add(_paramIsDeleted);
                _command.Parameters.Add(_paramIsNotifiable);
                _command.Parameters.Add(_paramDateUpdated);
            }

            /// <summary>
            /// Every call shares one command and its parameters, so each call must finish before
            /// the next one sets values. The callers in S20180811 wait for each call.
            /// </summary>
            public async Task UpdateAsync(DChatMember chatMember)
            {
                _paramChatId.Value = chatMember.ChatId;
                _paramPersonId.Value = chatMember.PersonId;
                _paramIsAdmin.Value = chatMember.IsAdmin;
                _paramIsDeleted.Value = chatMember.IsDeleted;
                _paramIsNotifiable.Value = chatMember.IsNotifiable;
                // The member's UTC update time is stored as date_updated.
                _paramDateUpdated.Value = chatMember.DateUpdatedUtc;
                await _command.ExecuteNonQueryAsync();
            }
            public void Dispose()
            {
                // The connection is not disposed here, because it stays with the caller.
                _command.Dispose();
            }
        }
    }
}
