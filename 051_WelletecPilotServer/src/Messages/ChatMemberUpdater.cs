/*
 * Writes chat members to the SQLite chat_members table through one prepared REPLACE command built
 * once per instance. The constructor creates the command and its seven named parameters on the
 * caller's connection. Each UpdateAsync call overwrites the parameter values from a DChatMember
 * and executes the command. Dispose releases only the command, and the connection stays with the
 * caller.
 */
using System.Data;
using System.Data.SQLite;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using DChatMember = Welletec.Pilot.DataClasses.DChatMember;

namespace Welletec.Pilot.Server.Messages
{
    class ChatMemberUpdater : IChatMembersUpdater
    {
        /// <summary>
        /// Reused by every UpdateAsync call, so calls on one instance must run one at a time;
        /// overlapping calls would overwrite each other's parameter values.
        /// </summary>
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramChatId;
        private readonly SQLiteParameter _paramPersonId;
        private readonly SQLiteParameter _paramIsAdmin;
        private readonly SQLiteParameter _paramIsDeleted;
        private readonly SQLiteParameter _paramIsNotifiable;
        private readonly SQLiteParameter _paramIsViewerOnly;
        private readonly SQLiteParameter _paramDateUpdated;

        public ChatMemberUpdater(SQLiteConnection connection)
        {
            // SQLite REPLACE deletes any row that conflicts on a unique or primary key and inserts
            // the new one. The same statement therefore both adds and updates a member, and
            // columns not listed get their defaults on replacement.
            _command = new SQLiteCommand(connection)
            {
                CommandText =
                    "REPLACE INTO [chat_members] (chat_id, person_id, is_admin, is_deleted, is_notifiable, date_updated, is_viewer_only) VALUES (@chatId, @personId, @isAdmin, @isDeleted, @isNotifiable, @dateUpdated, @isViewerOnly)"
            };

            _paramChatId = new SQLiteParameter { DbType = DbType.Guid, ParameterName = "@chatId" };
            _paramPersonId = new SQLiteParameter { DbType = DbType.Int32, ParameterName = "@personId" };
            _paramIsAdmin = new SQLiteParameter { DbType = DbType.Boolean, ParameterName = "@isAdmin" };
            _paramIsDeleted = new SQLiteParameter { DbType = DbType.Boolean, ParameterName = "@isDeleted" };
            _paramIsNotifiable = new SQLiteParameter { DbType = DbType.Boolean, ParameterName = "@isNotifiable" };
            _paramIsViewerOnly = new SQLiteParameter { DbType = DbType.Boolean, ParameterName = "@isViewerOnly" };
            _paramDateUpdated = new SQLiteParameter { DbType = DbType.DateTime, ParameterName = "@dateUpdated" };

            // Parameters are bound by name, so the order they are added in need not match the
            // column list.
            _command.Parameters.Add(_paramChatId);
            _command.Parameters.Add(_paramPersonId);
            _command.Parameters.Add(_paramIsAdmin);
            _command.Parameters.Add(_paramIsDeleted);
            _command.Parameters.Add(_paramIsNotifiable);
            _command.Parameters.Add(_paramDateUpdated);
            _command.Parameters.Add(_paramIsViewerOnly);
        }

        public async Task UpdateAsync(DChatMember chatMember)
        {
            // [chat_id, person_id, is_admin, is_deleted, is_notifiable, date_updated, is_viewer_only]

            _paramChatId.Value = chatMember.ChatId;
            _paramPersonId.Value = chatMember.PersonId;
            _paramIsAdmin.Value = chatMember.IsAdmin;
            _paramIsDeleted.Value = chatMember.IsDeleted;
            _paramIsNotifiable.Value = chatMember.IsNotifiable;
            _paramDateUpdated.Value = chatMember.DateUpdatedUtc;
            _paramIsViewerOnly.Value = chatMember.IsViewerOnly;

            await _command.ExecuteNonQueryAsync();
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
